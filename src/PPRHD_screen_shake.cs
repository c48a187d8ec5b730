/*
 * Coroutine that sets local x and y to random offsets of up to magnitude each frame for duration
 * seconds of scaled time, then restores the starting local position. It must be run with
 * StartCoroutine.
 */
using System;
using DG.Tweening;
using UnityEngine;



public class PPRHD_screen_shake : MonoBehaviour
{

    public System.Collections.IEnumerator Shake(float duration, float magnitude)
    {
        Vector3 orignalPosition = transform.localPosition;
        float elapsed = 0.0f;

        while (elapsed < duration)
        {
            float x = UnityEngine.Random.Range(-1f, 1f) * magnitude;
            float y = UnityEngine.Random.Range(-1f, 1f) * magnitude;

            // The offsets replace the position rather than being added to it, and z is zeroed
            // while shaking.
            transform.localPosition = new Vector3(x, y, 0f);

            elapsed += Time.deltaTime;

            yield return 0;
        }

        transform.localPosition = orignalPosition;
    }
}
