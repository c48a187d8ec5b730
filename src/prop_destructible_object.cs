using DALDELOR.Scripts.ToolsEngine;
using UnityEngine;


/// <summary>
/// Both methods are empty, but Unity still calls them every frame.
/// </summary>
public class prop_destructible_object : MonoBehaviour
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
