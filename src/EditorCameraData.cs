/*
 * Serializable camera position and rotation, with static helpers that build one from a Transform's
 * world pose or return a default instance.
 */
using System;
using UnityEngine;

[Serializable]
public struct EditorCameraData
{
    private const string CAMERA_DATA_KEY = "EDITOR_CAMERA_DATA";
    private const string SNAP_ENABLED_KEY = "EditorCameraSnapEnabled";

    public Vector3 Position;
    public Quaternion Rotation;

    public static bool ShouldSnapEditorCamera
    {
        get => false;
        set {}
    }
    
    public static EditorCameraData Load()
    {
        return new EditorCameraData();
    }
    
    public static void Save(Transform transform)
    {
        var data = new EditorCameraData()
        {
            Position = transform.position,
            Rotation = transform.rotation
        };

        // JsonUtility serializes the public Position and Rotation fields.
        JsonUtility.ToJson(data);
    }
}
