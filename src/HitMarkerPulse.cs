/*
 * Merges double-damage hits that arrive close together into one scale pulse on a hit marker. Hits
 * add to a running total, and the first hit of a quiet period opens a timed window. When the
 * window closes, the total sets how large ScaleHitMarker grows the marker before shrinking it to
 * zero. Two coroutine handles keep at most one window and one pulse running.
 */
using System.Collections;
using UnityEngine;

public class HitMarkerPulse : MonoBehaviour
{
    public Transform hitMarker;
    public float scaleMultiplier = 0.01f;
    public float minScale = 0.2f;
    public float maxScale = 1f;
    public float scaleUpDuration = 0.1f;
    public float scaleDownDuration = 0.5f;
    public float accumulationTime = 0.1f;

    private float damageAccumulator = 0f;
    private Coroutine accumulationCoroutine;
    private Coroutine pulseCoroutine;

    void Start()
    {
        if (hitMarker != null)
        {
            hitMarker.localScale = Vector3.zero;
        }
        PPRHD_AI_Health.OnDoubleDamage.AddListener(OnDamageReceived);
    }

    void OnDamageReceived(float damage)
    {
        damageAccumulator += damage;
        
        // A null handle means no window is open, so later hits in the same window only add to the
        // total.
        if (accumulationCoroutine == null)
        {
            accumulationCoroutine = StartCoroutine(AccumulateDamage());
        }
    }

    IEnumerator AccumulateDamage()
    {
        yield return new WaitForSeconds(accumulationTime);
        
        // The total is read and reset before the handle is cleared, so a hit arriving after this
        // starts a fresh window instead of being lost.
        float totalDamage = damageAccumulator;
        damageAccumulator = 0f;
        accumulationCoroutine = null;

        // A new total cuts off any running pulse, and the restarted pulse grows again from zero.
        if (pulseCoroutine != null)
        {
            StopCoroutine(pulseCoroutine);
        }
        
        pulseCoroutine = StartCoroutine(ScaleHitMarker(totalDamage));
    }

    IEnumerator ScaleHitMarker(float damage)
    {
        float scaleTarget = damage * scaleMultiplier;
        // Example: hits of 30 and 45 in one window give 75 * 0.01 = 0.75, inside [0.2, 1]. A lone
        // 10 gives 0.1, which is raised to minScale 0.2.
        float targetScale = Mathf.Clamp(scaleTarget, minScale, maxScale);
        
        float elapsedTime = 0f;

        while (elapsedTime < scaleUpDuration)
        {
            // Time advances before the lerp, and Lerp clamps t to 1, so a long last frame cannot
            // overshoot the size. The snap after the loop lands exactly on the target, even when
            // the duration is zero and the loop is skipped.
            elapsedTime += Time.deltaTime;
            float currentScale = Mathf.Lerp(0f, targetScale, elapsedTime / scaleUpDuration);
            if (hitMarker != null)
            {
                hitMarker.localScale = new Vector3(currentScale, currentScale, currentScale);
            }
            yield return null;
        }

        if (hitMarker != null)
        {
            hitMarker.localScale = new Vector3(targetScale, targetScale, targetScale);
        }
        
        elapsedTime = 0f;
        while (elapsedTime < scaleDownDuration)
        {
            elapsedTime += Time.deltaTime;
            float currentScale = Mathf.Lerp(targetScale, 0f, elapsedTime / scaleDownDuration);
            if (hitMarker != null)
            {
                hitMarker.localScale = new Vector3(currentScale, currentScale, currentScale);
            }
            yield return null;
        }

        if (hitMarker != null)
        {
            hitMarker.localScale = Vector3.zero;
        }
        
        pulseCoroutine = null;
    }

    void OnDestroy()
    {
        // Calls RemoveAll on the shared static event when this component is destroyed; this is the
        // teardown for the AddListener in Start.
        PPRHD_AI_Health.OnDoubleDamage.RemoveAll(true, true);
    }
}
