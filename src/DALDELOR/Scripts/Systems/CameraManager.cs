/*
 * Keeps one enabled camera at a time and moves the "MainCamera" tag onto whichever camera was
 * activated last. The camera that is the scene's main camera at Start is stored as the player
 * camera and switched to straight away. Instance points to the last CameraManager to run Awake.
 */
using UnityEngine;

namespace DALDELOR.Scripts.Systems
{
    public class CameraManager : MonoBehaviour
    {
        public static CameraManager Instance;

        private Camera currentCamera;
        private Camera playerCamera;

        public void ActivateNewCamera(Camera newCamera)
        {
            if (currentCamera != null)
            {
                // Moving the tag means Camera.main resolves to the newly active camera, not the
                // previous one.
                currentCamera.tag = "Untagged";
                currentCamera.enabled = false;
            }

            newCamera.enabled = true;
            currentCamera = newCamera;
            currentCamera.tag = "MainCamera";
        }

        public void ActivatePlayerCamera()
        {
            if (playerCamera == null)
            {
                Debug.LogError("No playerCamera!");
                return;
            }
            ActivateNewCamera(playerCamera);
        }
        
        private void Awake()
        {
            if (Instance != null)
                Debug.LogError("More than one CameraManagers is set in the scene! " + Instance + " and " + this);
            Instance = this;
        }

        void Start()
        {
            // This relies on the scene's player camera carrying the "MainCamera" tag when Start
            // runs.
            playerCamera = Camera.main;
            ActivatePlayerCamera();
        }

        
    }
}
