/*
 * Serializable face GameObject paired with a chance limited to 0 to 1 by the Inspector Range
 * slider.
 */
using UnityEngine;

[System.Serializable]
public struct face_object
{
   public GameObject face;
   [Range(0, 1)] public float chance;
}
