// Stand-in for Rewired.ReInput (Rewired input system): ready while an InputManager is alive; one
// player ("Player", id 0) owns the keyboard and the mouse; no joystick is connected, so the
// connect/disconnect events never fire.
// Stand-in entry point (not Rewired API), used by the start's typed commands and the tests:
//   ReInput.Simulate.SetKey(KeyCode key, bool down)       - a keyboard key, reaching the actions it is
//                                                           bound to in enabled keyboard maps;
//   ReInput.Simulate.SetButton(string action, bool down)  - an action pressed directly;
//   ReInput.Simulate.SetAxis(string action, float value)  - an action's axis value directly, as it comes (not
//                                                           clamped: a mouse gives deltas);
//   ReInput.Simulate.ReleaseAll().
// Direct action input counts as keyboard input and reaches the action only while the player has an
// enabled keyboard map in the action's category. Values hold until changed; button down/up edges
// last one frame (the previous state is taken at the end of each frame).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public static class ReInput
    {
        private static InputManager _manager;
        private static Player _player;
        private static Keyboard _keyboard;
        private static Mouse _mouse;
        private static readonly List<Joystick> _joysticks = new List<Joystick>();
        private static readonly Dictionary<string, InputAction> _actionsByName = new Dictionary<string, InputAction>();
        private static readonly Dictionary<int, InputAction> _actionsById = new Dictionary<int, InputAction>();
        private static readonly HashSet<string> _reportedUnknown = new HashSet<string>();

        public static bool isReady => _manager != null && _player != null;

        public static PlayerHelper players { get; } = new PlayerHelper();

        public static ControllerHelper controllers { get; } = new ControllerHelper();

        public static MappingHelper mapping { get; } = new MappingHelper();

        public static UserDataStore userDataStore { get; private set; }

        public static event Action<ControllerStatusChangedEventArgs> ControllerConnectedEvent;

        public static event Action<ControllerStatusChangedEventArgs> ControllerDisconnectedEvent;

        internal static IEnumerable<InputAction> Actions => _actionsById.Values;

        internal static void Initialize(InputManager manager)
        {
            if (isReady)
            {
                return;
            }
            _manager = manager;
            _actionsByName.Clear();
            _actionsById.Clear();
            _reportedUnknown.Clear();
            foreach (var action in manager.actions)
            {
                if (action == null || string.IsNullOrEmpty(action.name))
                {
                    continue;
                }
                _actionsByName[action.name] = action;
                _actionsById[action.id] = action;
            }
            _keyboard = new Keyboard();
            _mouse = new Mouse();
            _joysticks.Clear();
            foreach (var data in manager.defaultMaps)
            {
                var controller = data.controllerType == ControllerType.Keyboard ? (Controller)_keyboard : data.controllerType == ControllerType.Mouse ? _mouse : null;
                controller?.LearnElementName(ElementId(data), data.elementIdentifierName);
            }
            Simulate.Clear();
            _player = new Player(0, "Player");
            foreach (ControllerType type in new[] { ControllerType.Keyboard, ControllerType.Mouse })
            {
                _player.controllers.maps.LoadDefaultMaps(type);
            }
            userDataStore = manager.GetComponent<UserDataStore>();
            if (userDataStore == null)
            {
                // A PlayerPrefs store is added when the InputManager's GameObject has none.
                // Rewired adds no store, so there userDataStore stays null without one.
                userDataStore = manager.gameObject.AddComponent<UserDataStore_PlayerPrefs>();
            }
            Engine.OnEndOfFrame -= EndOfFrame;
            Engine.OnEndOfFrame += EndOfFrame;
        }

        internal static void Deinitialize(InputManager manager)
        {
            if (_manager != manager)
            {
                return;
            }
            Engine.OnEndOfFrame -= EndOfFrame;
            _manager = null;
            _player = null;
            userDataStore = null;
            Simulate.Clear();
        }

        private static void EndOfFrame()
        {
            _player?.EndOfFrame();
            Simulate.EndOfFrame();
        }

        internal static int ElementId(InputManager.ElementMapData data)
        {
            return data.controllerType == ControllerType.Keyboard && data.elementIdentifierId == 0 && data.keyCode != KeyCode.None ? (int)data.keyCode : data.elementIdentifierId;
        }

        internal static InputAction FindAction(int actionId)
        {
            return _actionsById.TryGetValue(actionId, out var action) ? action : null;
        }

        internal static InputAction FindAction(string actionName)
        {
            return actionName != null && _actionsByName.TryGetValue(actionName, out var action) ? action : null;
        }

        internal static InputAction RequireAction(string actionName)
        {
            var action = FindAction(actionName);
            if (action == null && _reportedUnknown.Add(actionName ?? ""))
            {
                Debug.LogError("Rewired: the action \"" + actionName + "\" does not exist.");
            }
            return action;
        }

        internal static ControllerMap CreateDefaultMap(Controller controller, int categoryId, int layoutId)
        {
            if (_manager == null || !HasDefaultMap(controller.type, categoryId, layoutId))
            {
                return null;
            }
            var map = new ControllerMap(controller, controller.type, categoryId, layoutId);
            foreach (var data in _manager.defaultMaps)
            {
                if (data.controllerType != controller.type || data.categoryId != categoryId || data.layoutId != layoutId)
                {
                    continue;
                }
                var action = FindAction(data.actionName);
                if (action == null)
                {
                    continue;
                }
                map.CreateElementMapInternal(new ElementAssignment(controller.type, data.elementType, ElementId(data), data.axisRange, data.keyCode, ModifierKeyFlags.None, action.id, data.axisContribution, data.invert));
            }
            return map;
        }

        // Keyboard and mouse have a map (maybe empty) in every declared category; other maps exist
        // where the default bindings name them.
        internal static IEnumerable<(int categoryId, int layoutId)> DefaultMapKeys(ControllerType type)
        {
            var keys = new List<(int, int)>();
            if (_manager == null)
            {
                return keys;
            }
            if (type == ControllerType.Keyboard || type == ControllerType.Mouse)
            {
                foreach (var category in _manager.mapCategories)
                {
                    keys.Add((category.id, 0));
                }
            }
            foreach (var data in _manager.defaultMaps)
            {
                if (data.controllerType == type && !keys.Contains((data.categoryId, data.layoutId)))
                {
                    keys.Add((data.categoryId, data.layoutId));
                }
            }
            return keys;
        }

        private static bool HasDefaultMap(ControllerType type, int categoryId, int layoutId)
        {
            foreach (var key in DefaultMapKeys(type))
            {
                if (key.categoryId == categoryId && key.layoutId == layoutId)
                {
                    return true;
                }
            }
            return false;
        }

        internal static int FindCategoryId(string categoryName)
        {
            if (_manager != null)
            {
                foreach (var category in _manager.mapCategories)
                {
                    if (category.name == categoryName)
                    {
                        return category.id;
                    }
                }
            }
            return -1;
        }

        public sealed class PlayerHelper
        {
            internal PlayerHelper()
            {
            }

            public Player GetPlayer(int playerId)
            {
                // Only the one player with id 0 is ever returned. Rewired also keeps a System
                // player, which this stub does not have.
                return isReady && playerId == _player.id ? _player : null;
            }
        }

        public sealed class ControllerHelper
        {
            internal ControllerHelper()
            {
            }

            public Keyboard Keyboard => _keyboard;

            public Mouse Mouse => _mouse;

            public IList<Joystick> Joysticks => _joysticks.AsReadOnly();
        }

        public sealed class MappingHelper
        {
            internal MappingHelper()
            {
            }

            public ControllerMap GetControllerMapInstance(Controller controller, int categoryId, int layoutId)
            {
                return controller == null ? null : CreateDefaultMap(controller, categoryId, layoutId);
            }
        }

        public static class Simulate
        {
            internal static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
            internal static readonly HashSet<KeyCode> PreviousKeysDown = new HashSet<KeyCode>();
            internal static readonly Dictionary<string, float> ActionValues = new Dictionary<string, float>();

            internal static bool AnyActionInput
            {
                get
                {
                    foreach (var value in ActionValues.Values)
                    {
                        if (value != 0f)
                        {
                            return true;
                        }
                    }
                    return false;
                }
            }

            public static void SetKey(KeyCode key, bool down)
            {
                if (down)
                {
                    KeysDown.Add(key);
                }
                else
                {
                    KeysDown.Remove(key);
                }
            }

            public static void SetButton(string action, bool down)
            {
                SetAxis(action, down ? 1f : 0f);
            }

            public static void SetAxis(string action, float value)
            {
                if (string.IsNullOrEmpty(action))
                {
                    return;
                }
                if (value == 0f)
                {
                    ActionValues.Remove(action);
                }
                else
                {
                    ActionValues[action] = value;
                }
            }

            public static void ReleaseAll()
            {
                KeysDown.Clear();
                ActionValues.Clear();
            }

            internal static void Clear()
            {
                ReleaseAll();
                PreviousKeysDown.Clear();
            }

            internal static void EndOfFrame()
            {
                PreviousKeysDown.Clear();
                PreviousKeysDown.UnionWith(KeysDown);
            }
        }
    }
}
