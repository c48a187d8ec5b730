using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A speaker's portrait and name, and the subtitle keys it is shown for. A key in forceEndings
/// hides the portrait.
/// </summary>
[CreateAssetMenu(fileName = "SubsPortraitsSO", menuName = "DALDELOR/SubsPortraitsSO")]
public class SubsPortraitsSO : ScriptableObject
{
    public Texture Character;
    public string CharacterName = "";
    public List<string> sub_keys = new List<string>();
    public List<string> forceEndings = new List<string>();
}
