// Stand-in for UnityEngine.Rendering.HighDefinition (HDRP): components and volume overrides keep their values; nothing is rendered.
namespace UnityEngine.Rendering.HighDefinition
{
    public class DecalProjector : MonoBehaviour
    {
        public Material material { get; set; }
        public float fadeFactor { get; set; } = 1f;
        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);
        public Vector3 pivot { get; set; } = new Vector3(0f, 0f, 0.5f);
    }

    public class HDAdditionalLightData : MonoBehaviour
    {
        public bool displayAreaLightEmissiveMesh { get; set; }
    }

    public class HDAdditionalCameraData : MonoBehaviour
    {
        public enum ClearColorMode
        {
            Sky,
            Color,
            None
        }

        public ClearColorMode clearColorMode = ClearColorMode.Sky;
        public Color backgroundColorHDR = new Color(0.025f, 0.07f, 0.19f, 0f);
    }

    public sealed class LiftGammaGain : VolumeComponent
    {
        public Vector4Parameter gain = new Vector4Parameter(new Vector4(1f, 1f, 1f, 0f));
    }

    public sealed class FilmGrain : VolumeComponent
    {
        public TextureParameter texture = new TextureParameter(null);
    }

    public sealed class ColorAdjustments : VolumeComponent
    {
        public ColorParameter colorFilter = new ColorParameter(Color.white);
    }
}
