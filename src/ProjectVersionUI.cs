/*
 * On Awake, writes the app version, prefixed with "v", into a child TextMeshPro label.
 */
using Extensions;
using TMPro;
using UnityEngine;

public class ProjectVersionUI : MonoBehaviour
{
    private void Awake()
    {
        if (this.TryGetComponentInChildren(out TextMeshProUGUI text, false))
        {
            text.text = "v" + Application.version;
        }
    }
}
