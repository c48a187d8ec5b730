/*
 * Forwards each member straight to UnityEngine.Input with the same name and casing, so code in the
 * Controls namespace resolves Input to this class and calls it exactly as it would the engine
 * class.
 */
using UnityEngine;

namespace Controls
{
    // ReSharper disable once InconsistentNaming
    internal class Input
    {
        public static Vector3 mousePosition => UnityEngine.Input.mousePosition;
        public static bool anyKey => UnityEngine.Input.anyKey;
        public static bool GetKeyDown(KeyCode keyCode) => UnityEngine.Input.GetKeyDown(keyCode);
        public static bool GetKeyUp(KeyCode keyCode) => UnityEngine.Input.GetKeyUp(keyCode);
        public static bool GetKey(KeyCode keyCode) => UnityEngine.Input.GetKey(keyCode);
        /// <summary>
        /// The axis name must exist in the Input Manager settings, or Unity throws an
        /// ArgumentException.
        /// </summary>
        public static float GetAxis(string axis) => UnityEngine.Input.GetAxis(axis);
        public static bool GetButtonDown(string button) => UnityEngine.Input.GetButtonDown(button);
        public static float GetAxisRaw(string axis) => UnityEngine.Input.GetAxisRaw(axis);
        /// <summary>
        /// Button index 0 is the left mouse button, 1 the right and 2 the middle.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => UnityEngine.Input.GetMouseButtonDown(button);
        public static bool GetMouseButtonUp(int button) => UnityEngine.Input.GetMouseButtonUp(button);
        public static bool GetMouseButton(int button) => UnityEngine.Input.GetMouseButton(button);
    }
}
