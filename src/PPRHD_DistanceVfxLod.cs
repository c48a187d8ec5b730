/*
 * Pauses and resumes emission of a prefab's looping particle systems based on camera distance,
 * polling on a coroutine instead of every frame. Awake picks the systems, OnEnable starts the
 * poll, and UpdateLod acts only when the in-range state flips.
 */
using System.Collections;
using System.Collections.Generic;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;

/// <summary>
/// Ставится на корень префаба. Зацикленные системы частиц (playOnAwake, активные) перестают
/// испускать частицы, когда камера дальше MaxDistance, и снова запускаются при приближении.
/// </summary>
public class PPRHD_DistanceVfxLod : MonoBehaviour
{
    public float MaxDistance = 15f;
    /// <summary>
    /// Read once in Awake, so a later change does not alter the wait.
    /// </summary>
    public float CheckInterval = 0.5f;

    private readonly List<ParticleSystem> _systems = new List<ParticleSystem>();
    private WaitForSeconds _wait;
    private bool _playing;

    private void Awake()
    {
        _wait = new WaitForSeconds(CheckInterval);
        foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
        {
            ParticleSystem.MainModule main = ps.main;
            // Only looping, play-on-awake systems whose own object is active are managed, and they
            // are collected once.
            if (main.loop && main.playOnAwake && ps.gameObject.activeSelf)
            {
                _systems.Add(ps);
            }
        }
    }

    private void OnEnable()
    {
        // Assumes the systems start out playing, so the first check stops them only if the camera
        // is already far away.
        _playing = true;
        StartCoroutine(CheckDistance());
    }

    private IEnumerator CheckDistance()
    {
        yield return new WaitForSeconds(Random.value * CheckInterval); // объекты спавнятся пачкой — проверяем не синхронно
        while (true)
        {
            UpdateLod();
            yield return _wait;
        }
    }

    private void UpdateLod()
    {
        PPRHD_player_camera cam = Singleton<PPRHD_player_camera>.Instance;
        if (!cam)
        {
            return;
        }

        // Squared distances avoid a square root; at a MaxDistance of 15 the cut-off is 225.
        bool shouldPlay = (cam.Position - transform.position).sqrMagnitude <= MaxDistance * MaxDistance;
        if (shouldPlay == _playing)
        {
            return;
        }
        _playing = shouldPlay;

        foreach (ParticleSystem ps in _systems)
        {
            if (shouldPlay)
            {
                // Each child system is listed separately, so Play and Stop act on this system
                // alone; StopEmitting lets live particles finish.
                ps.Play(false);
            }
            else
            {
                ps.Stop(false, ParticleSystemStopBehavior.StopEmitting);
            }
        }
    }
}
