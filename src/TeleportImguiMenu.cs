/*
 * Builds a teleport menu from a scene object named "tp_points" or "TP_POINTS". Start collects that
 * object's active children. ShowIMGUIStuff draws a button for each of them, which moves the player
 * there and closes the window, plus an END THE LEVEL button.
 */
using System.Collections.Generic;
using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;

public class TeleportImguiMenu : PprhdImguiBaseWindow
{
    private List<Transform> tp_points = new List<Transform>();
    private Transform tp_points_object;
    private PPRHD_player_locomotion_rb player;

    void Start()
    {
        player = Singleton<PPRHD_player_locomotion_rb>.Instance;

        // The lowercase name is tried first; if neither name is found, the list stays empty and
        // only the END button is drawn.
        tp_points_object = GameObject.Find("tp_points")?.transform;
        
        if (tp_points_object == null)
            tp_points_object = GameObject.Find("TP_POINTS")?.transform;
        
        if (tp_points_object == null)
        {
            return;
        }

        // Only direct children are visited, and activeSelf is checked once at Start, so points
        // activated later are not listed.
        foreach (Transform point in tp_points_object)
        {
            if (point.gameObject.activeSelf)
            {
                tp_points.Add(point);
            }
        }
    }

    protected override void ShowIMGUIStuff()
    {
        base.ShowIMGUIStuff();


        int _y = 0;
        if (tp_points.Count > 0)
        {
            foreach (Transform tp_point in tp_points)
            {
                if (GUI.Button(new Rect(0, _y, 160, 20), tp_point.name))
                {
                    TeleportToTransform(tp_point);
                    // Resets both flags together, so the next key press reopens the window.
                    SetWindowEnabled(false);
                    IMGUIButtonsShown = false;
                }

                _y += 20;
            }
        }

        if (GUI.Button(new Rect(0, _y, 160, 20), $"END THE LEVEL"))
        {
            Singleton<PPRHD_Game>.Instance.Victory();
            _y += 20;
        }
    }

    /// <summary>
    /// Moves the player to the point and turns the camera to face along the point's forward
    /// direction.
    /// </summary>
    public static void TeleportToTransform(Transform tp_point)
    {
        Singleton<PPRHD_player_locomotion_rb>.Instance.transform.position = tp_point.position;
        Singleton<PPRHD_player_camera>.Instance.Forward = tp_point.forward;
    }
}
