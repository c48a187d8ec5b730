/*
 * Appends a "slam" entrance for a piece of UI content to a given DOTween sequence. The content
 * drops from an enlarged, randomly tilted and invisible state down to its target scale, then
 * punches and shakes on impact.
 */
using DG.Tweening;
using UnityEngine;

namespace UI
{
    public static class TextSlam
    {
        public static Sequence Append(
            Sequence sequence,
            RectTransform content,
            CanvasGroup canvasGroup,
            float scale,
            float fromScale,
            float duration,
            float rotation,
            float punch,
            float shakeDistance,
            float impactDuration,
            TweenCallback onImpact = null
        )
        {
            // The starting state is applied immediately, not when the sequence reaches this step.
            // For example, scale 1 and fromScale 3 start the content at 3x.
            content.localScale = Vector3.one * (scale * fromScale);
            content.localRotation = Quaternion.Euler(0f, 0f, Random.Range(-rotation, rotation));
            if (canvasGroup != null)
            {
                canvasGroup.alpha = 0f;
            }

            sequence.Append(content.DOScale(scale, duration).SetEase(Ease.InExpo));
            if (canvasGroup != null)
            {
                // The fade finishes in the first half of the drop.
                sequence.Join(canvasGroup.DOFade(1f, duration * 0.5f));
            }

            sequence.Join(content.DOLocalRotate(Vector3.zero, duration).SetEase(Ease.OutBack));
            if (onImpact is not null)
            {
                // The callback runs between the drop and the impact shake.
                sequence.AppendCallback(onImpact);
            }

            // Punch size is relative to the final scale: scale 2 and punch 0.1 give a 0.2 punch.
            sequence.Append(content.DOPunchScale(Vector3.one * (scale * punch), impactDuration, vibrato: 8, elasticity: 0.6f));
            sequence.Join(content.DOShakeAnchorPos(impactDuration, shakeDistance, vibrato: 30, randomness: 90, snapping: false));

            return sequence;
        }
    }
}
