/*
 * Lets listed particle systems outlive their owner: Detach unparents them in place and turns off
 * looping. OnEnable puts them back from snapshots taken in Awake. OnDestroy removes any that are
 * still detached.
 */
using System.Collections.Generic;
using Extensions;
using UnityEngine;

public class ParticleDetacher : MonoBehaviour
{
    public List<ParticleSystem> particlesToDetach = new List<ParticleSystem>();

    struct Snapshot
    {
        public Transform Parent;
        public Vector3 LocalPosition;
        public Quaternion LocalRotation;
        public Vector3 LocalScale;
        public bool Loop;
    }
    readonly List<Snapshot> _snapshots = new List<Snapshot>();
    bool _detached;
    void Awake()
    {
        foreach (var p in particlesToDetach)
        {
            // A default snapshot keeps _snapshots aligned by index with particlesToDetach, which
            // Reattach depends on.
            if (!p) { _snapshots.Add(default); continue; }
            var t = p.transform;
            _snapshots.Add(new Snapshot
            {
                Parent = t.parent,
                LocalPosition = t.localPosition,
                LocalRotation = t.localRotation,
                LocalScale = t.localScale,
                Loop = p.main.loop
            });
        }
    }
    void OnEnable()
    {
        Reattach();
    }
    public void Detach()
    {
        // The flag makes repeat calls do nothing until Reattach clears it.
        if (_detached) return;
        _detached = true;

        foreach (var p in particlesToDetach)
        {
            if (!p) continue;
            // Passing true keeps the world pose, so effects stay where they were when the owner
            // moves or disappears.
            p.transform.SetParent(null, true);
            var main = p.main;
            main.loop = false;
        }
    }
    void Reattach()
    {
        if (!_detached) return;
        _detached = false;

        for (int i = 0; i < particlesToDetach.Count; i++)
        {
            var p = particlesToDetach[i];
            if (!p) continue;

            var s  = _snapshots[i];
            var t  = p.transform;
            // Stopping and clearing first keeps old particles from jumping to the restored
            // position.
            p.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            // Passing false is needed because the saved values are local to the original parent.
            t.SetParent(s.Parent, false);
            t.localPosition = s.LocalPosition;
            t.localRotation = s.LocalRotation;
            t.localScale    = s.LocalScale;

            var main = p.main;
            main.loop = s.Loop;

            // Playback restarts only for systems set to play on awake.
            if (main.playOnAwake) p.Play(true);
        }
    }
    void OnDestroy()
    {
        if (!_detached) return;
        foreach (var p in particlesToDetach)
            if (p) Destroy(p.gameObject);
    }
}
