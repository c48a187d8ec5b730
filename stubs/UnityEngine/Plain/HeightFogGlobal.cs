// Stand-in for Boxophobic.AtmosphericHeightFog.HeightFogGlobal (Atmospheric Height Fog asset): keeps its camera; draws no fog.
namespace Boxophobic.AtmosphericHeightFog
{
    public class HeightFogGlobal : UnityEngine.MonoBehaviour
    {
        public UnityEngine.Camera mainCamera;
    }
}
