// Stand-in for UnityEngine.Experimental.Rendering.GraphicsFormat (Unity engine): the format names used.
namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None = 0,
        R8G8B8_SRGB,
        R8G8B8_UNorm,
        R8G8B8A8_SRGB,
        R8G8B8A8_UNorm,
        B8G8R8A8_SRGB,
        B8G8R8A8_UNorm,
        R16G16B16A16_SFloat,
        R32G32B32A32_SFloat
    }
}
