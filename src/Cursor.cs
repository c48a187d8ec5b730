/*
 * Wraps Unity's cursor so that locking also hides it and unlocking shows it. UnityEngine.Cursor is
 * fully qualified because this class has the same name.
 */
using UnityEngine;


internal class Cursor
{
    public static bool IsLocked => UnityEngine.Cursor.lockState == CursorLockMode.Locked;

    public static void UpdateLockState(bool lockCursor)
    {
        UnityEngine.Cursor.visible = !lockCursor;
        UnityEngine.Cursor.lockState = lockCursor ? CursorLockMode.Locked : CursorLockMode.None;
    }

    public static void Lock()
    {
        UpdateLockState(true);
    }

    public static void Unlock()
    {
        UpdateLockState(false);
    }
}
