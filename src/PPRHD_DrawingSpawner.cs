/*
 * Animates a child renderer's _AppearFactor upward from -1 in 0.4 increments every 0.2 seconds,
 * then raises the finished-drawing relay and UnityEvent. Reverse stops that coroutine and steps
 * the factor back down instead, raising the erasing relay and destroying the object if
 * autoDestroyAfterErazing is set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Sigtrap.Relays;

public class PPRHD_DrawingSpawner : MonoBehaviour
{
    /// <summary>
    /// Starts at -1 to match the value Start writes, so the first step sets -0.6.
    /// </summary>
    float drawnPercent = -1f;
    Renderer _renderer;
    Coroutine corout;

    public Relay OnFinishedErazing;
    public UnityEvent OnFinishedDrawingUnityEvent;
    public Relay OnFinishedDrawing;

    public bool autoDestroyAfterErazing = true;

    void Start()
    {
        _renderer = GetComponentInChildren<Renderer>();
        _renderer.material.SetFloat("_AppearFactor", -1f);
        corout = StartCoroutine(AddAppear());
    }
    public void Reverse()
    {
        StopCoroutine(corout);
        corout = StartCoroutine(RemoveAppear());
    }
    IEnumerator AddAppear()
    {
        while (drawnPercent < 1f)
        {
            // From -1, five steps bring the factor to about 1, so a full drawing takes roughly one
            // second.
            drawnPercent += 0.4f;
            _renderer.material.SetFloat("_AppearFactor", drawnPercent);
            yield return new WaitForSeconds(0.2f);
        }
        OnFinishedDrawing?.Dispatch();
        OnFinishedDrawingUnityEvent?.Invoke();
    }
    IEnumerator RemoveAppear()
    {
        // Erasing starts from whatever value drawing had reached, so reversing partway needs fewer
        // steps.
        while (drawnPercent > -1f)
        {
            drawnPercent -= 0.4f;
            _renderer.material.SetFloat("_AppearFactor", drawnPercent);
            yield return new WaitForSeconds(0.2f);
        }
        OnFinishedErazing?.Dispatch();
        if(autoDestroyAfterErazing)
            Destroy(gameObject);
    }
}
