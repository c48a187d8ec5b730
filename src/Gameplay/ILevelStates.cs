/*
 * Sequences a level through indexed states, with the current index reactive and navigable by
 * index, previous or next; it also shows or hides target markers and saves or loads progress as
 * LevelStates.Saved.
 */
using UniRx;
using UnityEngine;

namespace Gameplay
{
    public interface ILevelStates
    {
        IReadOnlyReactiveProperty<int> CurrentStateIndex { get; }
        IReadOnlyReactiveCollection<LevelStateTarget> StateTargets { get; }
        int TotalStates { get; }
        void RunState(int state);
        void RunPreviousState();
        void RunNextState();
        void ShowOrCreateMarker(GameObject gameObject);
        void HideMarker(GameObject gameObject);
        LevelStates.Saved Save();
        void Load(LevelStates.Saved saved);
    }
}
