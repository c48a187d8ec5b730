/*
 * On enable, gives the main camera an FPS_CustomLight unless it already has one or no main camera
 * exists.
 */
using UnityEngine;

//Creates custom light for main camera.
public class FPS_UseLight : MonoBehaviour
{
    void OnEnable()
    {
        Camera mainCamera = Camera.main;
        if (mainCamera == null)
            return;

        if (mainCamera.GetComponent<FPS_CustomLight>() == null)
            mainCamera.gameObject.AddComponent<FPS_CustomLight>();
    }
}
