/*
 * Plays a one-shot hit effect on a UI indicator. It scales the indicator by damage, punches the
 * position of the graphic child and fades its CanvasGroup to zero. It resets all of these when the
 * effect restarts or the object is disabled.
 */
using DG.Tweening;
using UnityEngine;

public class DamageIndicator : MonoBehaviour
{
    public Transform graphicstTransform;

    private Tweener punchTween;
    private Tweener fadeTween;

    private void Start()
    {
    }

    public void StartEffects(PPRHD_Damage damage, float time = 2.2f)
    {
        KillTweens();
        transform.localPosition = Vector3.zero;
        GetComponent<CanvasGroup>().alpha = 1;
        // Scale grows linearly with damage and stops at 5 because Lerp clamps its factor: 25
        // damage gives scale 3, and 50 or more gives 5.
        transform.localScale = Vector3.one * Mathf.Lerp(1, 5, damage.DamageAmount / 50f);
        punchTween = graphicstTransform
            .DOPunchPosition(Vector3.one * (damage.DamageAmount * 10), 1, 10, 1);
        fadeTween = GetComponent<CanvasGroup>().DOFade(0, time);
    }

    private void OnDisable()
    {
        KillTweens();
        transform.localPosition = Vector3.zero;
        transform.localScale = Vector3.one;
        GetComponent<CanvasGroup>().alpha = 1;
    }

    private void KillTweens()
    {
        if (punchTween != null && punchTween.IsActive())
        {
            punchTween.Kill(true);
        }

        if (fadeTween != null && fadeTween.IsActive())
        {
            fadeTween.Kill();
        }
    }
}
