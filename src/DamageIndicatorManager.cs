/*
 * Shows one directional damage indicator per attacking transform, placed on a circle and pointing
 * toward the attacker. Indicators come from a pool filled once in Start. A new attacker takes one
 * from the pool, while a repeat hit restarts the removal coroutine of the existing one. Expiry or
 * RemoveIndicator returns the indicator to the pool. Update re-aims every active indicator each
 * frame.
 */
using System.Collections;
using System.Collections.Generic;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;

public class DamageIndicatorManager : MonoBehaviour
{
    public RectTransform indicatorPrefab;
    /// <summary>
    /// Radius, in anchored UI units, of the circle the indicators sit on.
    /// </summary>
    private float indicatorDistance = 500f;
    public int maxIndicators = 10;
    private float indicatorLifetime = 1f;

    /// <summary>
    /// Keyed by attacker transform, so repeated hits from one source share a single indicator.
    /// </summary>
    private Dictionary<Transform, IndicatorData> activeIndicators = new Dictionary<Transform, IndicatorData>();
    private Queue<RectTransform> indicatorPool = new Queue<RectTransform>();

    public Transform player;
    public Camera playerCamera;

    private void Start()
    {
        player = Singleton<PPRHD_player_locomotion_rb>.Instance.transform;
        playerCamera = Singleton<PPRHD_player_camera>.Instance.Camera;

        // The pool size sets how many attackers can be shown at once.
        for (var i = 0; i < maxIndicators; i++)
        {
            var indicator = Instantiate(indicatorPrefab, transform);
            indicator.gameObject.SetActive(false);
            indicatorPool.Enqueue(indicator);
        }
    }

    private void Update()
    {
        foreach (var entry in activeIndicators)
        {
            UpdateIndicator(entry.Key);
        }
    }

    public void AddOrUpdateIndicator(PPRHD_Damage damage)
    {
        var damageSource = damage.Attacker.transform;

        if (!activeIndicators.ContainsKey(damageSource))
        {
            if (indicatorPool.Count > 0)
            {
                var indicator = indicatorPool.Dequeue();
                indicator.gameObject.SetActive(true);

                activeIndicators[damageSource] = new IndicatorData
                {
                    Indicator = indicator,
                    Coroutine = StartCoroutine(RemoveIndicatorAfterTime(damageSource)),
                    LastKnownPosition = damageSource.position
                };
            }
        }
        else
        {
            // Restarting the timer keeps the indicator alive for a full lifetime after the latest
            // hit.
            StopCoroutine(activeIndicators[damageSource].Coroutine);
            activeIndicators[damageSource].Coroutine = StartCoroutine(RemoveIndicatorAfterTime(damageSource));
        }

        // Reached without an entry only when a new attacker found the pool empty, so such hits
        // show nothing.
        if (!activeIndicators.ContainsKey(damageSource))
            return;

        activeIndicators[damageSource].Indicator.GetComponent<DamageIndicator>().StartEffects(damage, indicatorLifetime);

        UpdateIndicator(damageSource);
    }

    public void UpdateIndicator(Transform damageSource)
    {
        if (activeIndicators.ContainsKey(damageSource))
        {
            var data = activeIndicators[damageSource];
            var indicator = data.Indicator;

            // A destroyed source compares equal to null in Unity, so the indicator keeps pointing
            // at its last recorded position until it expires.
            if (damageSource != null)
            {
                data.LastKnownPosition = damageSource.position;
            }

            var directionToSource = data.LastKnownPosition - playerCamera.transform.position;
            directionToSource.y = 0;

            var cameraForward = playerCamera.transform.forward;
            cameraForward.y = 0;

            // Looking straight up or down flattens forward to near zero, so the camera's up vector
            // gives the horizontal facing instead, flipped when looking upward.
            if (cameraForward.sqrMagnitude < 0.001f)
            {
                cameraForward = playerCamera.transform.up;
                cameraForward.y = 0;

                if (Vector3.Dot(playerCamera.transform.forward, Vector3.up) > 0)
                {
                    cameraForward = -cameraForward;
                }
            }

            // The angle is positive clockwise seen from above. A source directly to the right
            // gives 90, which places the indicator at (distance, 0) and rotates it by -90 about z.
            var angle = Vector3.SignedAngle(cameraForward, directionToSource, Vector3.up);

            indicator.transform.localRotation = Quaternion.Euler(0, 0, -angle);

            indicator.anchoredPosition = new Vector2(
                Mathf.Sin(angle * Mathf.Deg2Rad) * indicatorDistance,
                Mathf.Cos(angle * Mathf.Deg2Rad) * indicatorDistance
            );
        }
    }

    private IEnumerator RemoveIndicatorAfterTime(Transform damageSource)
    {
        yield return new WaitForSeconds(indicatorLifetime);
        RemoveIndicator(damageSource);
    }

    public void RemoveIndicator(Transform damageSource)
    {
        if (activeIndicators.ContainsKey(damageSource))
        {
            var indicator = activeIndicators[damageSource].Indicator;
            indicator.gameObject.SetActive(false);
            indicatorPool.Enqueue(indicator);

            StopCoroutine(activeIndicators[damageSource].Coroutine);
            activeIndicators.Remove(damageSource);
        }
    }

    private class IndicatorData
    {
        public RectTransform Indicator;
        public Coroutine Coroutine;
        public Vector3 LastKnownPosition;
    }
}
