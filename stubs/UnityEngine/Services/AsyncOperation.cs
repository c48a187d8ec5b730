// Stand-in for UnityEngine.AsyncOperation (Unity engine): an operation that the frame loop finishes on a later frame.
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> _completed;

        internal AsyncOperation()
        {
        }

        public bool isDone { get; private set; }

        public float progress { get; internal set; }

        public bool allowSceneActivation { get; set; } = true;

        internal void Finish()
        {
            if (isDone)
            {
                return;
            }
            progress = 1f;
            isDone = true;
            Action<AsyncOperation> handlers = _completed;
            _completed = null;
            handlers?.Invoke(this);
        }
    }
}
