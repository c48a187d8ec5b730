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
            return type == ControllerType.Keyboard ? KeyName(keyCode != KeyCode.None ? keyCode : (KeyCode)elementIdentifierId) : "Element " + elementIdentifierId;
        }

        // Unity key code numbers: letters 97-122, digits 48-57, F1-F15 282-296, arrows 273-276,
        // modifiers 303-310.
        private static string KeyName(KeyCode key)
        {
            var code = (int)key;
            if (code >= 97 && code <= 122)
            {
                return ((char)(code - 32)).ToString();
            }
            if (code >= 48 && code <= 57)
            {
                return ((char)code).ToString();
            }
            if (code >= 282 && code <= 296)
            {
                return "F" + (code - 281);
            }
            switch (code)
            {
                case 8: return "Backspace";
                case 9: return "Tab";
                case 13: return "Return";
                case 27: return "Escape";
                case 32: return "Space";
                case 273: return "Up Arrow";
                case 274: return "Down Arrow";
                case 275: return "Right Arrow";
                case 276: return "Left Arrow";
                case 303: return "Right Shift";
                case 304: return "Left Shift";
                case 305: return "Right Control";
                case 306: return "Left Control";
                case 307: return "Right Alt";
                case 308: return "Left Alt";
                case 309: return "Right Command";
                case 310: return "Left Command";
            }
            return System.Enum.IsDefined(typeof(KeyCode), key) ? key.ToString() : "Key " + code;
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

            /// <summary>
            /// Always 0 here, while a real Rewired axis reports the controller's current reading.
            /// </summary>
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
        /// <summary>
        /// No mouse button or axis ever registers here, while real Rewired reads the physical
        /// mouse.
        /// </summary>
        internal Mouse() : base(0, "Mouse", ControllerType.Mouse, 3)
        {
        }

        public override bool GetAnyButton() => false;

        public override bool GetButtonDownById(int elementIdentifierId) => false;

        internal override float GetElementValue(ControllerElementType elementType, int elementIdentifierId) => 0f;
    }

    public sealed class Joystick : ControllerWithAxes
    {
        /// <summary>
        /// The axis count is fixed at six, and every button and axis reads false or 0 here; a real
        /// Rewired joystick takes its elements and values from the device.
        /// </summary>
        internal Joystick(int id, string name) : base(id, name, ControllerType.Joystick, 6)
        {
        }

        public override bool GetAnyButton() => false;

        public override bool GetButtonDownById(int elementIdentifierId) => false;

        internal override float GetElementValue(ControllerElementType elementType, int elementIdentifierId) => 0f;
    }
}
