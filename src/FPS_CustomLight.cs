using UnityEngine;

/// <summary>
/// The light FPS_UseLight puts on the main camera: a point light that goes where the camera goes.
/// </summary>
public class FPS_CustomLight : MonoBehaviour
{
    private void Awake()
    {
        var lightObject = new GameObject("FPS_CustomLight");
        lightObject.transform.SetParent(transform, false);
        Light customLight = lightObject.AddComponent<Light>();
        customLight.type = LightType.Point;
    }
}
