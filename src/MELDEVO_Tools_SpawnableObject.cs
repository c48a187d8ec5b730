/*
 * Serializable GameObject entry with a button tint and size, white and 35 by default.
 */
using UnityEngine;

[System.Serializable]
public class MELDEVO_Tools_SpawnableObject {
    public GameObject GameObject;
    public Color Color = Color.white;
    public float ButtonSize = 35;
}
