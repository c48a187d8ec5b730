/*
 * Reveals a renderer's material in discrete steps by raising its _AppearFactor shader value from
 * near -1 up to 1 over a set duration, then activates the linked objects. Play resets and starts a
 * run, and Update advances it and switches itself off at the end.
 */
using UnityEngine;

public class PPRHD_DrawingAppear : MonoBehaviour
{
    private static readonly int AppearFactorId = Shader.PropertyToID("_AppearFactor");

    public float duration = 0.4f;

    [Min(1)]
    public int steps = 5;

    public Renderer targetRenderer;

    public GameObject[] showWhenAppeared;

    private Material _material;

    private int _step;

    private float _timer;

    private void Awake()
    {
        // Kept off until Play, so Update never steps before the material is cached.
        enabled = false;
    }

    public void Play()
    {
        if (_material == null)
        {
            _material = targetRenderer.material;
        }

        SetShown(false);

        _timer = 0;
        _step = 1;

        ApplyStep();

        enabled = true;
    }

    private void Update()
    {
        // With the defaults of 0.4 s and 5 steps, each step lasts 0.1 s, and steps 1 to 5 give
        // factors -0.6, -0.2, 0.2, 0.6 and 1.
        var stepDuration = duration / (steps - 1);
        var step = _step;
        _timer += Time.deltaTime;

        // Several steps can pass in one long frame, and leftover time carries into the next frame.
        for (; _timer >= stepDuration && step < steps; step++)
        {
            _timer -= stepDuration;
        }

        if (step != _step)
        {
            _step = step;
            ApplyStep();
        }

        if (_step >= steps)
        {
            SetShown(true);
            enabled = false;
        }
    }

    private void ApplyStep()
    {
        _material.SetFloat(AppearFactorId, Mathf.Lerp(-1f, 1f, (float) _step / steps));
    }

    private void SetShown(bool shown)
    {
        foreach (var o in showWhenAppeared)
        {
            o.SetActive(shown);
        }
    }
}
