using Collider = UnityEngine.Collider;
using UnityEngine;

using DALDELOR.Scripts.ToolsEngine;
using DG.Tweening;

/// <summary>
/// Both methods are empty, but Unity still calls them every frame.
/// </summary>
public class prop_pprhd_pencil_pickup : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
    }
}
