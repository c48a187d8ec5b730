/*
 * Builds a scene-wide singleton index of tag-to-GameObject pairs from prop_tagged components.
 * Awake keeps the first instance, then scans active prop_tagged components and adds one entry per
 * tag string. An object with several tags therefore appears several times, and one tag can map to
 * many objects. Lookups filter a copy of the list by exact, case-sensitive tag match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// One tag-to-object pair, serializable so the list shows in the inspector.
/// </summary>
[Serializable]

public class object_with_tag
{

    public string tag;
    public GameObject game_object;
}

public class game_manager_tag_system : MonoBehaviour
{
    private static game_manager_tag_system _instance;
    public List<object_with_tag> all_tagged_objects = new List<object_with_tag>();


    public static game_manager_tag_system Instance { get { return _instance; } }


    void Awake()
    {
        if (_instance == null)
        {
            _instance = this; // Set the instance to this object
        }
        else if (_instance != this)
        {
            Destroy(gameObject); // Destroy duplicate instances
        }


        // Find all instances of the component
        List<prop_tagged> components = FindObjectsOfType<prop_tagged>().ToList();

        // Loop through each component and access the public string
        foreach (prop_tagged component in components)
        {

            // One entry per string, so listing the same tag twice on a component yields two
            // entries for that object.
            foreach (var item in component.tags)
            {
                object_with_tag to_add = new object_with_tag();
                to_add.tag = item;
                to_add.game_object = component.gameObject;
                all_tagged_objects.Add(to_add);
            }
        }

    }

    /// <summary>
    /// Returns the first match in scan order; if no entry has the tag, indexing the empty list
    /// throws ArgumentOutOfRangeException.
    /// </summary>
    public GameObject get_first_tagged_object(string tag)
    {
        List<object_with_tag> queried = new List<object_with_tag>();

        foreach (var item in all_tagged_objects)
        {
            queried.Add(item);
        }
        // RemoveAll works on the copy, so all_tagged_objects itself is never changed by a lookup.
        queried.RemoveAll(x => x.tag != tag);
        return queried[0].game_object;
    }


    /// <summary>
    /// Returns an empty list when nothing matches, and may hold the same object more than once.
    /// </summary>
    public List<GameObject> get_all_tagged_objects(string tag)
    {
        List<object_with_tag> queried = new List<object_with_tag>();

        foreach (var item in all_tagged_objects)
        {
            queried.Add(item);
        }

        queried.RemoveAll(x => x.tag != tag);

        List<GameObject> all_results = new List<GameObject>();

        foreach (var item in queried)
        {
            all_results.Add(item.game_object);
        }

        return all_results;
    }
}
