// Stand-in for Rewired's enums and small event/polling types (Rewired input system).
using System;
using UnityEngine;

namespace Rewired
{
    public enum ControllerType
    {
        Keyboard = 0,
        Mouse = 1,
        Joystick = 2,
        Custom = 20,
    }

    public enum ControllerElementType
    {
        Axis = 0,
        Button = 1,
    }

    public enum Pole
    {
        Positive = 0,
        Negative = 1,
    }

    public enum AxisRange
    {
        Full = 0,
        Positive = 1,
        Negative = 2,
    }

    [Flags]
    public enum ModifierKeyFlags
    {
        None = 0,
        Control = 1,
        Alt = 2,
        Shift = 4,
        Command = 8,
    }

    public enum InputActionType
    {
        Axis = 0,
        Button = 1,
    }

    /// <summary>
    /// Nothing sets these properties, so name stays null and controllerType stays Keyboard here;
    /// real Rewired fills them from the controller that connected or disconnected.
    /// </summary>
    public class ControllerStatusChangedEventArgs : EventArgs
    {
        public string name { get; }

        public ControllerType controllerType { get; }
    }

    public struct ControllerPollingInfo
    {
        public ControllerPollingInfo(Controller controller, ControllerElementType elementType, int elementIdentifierId, string elementIdentifierName, KeyCode keyboardKey)
        {
            this.controller = controller;
            this.elementType = elementType;
            this.elementIdentifierId = elementIdentifierId;
            this.elementIdentifierName = elementIdentifierName;
            this.keyboardKey = keyboardKey;
        }

        public Controller controller { get; }

        public ControllerElementType elementType { get; }

        public int elementIdentifierId { get; }

        public string elementIdentifierName { get; }

        public KeyCode keyboardKey { get; }
    }
}
