/*
 * Wraps Rewired player 0 behind the game's input interface: it answers key, axis, movement and
 * camera queries, tracks which controller was used most recently, and publishes the current device
 * family as a reactive value. Construct loads the Rewired manager and subscribes a per-frame
 * update, which picks the active controller, toggles the options popup and switches UI navigation
 * events. Changes of UI window, game state or input source re-run HandleInputState, which sets
 * cursor lock, camera input and the Gameplay map category. Key queries read as not pressed while
 * frames are suppressed, and while loading unless the action is allow-listed. A list of controller
 * names ordered by last use is shared by UpdateInputSource, LastActiveController and
 * GetLastActiveControllerBySource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UI;
using UI.Base;
using Proto;
using Options;
using Options.UI;
using StateMachine;
using StateMachine.States;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using Zenject;
using Rewired;
using Rewired.Glyphs;
using Extensions;
using Controls;

namespace Controls
{
    public class GameInput : IInput, ICheatHotKeys, IDisposable
    {
        /// <summary>
        /// Minimum unscaled seconds between controller switches; GetActiveController ignores a
        /// different device until this long after the last switch, so touching two devices together
        /// does not flip the source back and forth.
        /// </summary>
        private const float INPUT_SOURCE_SWITCH_DELAY = 0.5f;
        /// <summary>
        /// Absolute axis value a controller must exceed to count as used when none of its buttons
        /// is pressed; a stick at 0.2 is ignored, at 0.35 it counts.
        /// </summary>
        private const float AXIS_THRESHOLD = 0.3f;

        /// <summary>
        /// Action names that GetKeyDown(string) still reports while the state machine is loading;
        /// every other action reads as not pressed then.
        /// </summary>
        private readonly HashSet<string> _keysAllowedOnLoading = new()
        {
            "NextTip"
        };
        
        private readonly ReactiveProperty<bool> _cameraEnabled = new(true);
        private readonly ReactiveProperty<bool> _controlsEnabled = new(true);
        private readonly ReactiveProperty<bool> _wasdEnabled = new(true);
        /// <summary>
        /// Published with forced notification by UpdateInputSource, so subscribers can run again
        /// even when the family value is unchanged.
        /// </summary>
        private readonly ReactiveProperty<GameInputSource> _inputSource = new();
        /// <summary>
        /// Controller names ordered by last use, newest at the end; SetLastActiveController removes
        /// an existing entry before appending, so each name appears at most once. Stale entries are
        /// pruned only by GetLastActiveControllerBySource.
        /// </summary>
        private readonly List<string> _activeControllersHistory = new();
        private readonly CompositeDisposable _disposables = new();
        private readonly ReactiveProperty<bool> _isInitialized = new();
        /// <summary>
        /// Key queries return false while the frame count is below this value; -1 suppresses
        /// nothing, since frame counts start at zero.
        /// </summary>
        private int _suppressedUntilFrame = -1;
        
        [Inject] private IGameOptions _gameOptions;
        [Inject] private IGameStateMachine _gameStateMachine;
        [Inject] private IGameUI _gameUI;
        [Inject] private IGameInputMapper _gameInputMapper;
        [Inject] private Proto.ProtoConfig _protoConfig;

        /// <summary>
        /// Seconds of unbroken movement input, built up by GetMovementInput only when it is called
        /// on consecutive frames.
        /// </summary>
        private float _movementInputTime;
        private int _lastMovementInputCheckFrame;
        /// <summary>
        /// Unscaled time of the last controller change, compared against INPUT_SOURCE_SWITCH_DELAY.
        /// </summary>
        private float _activeControllerSwitchTime;
        
        public static readonly GameKey[] AllKeys = EnumTools.GetValues<GameKey>(true).ToArray();
        public IReadOnlyReactiveProperty<bool> IsInitialized => _isInitialized;
        public IReadOnlyReactiveProperty<bool> CameraEnabledRx => _cameraEnabled;
        public IReadOnlyReactiveProperty<bool> ControlsEnabledRx => _controlsEnabled;
        public IReadOnlyReactiveProperty<GameInputSource> InputSource => _inputSource;
        /// <summary>
        /// Null until Rewired reports ready; members that use ?. fall back to false or zero in that
        /// case.
        /// </summary>
        public static Rewired.Player RewiredPlayer => ReInput.isReady ? ReInput.players.GetPlayer(0) : null;
        public static IInput Instance { get; private set; }
        private bool IsLoading => _gameStateMachine.IsLoading;
        private bool GamepadDetectionOff => _gameOptions.TurnOffGamepadDetection.Value;
        public bool IsGamepad => InputSource.Value == GameInputSource.Gamepad;

        /// <summary>
        /// With gamepad detection on, combines Unity's legacy Input.anyKey with any Rewired button
        /// of player 0; with it off, only the keyboard and mouse are asked, so gamepad buttons do
        /// not count.
        /// </summary>
        public bool IsAnyKey
        {
            get
            {
                if (!GamepadDetectionOff)
                {
                    return Input.anyKey || RewiredPlayer.GetAnyButton();
                }

                return ReInput.controllers.Keyboard.GetAnyButton() ||
                       ReInput.controllers.Mouse.GetAnyButton();
            }
        }

        public bool CameraEnabled
        {
            get => _cameraEnabled.Value;
            set
            {
                if (_cameraEnabled.Value == value)
                    return;

                _cameraEnabled.Value = value;
            }
        }

        public bool GameplayEnabled
        {
            get => _controlsEnabled.Value;
            set
            {
                // The early return also skips SetCategoryState, so Rewired maps are only touched
                // on a real change.
                if (_controlsEnabled.Value == value)
                    return;

                _controlsEnabled.Value = value;
                // Enables or disables player 0's maps in the Gameplay category together with the
                // flag.
                SetCategoryState(value, GameInputCategory.Gameplay);
            }
        }

        public bool WASDEnabled
        {
            get => _wasdEnabled.Value;
            // Only stored and exposed; no Rewired map is changed here.
            set => _wasdEnabled.Value = value;
        }

        /// <summary>
        /// SuppressOneFrame() called on frame 100 sets the limit to 101, so only frame 100 is
        /// suppressed.
        /// </summary>
        private bool IsInputSuppressed => Time.frameCount < _suppressedUntilFrame;

        [Inject]
        private void Construct()
        {
            Instance = this;
            GlyphTools.OverriddenLastActiveController = null;

            // The prefab is copied and marked DontDestroyOnLoad so the Rewired manager survives
            // scene loads.
            var rewiredInputManagerPrefab = Resources.Load<InputManager>("RewiredInputManager");
            UnityEngine.Object.DontDestroyOnLoad(rewiredInputManagerPrefab.Copy(null, true));

            Observable
                .EveryUpdate()
                .Subscribe(_ =>
                {
                    OnUpdate();
                })
                .AddTo(_disposables);

            // The three subscriptions using SkipLatestValueOnSubscribe ignore the value present at
            // subscribe time, so HandleInputState runs only on later window, state or source
            // changes.
            _gameUI.CurrentWindow
                .SkipLatestValueOnSubscribe()
                .Subscribe(_ =>
                {
                    HandleInputState();
                })
                .AddTo(_disposables);

            _gameStateMachine.CurrentState
                .SkipLatestValueOnSubscribe()
                .Subscribe(_ =>
                {
                    HandleInputState();
                })
                .AddTo(_disposables);

            InputSource
                .SkipLatestValueOnSubscribe()
                .Subscribe(_ => 
                {
                    HandleInputState();
                })
                .AddTo(_disposables);

            // No skip here, so joystick enabling is applied at once for the current option value
            // and again on each change.
            _gameOptions.TurnOffGamepadDetection
                .Subscribe(_ =>
                {
                    UpdateJoysticksEnabled();
                })
                .AddTo(_disposables);

            ReInput.ControllerConnectedEvent += OnControllerConnected;
            // Computes the initial source before IsInitialized turns true.
            UpdateInputSource();
            _isInitialized.Value = true;
        }

        private void OnUpdate()
        {
            // The source is updated first so the options toggle and navigation switch in the same
            // frame see this frame's source.
            UpdateInputSource();
            UpdateOptionsButton();
            UpdateUINavigationEvents();
        }

        private void UpdateOptionsButton()
        {
            // Acts only on the frame the Options action goes down and only when a popup instance
            // exists; the popup's own flags decide whether it may close or open.
            if (GetKeyDown(GameKey.Options) == false || OptionsPopup.Instance == null)
                return;

            if (OptionsPopup.Instance.IsOpened)
            {
                if (OptionsPopup.Instance.CanBeClosedByPressedBack)
                {
                    OptionsPopup.Instance.Close();
                }
            }
            else
            {
                if (OptionsPopup.Instance.CanBeOpenedByPressedKey)
                {
                    OptionsPopup.Instance.Open();
                }
            }
        }

        /// <summary>
        /// Compares the controller chosen this frame with the last active one. On a change it moves
        /// the controller to the end of the history, points glyph lookup at it and restarts the
        /// switch delay. A change is published when the device family differs, or when a different
        /// gamepad becomes active even though the family stays Gamepad. With no controller change,
        /// it publishes only if the stored value differs from the computed family, so a change held
        /// back while the mapper is busy is published on a later frame.
        /// </summary>
        private void UpdateInputSource()
        {
            var lastController = LastActiveController;
            var controller = GetActiveController();
            
            // A null controller counts as keyboard and mouse.
            var newInputSource = controller?.type.ToInputSource() ?? GameInputSource.KeyboardAndMouse;
            var inputSource = lastController?.type.ToInputSource() ?? GameInputSource.KeyboardAndMouse;
            var hasNewController = controller != lastController;
            var hasNewInputSource = newInputSource != inputSource;
            var hasNewInputSourceValue = _inputSource.Value != newInputSource;
            
            if (controller != lastController)
            {
                SetLastActiveController(controller);
                GlyphTools.OverriddenLastActiveController = controller;
                _activeControllerSwitchTime = Time.unscaledTime;
                hasNewInputSourceValue =
                    hasNewInputSource || (hasNewController && newInputSource == GameInputSource.Gamepad);
            }

            if (_gameInputMapper.IsMappingOrJustStopped == false && hasNewInputSourceValue)
            {
                _inputSource.SetValueAndForceNotify(newInputSource);
            }
        }

        private void OnControllerConnected(ControllerStatusChangedEventArgs args)
        {
            UpdateJoysticksEnabled();
        }

        private void UpdateUINavigationEvents()
        {
            var eventSystem = EventSystem.current;
            if (eventSystem == null)
                return;

            // Navigation events stay on only when the source is not a gamepad and gamepad
            // detection is on; turning them off also clears the current selection.
            var sendNavigationEvents = (IsGamepad == false) && (GamepadDetectionOff == false);
            if (eventSystem.sendNavigationEvents == sendNavigationEvents)
                return;

            eventSystem.sendNavigationEvents = sendNavigationEvents;

            if (sendNavigationEvents == false)
            {
                eventSystem.SetSelectedGameObject(null);
            }
        }

        /// <summary>
        /// Enables every joystick unless gamepad detection is off; it runs on option changes and on
        /// each connection so newly connected joysticks follow the option.
        /// </summary>
        private void UpdateJoysticksEnabled()
        {
            if (ReInput.isReady == false)
                return;
            
            foreach (var joystick in ReInput.controllers.Joysticks)
                joystick.enabled = GamepadDetectionOff == false;
        }

        private void SetLastActiveController(Controller currentActiveController)
        {
            var controllerName = GetControllerName(currentActiveController);
            var currentIndex = _activeControllersHistory.FindIndex(c => c == controllerName);
            
            if (currentIndex != -1)
                _activeControllersHistory.RemoveAt(currentIndex);
            
            _activeControllersHistory.Add(controllerName);
        }

        private string GetControllerName(Controller controller)
        {
            return controller.name;
        }
        
        /// <summary>
        /// Returns null when player 0 has no controller with that name, including when the history
        /// is empty.
        /// </summary>
        private Controller GetControllerByName(string name)
        {
            return RewiredPlayer.controllers.Controllers.FirstOrDefault(c => GetControllerName(c) == name);
        }

        /// <summary>
        /// With detection off, a missing or joystick last controller is replaced by the keyboard.
        /// Otherwise a joystick with input wins over keyboard or mouse input. Despite its name,
        /// mouseKeyboardController holds that joystick when one is found. A different device is
        /// taken only once the delay has passed: last switch at 10.0 s, pad touched at 10.3 s keeps
        /// the old controller, at 10.6 s switches. With no history and no input, the first joystick
        /// or else the keyboard is used.
        /// </summary>
        private Controller GetActiveController()
        {
            var lastController = LastActiveController;

            if (GamepadDetectionOff && (lastController == null || lastController.type == ControllerType.Joystick))
                return RewiredPlayer.controllers.Keyboard;
            
            var gamepadController = GamepadDetectionOff ? null : GetControllerWithInput(c => c.type == ControllerType.Joystick);
            var mouseKeyboardController = gamepadController ?? 
                                          GetControllerWithInput(c => c.type is ControllerType.Keyboard or ControllerType.Mouse);
            
            if(mouseKeyboardController != null && 
               mouseKeyboardController != lastController && 
               Time.unscaledTime - _activeControllerSwitchTime >= INPUT_SOURCE_SWITCH_DELAY)
                return mouseKeyboardController;

            if (lastController == null && mouseKeyboardController == null)
            {
                return RewiredPlayer.controllers.Joysticks.FirstOrDefault() ?? RewiredPlayer.controllers.Keyboard;
            }

            return lastController;
        }

        /// <summary>
        /// Returns the first matching controller with any button held or any axis beyond
        /// AXIS_THRESHOLD; controllers without axes qualify only through buttons, and null means no
        /// match had input.
        /// </summary>
        private Controller GetControllerWithInput(Func<Controller, bool> predicate)
        {
            var controllers = RewiredPlayer.controllers.Controllers
                .Where(predicate);
            
            foreach (var controller in controllers)
            {
                var isButtonPressed = controller.GetAnyButton();

                if (isButtonPressed == false)
                {
                    if (controller is not ControllerWithAxes controllerWithAxes)
                        continue;

                    var hasActiveAxes = controllerWithAxes.Axes
                        .Any(a => Mathf.Abs(a.value) > AXIS_THRESHOLD);

                    if (hasActiveAxes == false)
                        continue;
                }

                return controller;
            }

            return null;
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, the cursor is locked whenever the source is a
        /// gamepad, or while playing with no window or a window that locks the cursor. Camera and
        /// gameplay input are on only while playing and the window allows each.
        /// </summary>
        private void HandleInputState()
        {
            var currentWindow = _gameUI.CurrentWindow.Value;
            var isPlaying = _gameStateMachine.CurrentState.Value is IPlayState;

            Cursor.UpdateLockState(IsGamepad || isPlaying && (currentWindow == null || currentWindow.LocksCursor));
            CameraEnabled = isPlaying && (currentWindow == null || currentWindow.EnablesCameraInput);
            GameplayEnabled = isPlaying && (currentWindow == null || currentWindow.EnablesGameplayInput);
        }

        public void SetCategoryState(bool enable, params GameInputCategory[] categories)
        {
            // The enum name must match the Rewired map category name; nothing happens while
            // Rewired is not ready.
            foreach (var category in categories)
                RewiredPlayer?.controllers.maps.SetMapsEnabled(enable, category.ToString());
        }

        public bool GetKeyDown(GameKey key)
        {
            if (IsInputSuppressed)
                return false;

            // GameKey.None short-circuits; otherwise the enum name is used as the Rewired action
            // name.
            return key != GameKey.None && GetKeyDown(key.ToString());
        }
        
        public bool GetKeyDown(string key)
        {
            if (IsInputSuppressed)
                return false;

            return (IsLoading == false || _keysAllowedOnLoading.Contains(key)) && 
                   RewiredPlayer.GetButtonDown(key);
        }

        /// <summary>
        /// Tries the normal path first, then scans only disabled maps for elements bound to the
        /// action and checks their buttons directly, so the key is read even when its category is
        /// off. Enabled maps are skipped because GetKeyDown already covered them.
        /// </summary>
        public bool GetKeyDownIgnoringCategory(GameKey key)
        {
            if (GetKeyDown(key))
                return true;

            if (key == GameKey.None
                || IsInputSuppressed 
                || IsLoading 
                || RewiredPlayer == null)
                return false;

            var keyName = key.ToString();
            var allMaps = RewiredPlayer.controllers.maps.GetAllMaps();

            foreach (var controllerMap in allMaps)
            {
                if(controllerMap.enabled)
                    continue;
                
                var elements = controllerMap.ElementMapsWithAction(keyName);

                foreach (var element in elements)
                {
                    if (controllerMap.controller.GetButtonDownById(element.elementIdentifierId))
                        return true;
                }
            }

            return false;
        }
        
        public bool GetKey(GameKey key)
        {
            if (IsInputSuppressed)
                return false;

            return RewiredPlayer?.GetButton(key.ToString()) ?? false;
        }

        /// <summary>
        /// Not affected by suppression. Keys with an axis report that axis's active time; others
        /// report button press time under GetKeyName, which may differ from the enum name. Returns
        /// 0 while Rewired is not ready.
        /// </summary>
        public float GetKeyPressedTime(GameKey key)
        {
            if (RewiredPlayer != null)
            {
                var axis = key.GetKeyAxis();
                return axis != GameAxis.None
                    ? (float)RewiredPlayer.GetAxisTimeActive(axis.ToString())
                    : (float)RewiredPlayer.GetButtonTimePressed(key.GetKeyName());
            }

            return 0;
        }

        public float GetMovementInputTime()
        {
            return _movementInputTime;
        }

        public bool GetKeySinglePressHold(GameKey key)
        {
            if (IsInputSuppressed)
                return false;

            return RewiredPlayer?.GetButtonSinglePressHold(key.ToString()) ?? false;
        }
        
        public bool GetKeyUp(GameKey key)
        {
            if (IsInputSuppressed)
                return false;

            return RewiredPlayer?.GetButtonUp(key.ToString()) ?? false;
        }

        /// <summary>
        /// True when any current source of the action is a mouse axis element, such as a wheel
        /// bound as an axis.
        /// </summary>
        public bool IsKeyFromMouseWheel(GameKey key)
        {
            var buttonInputs = RewiredPlayer?.GetCurrentInputSources(key.ToString());
            if (buttonInputs == null)
                return false;
            
            foreach (var buttonInput in buttonInputs)
            {
                if (buttonInput.controllerType == ControllerType.Mouse &&
                    buttonInput.actionElementMap?.elementType == ControllerElementType.Axis)
                    return true;
            }

            return false;
        }

        public float GetAxis(GameAxis axis)
        {
            return RewiredPlayer?.GetAxis(axis.ToString()) ?? 0f;
        }
        
        /// <summary>
        /// Reads the same value as GetAxis.
        /// </summary>
        private float GetRawAxis(GameAxis axis)
        {
            return RewiredPlayer?.GetAxis(axis.ToString()) ?? 0f;
        }

        /// <summary>
        /// Returns normalized movement and updates the hold timer. Called on frames 10, 11 and 12
        /// with input and a 0.016 s delta, the timer reads 0.032 after frame 12, assuming frame 10
        /// followed a gap and reset it. A skipped frame or zero input resets it; a second call in
        /// the same frame leaves it unchanged.
        /// </summary>
        public Vector2 GetMovementInput()
        {
            var movementInput = GetDirection(GameAxis.MovementHorizontal, GameAxis.MovementVertical, true);
            var frame = Time.frameCount;
            var delta = frame - _lastMovementInputCheckFrame;

            if (delta > 1 || movementInput.sqrMagnitude.EqualsTo(0))
            {
                _movementInputTime = 0;
            }
            else if (delta == 1)
            {
                _movementInputTime += Time.deltaTime;
            }

            _lastMovementInputCheckFrame = frame;
            return movementInput;
        }

        /// <summary>
        /// Gamepad input is scaled by camera sensitivity and unscaled delta time; mouse input only
        /// by mouse sensitivity. Inversion flips only the vertical component, using the option that
        /// matches the current source.
        /// </summary>
        public Vector2 GetCameraInput()
        {
            var cameraInput = GetCameraInputRaw();

            if (IsGamepad)
            {
                var deltaTime = Time.unscaledDeltaTime;
                var sensitivity = _gameOptions.CameraSensitivity;
                cameraInput *= sensitivity * deltaTime;
            }
            else
            {
                var sensitivity = _gameOptions.MouseSensitivity;
                cameraInput *= sensitivity;
            }
            
            var invert = IsGamepad ? _gameOptions.InvertCamera : _gameOptions.InvertMouse;

            if (invert)
                cameraInput.y = -cameraInput.y;

            return cameraInput;
        }

        public Vector2 GetCameraInputRaw()
        {
            return GetDirection(GameAxis.CameraHorizontal, GameAxis.CameraVertical, false);
        }

        /// <summary>
        /// Digital keys win in the order left, right, up, down, each subject to suppression and
        /// loading; otherwise the normalized navigation axes are used, and null means no input.
        /// </summary>
        public Vector2? GetNavigationInput()
        {
            if (GetKeyDown(GameKey.Left))
                return Vector2.left;
            
            if (GetKeyDown(GameKey.Right))
                return Vector2.right;
            
            if (GetKeyDown(GameKey.Up))
                return Vector2.up;
            
            if (GetKeyDown(GameKey.Down))
                return Vector2.down;
            
            var direction = GetDirection(GameAxis.NavigationHorizontal, GameAxis.NavigationVertical, true);
            
            return direction.sqrMagnitude > 0 ? direction : null;
        }

        public void DisableInput()
        {
            CameraEnabled = false;
            GameplayEnabled = false;
        }

        public (string mapString, Sprite glyph) GetKeyGlyph(GameKey key)
        {
            var map = _gameInputMapper.GetMapFor(key, GameInputSource.None);
            var glyph = map.ActionElementMap?.elementIdentifierGlyph as Sprite;

            // Returns the mapper's empty-map text when nothing is bound, otherwise an actionGlyph
            // tag with the element name; the sprite may be null.
            return (mapString: map.ElementStr == Map.Empty ? _gameInputMapper.GetEmptyMapText(key) : $"<actionGlyph {map.ElementStr}>", glyph);
        }

        /// <summary>
        /// The default of 1 suppresses only the current frame; 3 covers the current frame and the
        /// next two.
        /// </summary>
        public void SuppressOneFrame(int frames = 1)
        {
            _suppressedUntilFrame = Time.frameCount + frames;
        }

        public Controller LastActiveController => GetControllerByName(_activeControllersHistory.LastOrDefault());
        
        /// <summary>
        /// Walks the history from newest to oldest, dropping entries whose controller is gone or
        /// disabled, and returns the first whose family matches; otherwise falls back to
        /// LastActiveController, which may be of another family or null.
        /// </summary>
        public Controller GetLastActiveControllerBySource(GameInputSource source)
        {
            for (var i = _activeControllersHistory.Count - 1; i >= 0; i--)
            {
                var controllerName = _activeControllersHistory[i];
                var controller = GetControllerByName(controllerName);
                
                if(controller == null || controller.enabled == false)
                {
                    _activeControllersHistory.RemoveAt(i);
                    
                    continue;
                }
                
                var controllerSource = controller.type.ToInputSource();

                if (controllerSource == source)
                {
                    return controller;
                }
            }

            return LastActiveController;
        }
        
        private Vector2 GetDirection(GameAxis horizontal, GameAxis vertical, bool normalize)
        {
            var direction = new Vector2(GetAxis(horizontal), GetAxis(vertical));
            
            // Normalizing a zero vector yields zero, so no input stays no input.
            return normalize ? direction.normalized : direction;
        }

        private Vector2 GetRawDirection(GameAxis horizontal, GameAxis vertical, bool normalize)
        {
            var direction = new Vector2(GetRawAxis(horizontal), GetRawAxis(vertical));
            
            return normalize ? direction.normalized : direction;
        }

        public bool PressedSlowMo => PressedCheatKey(KeyCode.N);
        public bool PressedProtoPopup => false;

        /// <summary>
        /// Returns false for every key code, so both cheat properties never report a press.
        /// </summary>
        private bool PressedCheatKey(KeyCode keyCode)
        {
            return false;
        }

        /// <summary>
        /// Removes the connection handler and ends the update and change subscriptions.
        /// </summary>
        public void Dispose()
        {
            ReInput.ControllerConnectedEvent -= OnControllerConnected;
            _disposables?.Dispose();
        }
    }

    public class GameKeysMapGroup
    {
        public string Name;
        public GameKey[] Keys;
    }

    /// <summary>
    /// Describes one key binding; ElementStr yields Empty when no element name exists, which
    /// GetKeyGlyph checks to choose placeholder text.
    /// </summary>
    public struct Map
    {
        public const string Empty = "-";
        
        public GameKey Key { get; set; }
        public ControllerType ControllerType { get; set; }
        public ActionElementMap ActionElementMap { get; set; }
        
        public bool Exists => ActionElementMap != null;
        private string Element => ActionElementMap?.elementIdentifierName ?? string.Empty;
        public string ElementStr => Element.IsNullOrEmpty() ? Empty : Element;
    }
    
    [Serializable]
    public class SavedControllerMap
    {
        public ControllerType Type;
        public string Data;
    }
}
