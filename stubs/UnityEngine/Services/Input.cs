// Stand-in for UnityEngine.Input (legacy input manager, Unity engine): keys and axes come from the start's typed commands.
using System.Collections.Generic;

namespace UnityEngine
{
    // Unity's numbering, for the keys the game names (and the mouse buttons behind GetMouseButton).
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Return = 13,
        Escape = 27,
        Space = 32,
        LeftBracket = 91,
        RightBracket = 93,
        H = 104,
        K = 107,
        M = 109,
        N = 110,
        O = 111,
        P = 112,
        Keypad4 = 260,
        Keypad5 = 261,
        Keypad6 = 262,
        F1 = 282,
        F2 = 283,
        F3 = 284,
        F4 = 285,
        F6 = 287,
        F7 = 288,
        F8 = 289,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        RightCommand = 309,
        LeftCommand = 310,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325,
        JoystickButton0 = 330,
        JoystickButton1 = 331,
        JoystickButton2 = 332,
        JoystickButton3 = 333
    }

    public static class Input
    {
        private static readonly object _lock = new object();
        private static readonly HashSet<KeyCode> _held = new HashSet<KeyCode>();
        // Frame on which a key went down / up; the edge is seen during the following frame only.
        private static readonly Dictionary<KeyCode, int> _downAt = new Dictionary<KeyCode, int>();
        private static readonly Dictionary<KeyCode, int> _upAt = new Dictionary<KeyCode, int>();
        private static readonly Dictionary<string, float> _axes = new Dictionary<string, float>();
        private static int _lastFrame;

        // The buttons of Unity's default input manager that the game asks for.
        private static readonly Dictionary<string, KeyCode> _buttons = new Dictionary<string, KeyCode>
        {
            ["Jump"] = KeyCode.Space,
            ["Submit"] = KeyCode.Return,
            ["Cancel"] = KeyCode.Escape,
            ["Fire1"] = KeyCode.Mouse0,
            ["Fire2"] = KeyCode.Mouse1,
            ["Fire3"] = KeyCode.Mouse2
        };

        // Stand-in: presses (down = true) or releases a key, as the start's typed commands do.
        public static void SetKey(KeyCode key, bool down)
        {
            lock (_lock)
            {
                Forget();
                if (down ? _held.Add(key) : _held.Remove(key))
                {
                    (down ? _downAt : _upAt)[key] = Time.frameCount;
                }
            }
        }

        public static Vector3 mousePosition => Vector3.zero;

        public static bool anyKey
        {
            get
            {
                lock (_lock)
                {
                    return _held.Count > 0;
                }
            }
        }

        public static bool GetKey(KeyCode key)
        {
            lock (_lock)
            {
                return _held.Contains(key);
            }
        }

        public static bool GetKeyDown(KeyCode key) => Edge(_downAt, key);

        public static bool GetKeyUp(KeyCode key) => Edge(_upAt, key);

        public static bool GetMouseButton(int button) => GetKey(MouseKey(button));

        public static bool GetMouseButtonDown(int button) => GetKeyDown(MouseKey(button));

        public static bool GetMouseButtonUp(int button) => GetKeyUp(MouseKey(button));

        public static bool GetButtonDown(string buttonName) => _buttons.TryGetValue(buttonName, out KeyCode key) && GetKeyDown(key);

        public static float GetAxis(string axisName)
        {
            lock (_lock)
            {
                return _axes.TryGetValue(axisName, out float value) ? value : 0f;
            }
        }

        public static float GetAxisRaw(string axisName) => GetAxis(axisName);

        private static KeyCode MouseKey(int button) => button >= 0 && button <= 2 ? KeyCode.Mouse0 + button : KeyCode.None;

        private static bool Edge(Dictionary<KeyCode, int> edges, KeyCode key)
        {
            lock (_lock)
            {
                Forget();
                return edges.TryGetValue(key, out int frame) && Time.frameCount == frame + 1;
            }
        }

        // Time going back means the engine was reset: old edges and held keys no longer apply.
        private static void Forget()
        {
            int frame = Time.frameCount;
            if (frame < _lastFrame)
            {
                _held.Clear();
                _downAt.Clear();
                _upAt.Clear();
                _axes.Clear();
            }
            _lastFrame = frame;
        }
    }
}
