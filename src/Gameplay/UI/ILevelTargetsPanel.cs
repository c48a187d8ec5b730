/*
 * Shows and hides level targets, plus temporary markers on a GameObject for a given duration.
 */
using UnityEngine;

namespace Gameplay.UI
{
    public interface ILevelTargetsPanel
    {
        void ShowTargets();
        /// <summary>
        /// Hiding fades by default; HideType also offers immediate and quick fade.
        /// </summary>
        void HideTargets(HideType hideType = HideType.Fade);
        void ShowTemporaryMarker(GameObject target, float duration, LevelStateTarget.Type icon = LevelStateTarget.Type.Other);
        void HideTemporaryMarker(GameObject target);

        public enum HideType
        {
            Immediately,
            Fade,
            FadeQuick
        }
    }
}
