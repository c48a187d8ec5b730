/*
 * Warms shaders before play. RunPrewarm either replays a GraphicsStateCollection loaded from
 * Resources, or, when forced or when none is found, renders objects in front of a camera. Those
 * objects are a copy of the VFX root, each spawnable from game data, and each configured level
 * loaded additively, each group depending on config. It can also trace the graphics states it uses
 * to a file. _prewarmedLevels records finished levels so they are skipped later. _isRunning,
 * mirrored into a static flag, stays true with game sound muted while a run lasts.
 */
using System;
using System.Linq;
using Cysharp.Threading.Tasks;
using UniRx;

using UnityEngine;
using UnityEngine.Rendering;

using Scenes;
using Storage;
using Progress;
using Options;
using Extensions;
using Installers.Base;

using Object = UnityEngine.Object;

using Zenject;
using System.IO;
using System.Collections.Generic;
using FMODUnity;
using DALDELOR.Scripts.Audio;

namespace ShaderPrewarm
{
    public class ShadersPrewarmService : IShadersPrewarmService
    {
        [Inject] private ILevelsConfig _levelsConfig;
        [Inject] private ISceneManager _sceneManager;
        [Inject] private IStorageService _storageService;
        
        [Inject] private IGameSounds _gameSounds;
        [Inject] private IPrewarmConfig _config;
        [Inject] private PPRHD_GameData _gameData;
        [Inject] private DevOptions _devOptions;

        /// <summary>
        /// Levels already warmed, checked by PrewarmShadersOnLevelInternal and IsPrewarmNeeded.
        /// Replaying a saved collection adds every configured level at once.
        /// </summary>
        private readonly List<string> _prewarmedLevels = new();
        private readonly ReactiveProperty<bool> _isRunning = new();
        
        private const string FILE_NAME = "GraphicsStateCollection";
        private Vector3[] _offsets;
        private GraphicsStateCollection _graphicsStateCollection;

        public bool IsRunning => _isRunning.Value;

        /// <summary>
        /// Clears the static running flag when the runtime starts, so a value from an earlier run
        /// does not carry over.
        /// </summary>
        [RuntimeInitializeOnLoadMethod]
        private static void Reset()
        {
            IShadersPrewarmService.SetRunning(false);
        }
        
        [Inject]
        private void Construct()
        {
            _graphicsStateCollection = Resources.Load<GraphicsStateCollection>(FILE_NAME);
            // There is a single offset: Vector3.left scaled by 1 plus 2 units up gives (-1, 2, 0).
            // The camera sits one unit left of each target and two units above it.
            _offsets = new[]
            {
                Vector3.left,
            };
            
            for (int i = 0; i < _offsets.Length; i++)
            {
                _offsets[i] = _offsets[i] * 1f + Vector3.up * 2f;
            }
            
            // ReactiveProperty emits its current value on subscribe, so the static flag starts
            // false and then follows every change.
            _isRunning.Subscribe(IShadersPrewarmService.SetRunning);
        }
        
        public async UniTask RunPrewarm(Camera camera, GameObject allVfx, Action onPrewarmFinished)
        {
            await UniTask.DelayFrame(1);
            OnRunStarted();

            // Replay path: the loaded collection is warmed, and once isWarmedUp is true all
            // configured levels are marked done without being loaded.
            if (_config.ForceTracedPrewarm == false && _graphicsStateCollection != null)
            {
                _graphicsStateCollection.WarmUp();
                await UniTask.WaitUntil(() => _graphicsStateCollection.isWarmedUp);
                _prewarmedLevels.AddRange(_levelsConfig.Levels);
            }
            else 
            {
                // Tracing starts before any rendering so that every graphics state used by the
                // following captures is recorded, then saved under the storage root.
                if (_config.IsShaderTraceSupported)
                {
                    _graphicsStateCollection = new GraphicsStateCollection();
                    _graphicsStateCollection.BeginTrace();
                }
                
                if (_config.ForceTracedPrewarm || _config.PrewarmSpawnablesOnStart)
                {
                    await PrewarmVfx(camera, allVfx);
                    await PrewarmSpawnables(camera);
                }

                if (_config.ForceTracedPrewarm || _config.PrewarmLevelsOnStart)
                {
                    foreach (var level in _levelsConfig.Levels)
                        await PrewarmShadersOnLevelInternal(level, true);
                }

                if (_config.IsShaderTraceSupported)
                {
                    _graphicsStateCollection.EndTrace();
                    _graphicsStateCollection.SaveToFile(Path.Combine(_storageService.RootPath, FILE_NAME + ".graphicsState"));
                }
            }

            // The callback runs before OnRunEnded, so it still sees IsRunning true and sound
            // muted.
            onPrewarmFinished.Invoke();
            OnRunEnded();
        }
        
        private async UniTask PrewarmVfx(Camera camera, GameObject allVfx)
        {
            await PrewarmObject(camera, allVfx);
        }
        
        private async UniTask PrewarmSpawnables(Camera camera)
        {
            foreach (var spawnableObj in _gameData.GetAllSpawnableObjects())
            {
                await PrewarmObject(camera, spawnableObj);
            }
        }
        
