/*
 * Empty ScriptableObject type that can be created from the asset menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "EditorAssets", menuName = "DALDELOR/EditorAssets")]
public class EditorAssets : ScriptableObject
{

}
