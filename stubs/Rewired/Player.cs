// Stand-in for Rewired.Player (Rewired input system): reads its actions from the elements bound in
// its enabled maps of its enabled controllers (keyboard keys given through ReInput.Simulate) plus the
// action input given directly through ReInput.Simulate. Times are unscaled seconds.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Rewired
{
    public struct InputActionSourceData
    {
        internal InputActionSourceData(Controller controller, ActionElementMap actionElementMap)
        {
            this.controller = controller;
            this.actionElementMap = actionElementMap;
        }

        public Controller controller { get; }

        public ControllerType controllerType => controller.type;

        public ActionElementMap actionElementMap { get; }
    }

    public class Player
    {
        /// <summary>
        /// The double-press window is fixed at 0.3 seconds here. Rewired reads it from the Input
        /// Behavior of each action.
        /// </summary>
        private const float DoublePressSpeed = 0.3f;

        private sealed class ActionState
        {
            public bool Down;
            public float DownSince;
            public float LastRelease = float.NegativeInfinity;
            public bool SecondPress;
        }

        private readonly Dictionary<int, ActionState> _states = new Dictionary<int, ActionState>();

        internal Player(int id, string name)
        {
            this.id = id;
            this.name = name;
            controllers = new ControllerHelper(this);
        }

        public int id { get; }

        public string name { get; }

        public ControllerHelper controllers { get; }

        /// <summary>
        /// Any nonzero value counts as pressed. For an axis, Rewired instead compares the value
        /// against the button dead zone of the action's Input Behavior.
        /// </summary>
        public bool GetButton(string actionName) => Value(ReInput.RequireAction(actionName), null) != 0f;

        public bool GetButtonDown(string actionName)
        {
            var action = ReInput.RequireAction(actionName);
            return action != null && Value(action, null) != 0f && !State(action).Down;
        }

        public bool GetButtonUp(string actionName)
        {
            var action = ReInput.RequireAction(actionName);
            return action != null && Value(action, null) == 0f && State(action).Down;
        }

        /// <summary>
        /// The axis is the raw sum of the bound elements plus any value given directly. Rewired's
        /// Input Behavior settings are not applied: no dead zone, no sensitivity and no
        /// digital-axis ramp for keys.
        /// </summary>
        public float GetAxis(string actionName) => Value(ReInput.RequireAction(actionName), null);

        public bool GetAnyButton() => controllers.Controllers.Any(c => c.enabled && c.GetAnyButton());

        public double GetButtonTimePressed(string actionName)
        {
            var action = ReInput.RequireAction(actionName);
            if (action == null || Value(action, null) == 0f)
            {
                return 0d;
            }
            var state = State(action);
            return state.Down ? Time.unscaledTime - state.DownSince : 0d;
        }

        public double GetAxisTimeActive(string actionName) => GetButtonTimePressed(actionName);

        // Held after a single press, once the double-press window (0.3 s) has gone by.
        public bool GetButtonSinglePressHold(string actionName)
        {
            var action = ReInput.RequireAction(actionName);
            if (action == null || Value(action, null) == 0f)
            {
                return false;
            }
            var state = State(action);
            return state.Down && !state.SecondPress && Time.unscaledTime - state.DownSince >= DoublePressSpeed;
        }

        public IList<InputActionSourceData> GetCurrentInputSources(string actionName)
        {
            var sources = new List<InputActionSourceData>();
            Value(ReInput.RequireAction(actionName), sources);
            return sources;
        }

        private ActionState State(InputAction action)
        {
            if (!_states.TryGetValue(action.id, out var state))
            {
                state = new ActionState();
                _states[action.id] = state;
            }
            return state;
        }

        internal void EndOfFrame()
        {
            var now = Time.unscaledTime;
            foreach (var action in ReInput.Actions)
            {
                var down = Value(action, null) != 0f;
                var state = State(action);
                if (down && !state.Down)
                {
                    state.DownSince = now;
                    state.SecondPress = now - state.LastRelease <= DoublePressSpeed;
                }
                else if (!down && state.Down)
                {
                    state.LastRelease = now;
                }
                state.Down = down;
            }
        }

        private float Value(InputAction action, List<InputActionSourceData> sources)
        {
            if (action == null)
            {
                return 0f;
            }
            var sum = 0f;
            foreach (var map in controllers.maps.AllMaps)
            {
                var controller = map.controller;
                if (!map.enabled || controller == null || !controller.enabled)
                {
                    continue;
                }
                foreach (var element in map.ElementMaps)
                {
                    if (!element.enabled || element.actionId != action.id)
                    {
                        continue;
                    }
                    var raw = controller.GetElementValue(element.elementType, element.elementIdentifierId);
                    float contribution;
                    if (element.elementType == ControllerElementType.Button)
                    {
                        contribution = element.axisContribution == Pole.Negative ? -raw : raw;
                    }
                    else
                    {
                        contribution = element.axisRange == AxisRange.Positive ? Mathf.Max(raw, 0f) : element.axisRange == AxisRange.Negative ? Mathf.Min(raw, 0f) : raw;
                        if (element.invert)
                        {
                            contribution = -contribution;
                        }
                    }
                    if (contribution != 0f)
                    {
                        sum += contribution;
                        sources?.Add(new InputActionSourceData(controller, element));
                    }
                }
            }
            // Keys and sticks are absolute axes, whose sum Rewired clamps; a value given directly is taken as it comes
            // (a mouse delta, which Rewired doesn't clamp).
            sum = Mathf.Clamp(sum, -1f, 1f);
            var keyboard = controllers.Keyboard;
            if (ReInput.Simulate.ActionValues.TryGetValue(action.name, out var direct) && keyboard.enabled
                && controllers.maps.AllMaps.Any(m => m.enabled && m.controller == keyboard && m.categoryId == action.categoryId))
            {
                sum += direct;
                sources?.Add(new InputActionSourceData(keyboard, null));
            }
            return sum;
        }

        public sealed class ControllerHelper
        {
            internal ControllerHelper(Player player)
            {
                maps = new MapHelper(player);
            }

            // Typed Controller here: the game writes `Joysticks.FirstOrDefault() ?? Keyboard`.
            public Controller Keyboard => ReInput.controllers.Keyboard;

            public IList<Joystick> Joysticks => ReInput.controllers.Joysticks;

            public IEnumerable<Controller> Controllers
            {
                get
                {
                    var list = new List<Controller> { Keyboard, ReInput.controllers.Mouse };
                    list.AddRange(Joysticks);
                    return list;
                }
            }

            public MapHelper maps { get; }

            public sealed class MapHelper
            {
                private readonly Player _player;
                private readonly List<ControllerMap> _maps = new List<ControllerMap>();

                internal MapHelper(Player player)
                {
                    _player = player;
                }

                internal IEnumerable<ControllerMap> AllMaps => _maps;

                public IEnumerable<ControllerMap> GetAllMaps() => _maps.ToArray();

                public IEnumerable<ControllerMap> GetAllMaps(ControllerType controllerType) => _maps.Where(m => m.controllerType == controllerType).ToArray();

                public void SetMapsEnabled(bool state, string categoryName)
                {
                    var categoryId = ReInput.FindCategoryId(categoryName);
                    foreach (var map in _maps)
                    {
                        if (map.categoryId == categoryId)
                        {
                            map.enabled = state;
                        }
                    }
                }

                public void LoadDefaultMaps(ControllerType controllerType)
                {
                    _maps.RemoveAll(m => m.controllerType == controllerType);
                    foreach (var controller in _player.controllers.Controllers)
                    {
                        if (controller.type != controllerType)
                        {
                            continue;
                        }
                        foreach (var (categoryId, layoutId) in ReInput.DefaultMapKeys(controllerType))
                        {
                            var map = ReInput.CreateDefaultMap(controller, categoryId, layoutId);
                            if (map != null)
                            {
                                _maps.Add(map);
                            }
                        }
                    }
                }

                internal void Replace(ControllerMap map)
                {
                    _maps.RemoveAll(m => m.controller == map.controller && m.categoryId == map.categoryId && m.layoutId == map.layoutId);
                    _maps.Add(map);
                }
            }
        }
    }
}
