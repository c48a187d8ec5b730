// Stand-in for Boxophobic Atmospheric Height Fog: the global fog component keeps its camera; no fog
// is rendered.
using UnityEngine;

namespace AtmosphericHeightFog
{
    public class HeightFogGlobal : MonoBehaviour
    {
        public Camera mainCamera;
    }
}

namespace Boxophobic.AtmosphericHeightFog
{
    internal static class Placeholder
    {
    }
}
