/*
 * Reference-counts cursor requests. The first SetCursor(true) unlocks the cursor and turns camera
 * input off; later calls only raise the count. Only the SetCursor(false) that brings the count
 * back to zero relocks the cursor and turns the camera back on.
 */
using DG.Tweening;
using DALDELOR.Scripts.ToolsEngine;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using Zenject;


public class ImguiManager : MonoBehaviour
{
    [Inject] private Controls.IInput _input;

    public static ImguiManager Instance;

    int activeWindowsCount = 0;

    public void SetCursor(bool state)
    {
        if (state)
        {
            activeWindowsCount++;

            if (activeWindowsCount > 1)
                return;
        }
        else
        {
            activeWindowsCount--;

            if (activeWindowsCount > 0)
                return;
        }

        Cursor.UpdateLockState(!state);
        _input.CameraEnabled = !state;
    }

    private void Awake()
    {
        if (Instance != null)
        {
            Debug.LogError("More than one instance of Imgui manager!");
        }
        // A second instance only logs an error and then replaces the first as Instance.
        Instance = this;
    }
}
