// Stand-in for the Input System package (UnityEngine.InputSystem): one keyboard whose text input the start types (as it
// presses keys for the legacy Input and Rewired); binding overrides are kept as text.
using System;

namespace UnityEngine.InputSystem
{
    public class Keyboard
    {
        private Keyboard()
        {
        }

        // The player's keyboard (the one the start types on).
        public static Keyboard current { get; } = new Keyboard();

        public event Action<char> onTextInput;

        // Not a Unity API: the start's entry for typed text, each character as the device reports it.
        public void SimulateTextInput(char c) => onTextInput?.Invoke(c);
    }

    public class InputAction
    {
        public struct CallbackContext
        {
        }
    }

    public class InputActionAsset : ScriptableObject
    {
        private string _bindingOverrides = "";

        public void LoadBindingOverridesFromJson(string json, bool removeExisting = true)
        {
            _bindingOverrides = json ?? "";
        }

        public string SaveBindingOverridesAsJson() => _bindingOverrides;
    }

    public class PlayerInput : MonoBehaviour
    {
    }
}

namespace UnityEngine.InputSystem.Interactions
{
    internal static class NamespaceAnchor
    {
    }
}

namespace UnityEngine.InputSystem.Utilities
{
    internal static class NamespaceAnchor
    {
    }
}
