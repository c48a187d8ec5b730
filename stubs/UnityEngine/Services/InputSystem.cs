// Stand-in for the Input System package (UnityEngine.InputSystem): no input device is present; binding overrides are kept as text.
using System;

namespace UnityEngine.InputSystem
{
    public class Keyboard
    {
        private Keyboard()
        {
        }

        // No keyboard device is connected to this player.
        public static Keyboard current => null;

        public event Action<char> onTextInput;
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
