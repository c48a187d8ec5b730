/*
 * Holds tag strings that game_manager_tag_system reads in its Awake, indexing this object once per
 * entry.
 */
using System.Collections.Generic;
using UnityEngine;

public class prop_tagged : MonoBehaviour
{
    public List<string> tags = new List<string>();
}
