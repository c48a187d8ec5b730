/*
 * Stores a serialized list of tag strings on a GameObject; it has no behavior.
 */
using System.Collections.Generic;
using UnityEngine;

public class UserDataHolder : MonoBehaviour
{
    public List<string> PPRHD_BlenderExportTagList = new List<string>();
}
