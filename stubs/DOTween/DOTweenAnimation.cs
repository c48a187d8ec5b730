// Stand-in for DOTween Pro's DOTweenAnimation and DOTweenVisualManager components (DG.Tweening).
using UnityEngine;

namespace DG.Tweening
{
    /// <summary>
    /// An animation set up in the editor; no scene data exists here, so it holds no tween of its own. DOPlay,
    /// DOComplete and DOKill act on the tweens whose target is its GameObject, as DOTween Pro does.
    /// </summary>
    public class DOTweenAnimation : MonoBehaviour
    {
        public bool isActive = true;

        public void DOPlay() => DOTween.Play(gameObject);

        public void DOComplete() => DOTween.Complete(gameObject, false);

        public void DOKill() => DOTween.Kill(gameObject);
    }

    /// <summary>Editor-configured visibility handling of DOTweenAnimations; a plain component here.</summary>
    public class DOTweenVisualManager : MonoBehaviour
    {
    }
}
