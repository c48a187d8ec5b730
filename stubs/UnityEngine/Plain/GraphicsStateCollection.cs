// Stand-in for UnityEngine.Rendering.GraphicsStateCollection (Unity engine): records no GPU state, so a warm-up has nothing to do and nothing is saved.
namespace UnityEngine.Rendering
{
    public class GraphicsStateCollection : Object
    {
        private bool _tracing;

        public bool isWarmedUp { get; private set; }

        public bool BeginTrace()
        {
            _tracing = true;
            return true;
        }

        public void EndTrace() => _tracing = false;

        // Nothing was traced, so there is nothing to warm: it is done at once.
        public void WarmUp() => isWarmedUp = true;

        // No graphics states are recorded here, so no file is written.
        public bool SaveToFile(string filePath) => false;
    }
}
