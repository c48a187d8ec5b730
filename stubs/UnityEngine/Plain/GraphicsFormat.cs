// Stand-in for UnityEngine.Experimental.Rendering.GraphicsFormat (Unity engine): the format names used.
namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None = 0,
        R8G8B8_SRGB = 29,
        R8G8B8_UNorm = 30,
        R8G8B8A8_SRGB = 8,
        R8G8B8A8_UNorm = 4,
        B8G8R8A8_SRGB = 88,
        B8G8R8A8_UNorm = 87,
        R16G16B16A16_SFloat = 48,
        R32G32B32A32_SFloat = 52
    }
}
