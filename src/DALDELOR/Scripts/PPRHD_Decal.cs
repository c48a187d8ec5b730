/*
 * Pooled decal that can attach blood-drop particles and blood tears to itself, fade out, and
 * return to the pool. Awake records the prefab's own children. Everything parented later, such as
 * drops and tears, is treated as foreign and is despawned or destroyed in OnDespawned.
 * StartDestroying runs Fade, which lowers the projector's fadeFactor and then calls OnDespawned.
 * OnDespawned clears timers, tweens and foreign children, removes the decal from the gore
 * counters, and hands the object back to the pool. OnEnable and OnSpawned both reset state, so
 * every reuse starts at full opacity and can emit drops again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.HighDefinition;
using UnityEngine.Serialization;
using UnityTimer;
using DG.Tweening;
using DALDELOR.Scripts.ToolsEngine;

namespace DALDELOR.Scripts
{
    public class PPRHD_Decal : MonoBehaviour, PPRHD_GoreObject, IPoolablePPRHD
    {
        public bool notRotate;
        public bool IsDecalBig;
        public bool CanDecalEmitDrops;
        public bool CanDecalEmitTearsStains;

        [FormerlySerializedAs("Randomize")]
        public bool RandomizeOnSpawn = true;

        [HideInInspector]
        public DecalProjector decal_projector;

        private Coroutine _fadeCoroutine;
        private bool _decalSpawned;
        private Timer _timer;
        private bool _isDespawning;
        private float _currentOpacity = 1f;

        private readonly List<Transform> _ownChildren = new List<Transform>();
        private static readonly List<Transform> _tmpChildren = new List<Transform>(8);

        /// <summary>
        /// Incremented on each enable, so a value read earlier no longer matches after the object
        /// has been pooled and enabled again.
        /// </summary>
        public int SpawnVersion { get; private set; }

        [field: SerializeField]
        public PPRHD_GoreType GoreObjectType { get; set; }

        public bool IsDestroying { get; set; }

        void Awake()
        {
            if (!decal_projector)
            {
                decal_projector = GetComponent<DecalProjector>();
            }

            Renderer decalRenderer = GetComponent<Renderer>();
            if (decalRenderer)
            {
                // Reading .material gives this renderer its own material instance. The random
                // noise rotation is set once per instance, not on every spawn.
                decalRenderer.material.SetFloat("NoiseRotation", Random.Range(0f, 360f));
            }

            // Snapshot of the prefab's children, taken before any effects are attached;
            // OnDespawned spares these and removes all others.
            for (int i = 0; i < transform.childCount; i++)
            {
                _ownChildren.Add(transform.GetChild(i));
            }
        }

        void OnEnable()
        {
            SpawnVersion++;
            ResetState();
            // When RandomizeOnSpawn is true, drops appear only if some other caller invokes
            // EmitDropDecal.
            if (decal_projector && !RandomizeOnSpawn)
            {
                EmitDropDecal(decal_projector.size.x, false);
            }
        }

        public void EmitDropDecal(float projectorSize, bool startIntence)
        {
            // Guard so drops are attached at most once per spawn; ResetState and OnDespawned clear
            // it.
            if (_decalSpawned)
            {
                return;
            }
            _decalSpawned = true;

            // For example, a projector size of 2 gives a drop emitter radius of 2 / 2 - 0.2 = 0.8.
            float dropRadius = projectorSize / 2f - 0.2f;

            // Only blood decals qualify, and only when the reversed forward vector points more
            // than 60 degrees away from world up.
            if (GoreObjectType == PPRHD_GoreType.DECALS_Blood && CanDecalEmitDrops && Vector3.Angle(transform.forward * -1f, Vector3.up) > 60f)
            {
                GameObject drops = Pool.Instance.Spawn(PPRHD_VFX_tools.Data.ParticlesBloodDrops, null, true);
                // Parenting the drops under the decal makes them foreign children, so OnDespawned
                // returns them to the pool.
                drops.transform.SetParent(transform, true);
                drops.transform.position = transform.position + transform.forward * 0.2f;
                drops.transform.rotation = Quaternion.LookRotation(Vector3.down);

                ParticleSystem particles = drops.GetComponent<ParticleSystem>();
                if (particles)
                {
                    ParticleSystem.ShapeModule shape = particles.shape;
                    shape.radius = dropRadius;
                    ParticleSystem.MainModule main = particles.main;
                    ParticleSystem.EmissionModule emission = particles.emission;

                    if (startIntence)
                    {
                        main.startDelay = new ParticleSystem.MinMaxCurve(0f, 0.5f);
                        emission.rateOverTime = 4f;
                        // The module structs write through to the particle system, so the callback
                        // lowers the rate on the live emitter after five seconds.
                        _timer = Timer.Register(5f, () =>
                        {
                            emission.rateOverTime = Random.Range(0.1f, 0.5f);
                        });
                        return;
                    }

                    // The prefab's delay and rate are copied back so a reused pooled emitter does
                    // not keep values set by an earlier intense emission.
                    ParticleSystem prefabParticles = PPRHD_VFX_tools.Data.ParticlesBloodDrops.GetComponent<ParticleSystem>();
                    main.startDelay = prefabParticles.main.startDelay;
                    emission.rateOverTime = prefabParticles.emission.rateOverTime;
                }
            }
        }

        public void SpawnTears(Vector3 decalCenter, float spawnRadius)
        {
            // Tears spawn only where the reversed forward vector has a vertical component between
            // -0.1 and 0.1, that is, on near-vertical surfaces.
            if (CanDecalEmitTearsStains && GoreObjectType == PPRHD_GoreType.DECALS_Blood
                && Vector3.Dot(transform.forward * -1f, Vector3.down) < 0.1f
                && Vector3.Dot(transform.forward * -1f, Vector3.up) < 0.1f)
            {
                // For example, a spawnRadius of 2 gives offsets within ±0.3 in the decal's local
                // plane.
                float offsetRange = spawnRadius / 4f - 0.2f;
                // The integer overload excludes its upper bound, so this yields 0 or 1 tear.
                int count = Random.Range(0, 2);
                for (int i = 0; i < count; i++)
                {
                    Vector3 localOffset = new Vector3(Random.Range(-offsetRange, offsetRange), Random.Range(-offsetRange, offsetRange), 0f);
                    Vector3 position = decalCenter + transform.TransformDirection(localOffset);
                    MELDEVO_BloodTear tear = Singleton<PPRHD_GoreManager>.Instance.SpawnBloodTear(position, transform.forward * -1f, 1f);
                    if (tear)
                    {
                        Quaternion rotation = tear.transform.rotation;
                        // Attaching the tear makes it a foreign child that OnDespawned cleans up,
                        // and the saved rotation is restored after parenting.
                        tear.transform.SetParent(transform, true);
                        tear.transform.rotation = rotation;
                    }
                }
            }
        }

        public void StartDestroying()
        {
            // Only one fade runs at a time; calling again restarts it from the current fadeFactor.
            if (_fadeCoroutine != null)
            {
                StopCoroutine(_fadeCoroutine);
            }
            IsDestroying = true;
            _fadeCoroutine = StartCoroutine(Fade());
        }

        public void OnDestroy()
        {
        }

        IEnumerator Fade()
        {
            if (decal_projector)
            {
                _currentOpacity = decal_projector.fadeFactor;
            }

            // Opacity drops by 1 per second, so a fade from 1 takes about a second and may end
            // slightly below zero.
            while (_currentOpacity > 0f)
            {
                _currentOpacity -= Time.deltaTime;
                if (decal_projector)
                {
                    decal_projector.fadeFactor = _currentOpacity;
                }
                yield return null;
            }

            _fadeCoroutine = null;
            OnDespawned();
        }

        public void OnSpawned()
        {
            ResetState();
        }

        public void OnDespawned()
        {
            // Guard against a nested call while teardown is still in progress.
            if (_isDespawning)
            {
                return;
            }
            _isDespawning = true;

            _timer?.Cancel();
            _timer = null;
            if (_fadeCoroutine != null)
            {
                StopCoroutine(_fadeCoroutine);
                _fadeCoroutine = null;
            }
            DOTween.Kill(this, false);
            _currentOpacity = 1f;
            if (decal_projector)
            {
                decal_projector.fadeFactor = 1f;
            }

            _tmpChildren.Clear();
            // Foreign children are collected first, because despawning or destroying them during
            // the loop would shift child indices.
            for (int i = 0; i < transform.childCount; i++)
            {
                Transform child = transform.GetChild(i);
                if (!_ownChildren.Contains(child))
                {
                    _tmpChildren.Add(child);
                }
            }
            foreach (Transform child in _tmpChildren)
            {
                GameObject childObject = child.gameObject;
                if (Pool.Instance.IsPooled(childObject))
                {
                    Pool.Instance.Despawn(childObject);
                }
                else
                {
                    // Destroy takes effect only at the end of the frame, so the child is
                    // deactivated right away.
                    childObject.SetActive(false);
                    Destroy(childObject);
                }
            }
            _tmpChildren.Clear();

            _decalSpawned = false;
            IsDestroying = false;
            PPRHD_GoreManager.TryRemoveGoreObjectIfContainsInAnyGoreCounter(this);
            // Flags are cleared before the pool takes the object, so the next spawn starts clean.
            _isDespawning = false;
            Pool.Instance.Despawn(gameObject);
        }

        void ResetState()
        {
            // This mirrors the cleanup part of OnDespawned but leaves children, gore counters and
            // the pool alone.
            _timer?.Cancel();
            _timer = null;
            if (_fadeCoroutine != null)
            {
                StopCoroutine(_fadeCoroutine);
                _fadeCoroutine = null;
            }
            DOTween.Kill(this, false);
            _currentOpacity = 1f;
            if (decal_projector)
            {
                decal_projector.fadeFactor = 1f;
            }
            _decalSpawned = false;
            IsDestroying = false;
        }
    }
}
