// Stand-in for UnityEngine's AsyncOperation (the engine cannot be had here).
using System;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        private Action<AsyncOperation> completedHandlers;

        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        public int priority { get; set; }

        public event Action<AsyncOperation> completed
        {
            add
            {
                if (isDone) value?.Invoke(this);
                else completedHandlers += value;
            }
            remove { completedHandlers -= value; }
        }

        internal void Complete()
        {
            progress = 1f;
            isDone = true;
            completedHandlers?.Invoke(this);
        }
    }
}
