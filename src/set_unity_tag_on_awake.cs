/*
 * In Start, not Awake, sets the Unity tag on this object and its direct children (deeper
 * descendants keep theirs), skipping an empty string.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class set_unity_tag_on_awake : MonoBehaviour
{
    public string tag;
    void Start()
    {
        if (tag == "")
        return;
       transform.tag = tag;
       for (int i = 0, n = transform.childCount; i < n; i++) {
           transform.GetChild(i).gameObject.tag = tag;
       }

    }
}
