/*
 * Keeps developer switches in a ScriptableObject asset and, once initialized, polls the keyboard
 * each frame so that a quick double press of the dev key opens the dev popup, but only in debug
 * mode. Level states and the popup are resolved from a Zenject container passed in through
 * SetDIContainer. ResetToDefaults snapshots the current values as JSON before wiping them, and
 * Dispose writes that snapshot back.
 */
using System;
using Extensions;
using Gameplay;
using Options.UI;
using DALDELOR.Scripts.ToolsEngine;
using Progress;
using UnityEngine;
using Zenject;
using UniRx;

namespace Options
{
    [CreateAssetMenu(fileName = "DevOptions", menuName = "DALDELOR/DevOptions")]
    public class DevOptions : ScriptableObject, IInitializable, IDisposable
    {
        [HideInInspector] public bool StartFromState;
        [HideInInspector] public int LevelStateToRun;

        [HideInInspector] public GameObject PathLinkPrefab;

        [HideInInspector] public bool LogToFileInEditorMode = false;
        [HideInInspector] public bool BackupSaveInEditorMode = false; //Is auto-making backup's in editor mode
        public const KeyCode KEY = KeyCode.Backspace;
        public bool SkipContinueLoadPhase;
        public bool SkipPrewarmInEditor;
        public bool LoadSaveForDemoRun;       // Загружать ли последний сейв профиля при старте DemoRun (true) или начинать с чистого слота Level1 (false)
        public SaveType SaveTypeForDemoRun; // Тип сохранения который читаем в DemoRun режиме

        private static DevOptions _instance;
        private IDisposable _updateDisposable;
        private string _serialized;

        private DiContainer _diContainer;

        private float _lastTimeKeyPressed;
        

        public void RunState()
        {
            Resolve<ILevelStates>().RunState(LevelStateToRun);
        }

        public void RunNextState()
        {
            Resolve<ILevelStates>().RunNextState();
        }
        
        public void OpenPopup()
        {
            Resolve<DevOptionsPopup>()?.Open();
        }

        /// <summary>
        /// When Initialize has not set the instance, this loads the asset named DevOptions from a
        /// Resources folder and caches it.
        /// </summary>
        public static DevOptions Instance => _instance ?? (_instance = Resources.Load<DevOptions>("DevOptions"));

        public void Initialize()
        {
            _instance = this;

            _updateDisposable = Observable.EveryUpdate()
                .Subscribe(_ => OnUpdate());
        }

        private void OnUpdate()
        {
            if (!Input.GetKeyDown(KEY))
                return;
            
            if (! PPRHD_Game.Instance || ! PPRHD_Game.Instance.DEBUG_MODE)
                return;

            Debug.Log("DevOptions.OnUpdate", this);

            // Unscaled time keeps the gap check working when the time scale is changed or zero.
            // For example, presses at 10.0 and 10.3 differ by 0.3, which is under 0.5, so the
            // second press opens the popup.
            float timeNow = Time.unscaledTime;
            if ((timeNow - _lastTimeKeyPressed) < 0.5f)
            {
                OpenPopup();
            }
            _lastTimeKeyPressed = timeNow;
        }

        public void Dispose()
        {
            _instance = null;
            
            _updateDisposable?.Dispose();
            _updateDisposable = null;

            // Setting this to a negative value means the first press after disposal can never
            // count as the second half of a double press.
            _lastTimeKeyPressed = -1;

            if (_serialized.IsNullOrEmpty())
                return;
            JsonUtility.FromJsonOverwrite(_serialized, this);
            _serialized = null;

            this.TrySetDirty();
        }

        public void SetDIContainer(DiContainer diContainer)
        {
            _diContainer = diContainer;
        }

        private T Resolve<T>()
        {
            return _diContainer != null
                ? _diContainer.Resolve<T>()
                : default;
        }

        private void ResetToDefaults()
        {
            GameObject prefab = PathLinkPrefab; //Restore prefab reference after override
            
            // This snapshot is taken before the overwrite so that Dispose can put the original
            // values back.
            _serialized = JsonUtility.ToJson(this);
            // Copies every serialized field from a freshly created instance, which carries the
            // declared defaults.
            JsonUtility.FromJsonOverwrite(JsonUtility.ToJson(CreateInstance<DevOptions>()), this);

            PathLinkPrefab = prefab;

            this.TrySetDirty();
        }
    } 
}
