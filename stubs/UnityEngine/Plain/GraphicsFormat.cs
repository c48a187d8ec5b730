// Stand-in for UnityEngine.Experimental.Rendering (Unity engine): GraphicsFormat values and a
// GraphicsStateCollection that records nothing (no GPU state here).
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

namespace UnityEngine.Experimental.Rendering
{
    public class GraphicsStateCollection : Object
    {
        public bool isTracing { get; private set; }
        public bool isWarmedUp { get; private set; }

        public bool BeginTrace()
        {
            isTracing = true;
            return true;
        }

        public void EndTrace() => isTracing = false;

        // Nothing was traced, so there is nothing to warm: it is done at once.
        public void WarmUp() => isWarmedUp = true;

        // No graphics states are recorded here, so no file is written.
        public bool SaveToFile(string filePath) => false;
    }
}
