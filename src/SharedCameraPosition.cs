/*
 * Serializable record of a level name, an integer position and a two-axis rotation, which can be
 * read from JSON.
 */
using System;
using Extensions;
using Storage;
using UnityEngine;

[Serializable]
public class SharedCameraPosition
{
    private const string PREFS_KEY = "SHARED_STATE";

    public string Level;
    public Vector3Int Position;
    public Vector2Int Rotation;

    /// <summary>
    /// Reads and writes the system clipboard.
    /// </summary>
    private static string Buffer
    {
        get => GUIUtility.systemCopyBuffer;
        set => GUIUtility.systemCopyBuffer = value;
    }

    public static bool TryGetSharedPosition(out SharedCameraPosition cameraPosition, bool clearPrefs = true)
    {
        cameraPosition = null;
        return false;
    }

    /// <summary>
    /// A parse exception yields null. The result is true only when the parsed object has a
    /// non-empty Level.
    /// </summary>
    private static bool TryGetSharedPosition(string source, out SharedCameraPosition cameraPosition)
    {
        try
        {
            cameraPosition = JsonUtility.FromJson<SharedCameraPosition>(source);
        }
        catch (Exception)
        {
            cameraPosition = null;
        }

        return cameraPosition?.Level.IsNullOrEmpty() == false;
    }
}
