// Stand-in for UnityEngine.Events' UnityAction and UnityEvent (the engine cannot be had here).
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private readonly List<UnityAction> listeners = new List<UnityAction>();

        public void AddListener(UnityAction call)
        {
            if (call != null) listeners.Add(call);
        }

        public void Invoke()
        {
            // A copy, so a listener may add or remove listeners while being called.
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }
}
