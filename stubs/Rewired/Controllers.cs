// Stand-in for Rewired's controllers (Rewired input system). The keyboard's keys and the input
// actions are driven by ReInput.Simulate (the start's typed commands); the mouse does not move and no
// joystick is connected. Input given to an action directly through ReInput.Simulate.SetButton /
// SetAxis counts as keyboard input.
using System.Collections.Generic;
using UnityEngine;

namespace Rewired
{
    public abstract class Controller
    {
        private readonly Dictionary<int, string> _elementNames = new Dictionary<int, string>();

        internal Controller(int id, string name, ControllerType type)
        {
            this.id = id;
            this.name = name;
            this.type = type;
        }

        public int id { get; }

        public string name { get; }

        public ControllerType type { get; }

        public bool enabled { get; set; } = true;

        public abstract bool GetAnyButton();

        public abstract bool GetButtonDownById(int elementIdentifierId);

        internal abstract float GetElementValue(ControllerElementType elementType, int elementIdentifierId);

        internal void LearnElementName(int elementIdentifierId, string elementName)
        {
            if (!string.IsNullOrEmpty(elementName) && !_elementNames.ContainsKey(elementIdentifierId))
            {
                _elementNames[elementIdentifierId] = elementName;
            }
        }

        internal string GetElementName(int elementIdentifierId, KeyCode keyCode)
        {
            if (_elementNames.TryGetValue(elementIdentifierId, out var elementName))
            {
                return elementName;
            }
            return type == ControllerType.Keyboard ? (keyCode != KeyCode.None ? keyCode : (KeyCode)elementIdentifierId).ToString() : "Element " + elementIdentifierId;
        }
    }

    public abstract class ControllerWithAxes : Controller
    {
        public sealed class Axis
        {
            internal Axis(int id)
            {
                this.id = id;
            }

            public int id { get; }

            public float value => 0f;
        }

        private readonly Axis[] _axes;

        internal ControllerWithAxes(int id, string name, ControllerType type, int axisCount) : base(id, name, type)
        {
            _axes = new Axis[axisCount];
            for (var i = 0; i < axisCount; i++)
            {
                _axes[i] = new Axis(i);
            }
        }

        public IList<Axis> Axes => _axes;
    }

    public sealed class Keyboard : Controller
    {
        internal Keyboard() : base(0, "Keyboard", ControllerType.Keyboard)
        {
        }

        public override bool GetAnyButton()
        {
            return enabled && (ReInput.Simulate.KeysDown.Count > 0 || ReInput.Simulate.AnyActionInput);
        }

        public override bool GetButtonDownById(int elementIdentifierId)
        {
            var key = (KeyCode)elementIdentifierId;
            return enabled && ReInput.Simulate.KeysDown.Contains(key) && !ReInput.Simulate.PreviousKeysDown.Contains(key);
        }

        internal override float GetElementValue(ControllerElementType elementType, int elementIdentifierId)
        {
            return enabled && ReInput.Simulate.KeysDown.Contains((KeyCode)elementIdentifierId) ? 1f : 0f;
        }
    }

    public sealed class Mouse : ControllerWithAxes
    {
        internal Mouse() : base(0, "Mouse", ControllerType.Mouse, 3)
        {
        }

        public override bool GetAnyButton() => false;

        public override bool GetButtonDownById(int elementIdentifierId) => false;

        internal override float GetElementValue(ControllerElementType elementType, int elementIdentifierId) => 0f;
    }

    public sealed class Joystick : ControllerWithAxes
    {
        internal Joystick(int id, string name) : base(id, name, ControllerType.Joystick, 6)
        {
        }

        public override bool GetAnyButton() => false;

        public override bool GetButtonDownById(int elementIdentifierId) => false;

        internal override float GetElementValue(ControllerElementType elementType, int elementIdentifierId) => 0f;
    }
}
