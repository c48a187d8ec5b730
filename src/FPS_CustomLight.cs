using UnityEngine;

/// <summary>
/// The main camera's custom light that FPS_UseLight adds (a blank placeholder: nothing is rendered here).
/// </summary>
public class FPS_CustomLight : MonoBehaviour
{
}