        private async UniTask PrewarmObject(Camera camera, GameObject original)
        {
            // The original is deactivated first so the instantiated copy starts inactive. Its
            // components can then be stripped before any of them awake or enable. The original's
            // earlier active state is restored at the end.
            bool originalWasActive = original.activeSelf;
            original.SetActive(false);
            
            var copy = Object.Instantiate(original).transform;
            copy.position = Vector3.zero;

            // Components of the listed types are destroyed immediately, before activation, so none
            // of their code runs on the copy. An Animator is only disabled.
            foreach (var comp in copy.GetComponentsInChildren<Component>())
            {
                switch (comp)
                {
                    case BaseBehaviour:
                    case VFXFireHelper:
                    case DontGoThroughThings:
                    case PPRHD_AI_AnimatorMethodsReplicator:
                    case StudioEventEmitter:
                    case SoundEmitter:
                        Object.DestroyImmediate(comp);
                        break;
                    
                    case Animator anim:
                        anim.enabled = false;
                        break;
                }
            }
            
            copy.Activate();
            await CaptureObject(copy, camera);
            copy.Deactivate();

            original.SetActive(originalWasActive);
        }

        /// <summary>
        /// Public entry for a single level that wraps the shared level prewarm with the running
        /// flag and muting.
        /// </summary>
        public async UniTask PrewarmShadersOnLevel(string level, bool additive, Action onPrewarmFinished = null)
        {
            OnRunStarted();
            await PrewarmShadersOnLevelInternal(level, additive, onPrewarmFinished);
            OnRunEnded();
        }
        
        private void OnRunStarted()
        {
            _isRunning.Value = true;
            _gameSounds.Mute(true);
        }

        private void OnRunEnded()
        {
            _isRunning.Value = false;
            _gameSounds.RestorePreviousMuteState();
        }

        private async UniTask PrewarmShadersOnLevelInternal(string level, bool additive, Action onPrewarmFinished = null)
        {
            // An already warmed level is skipped, but the callback still fires so callers can
            // continue.
            if (_prewarmedLevels.Contains(level))
            {
                onPrewarmFinished?.Invoke();
                return;
            }
            
            float timer = Time.realtimeSinceStartup;
            
            await _sceneManager.LoadScene(level, additive);
            await UniTask.DelayFrame(2);

            // Inactive behaviours are included. The scene-name filter keeps only those of the
            // loaded level and leaves out other open scenes.
            var behaviours = Object.FindObjectsByType<BaseBehaviour>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                .Where(b => b.gameObject.scene.name == level)
                .ToList();
            
            // Takes the camera under the level's first PPRHD_player_camera, and First throws if
            // there is none. The camera is detached so its world position is set directly, and the
            // 140 degree field of view takes in more around each target.
            var camera = behaviours.OfType<PPRHD_player_camera>().First().GetComponentInChildren<Camera>();
            camera.fieldOfView = 140;
            camera.name = "PrewarmCamera";
            camera.transform.SetParent(null);
            
            // Remove cached behaviours that are irrelevant for prewarm
            behaviours.RemoveAll(b => b.TryGetComponent<RectTransform>(out _) || b is IBindable);
            behaviours.RemoveAll(b =>
                b is PPRHD_AI_Spawner ||
                b is PPRHD_pickup_spawner ||
                b.GetType().Name.SafeContains("group")
            );

            foreach (var behaviour in behaviours)
            {
                // Entries may have been destroyed while earlier captures were awaited, and Unity's
                // overloaded == reports them as null.
                if (behaviour == null)
                    continue;
                
                await CaptureObject(behaviour.transform, camera);
            }

            if(additive)
                await _sceneManager.UnloadScene(level);

            _prewarmedLevels.Add(level);
            Debug.Log($"{level} prewarm finished ({Time.realtimeSinceStartup - timer} sec)");
            onPrewarmFinished?.Invoke();
        }

        /// <summary>
        /// True only for names that IsLevel accepts (anything but Init or Main_Menu) and that are
        /// not yet in _prewarmedLevels.
        /// </summary>
        public bool IsPrewarmNeeded(string sceneName)
        {
            return SceneManager.IsLevel(sceneName) && _prewarmedLevels.Contains(sceneName) == false;
        }
        
        /// <summary>
        /// For each offset, the camera moves to the object's position plus that offset, aims at the
        /// object, and waits 2 ms unaffected by time scale. Example: an object at (5, 0, 0) with
        /// offset (-1, 2, 0) puts the camera at (4, 2, 0).
        /// </summary>
        private async UniTask CaptureObject(Transform obj, Camera camera)
        {
            if(obj == null)
                return;

            var pos = obj.position;
            foreach (var offset in _offsets)
            {
                var targetPos = pos + offset;
                camera.transform.position = targetPos;
                camera.transform.LookAt(pos, Vector3.up);
                
                TryAlignSceneViewToCamera(camera, pos);

                await DelayForCamCapture();
            }
        }
        
        private async UniTask DelayForCamCapture() =>
            await UniTask.Delay(2, true);

        private void TryAlignSceneViewToCamera(Camera camera, Vector3? lookAtPosition)
        {
        }
    }
}
