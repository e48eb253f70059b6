// Stand-in for UnityEngine.EventSystems (EventSystem, UIBehaviour, BaseInputModule, BaseRaycaster, BaseEventData).
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system is ignored here; Unity's BaseEventData keeps it and exposes its input
        /// module and selection through it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour
    {
        protected EventSystem eventSystem => GetComponent<EventSystem>();

        public abstract void Process();
    }

    public abstract class BaseRaycaster : UIBehaviour
    {
    }

    public class EventSystem : UIBehaviour
    {
        private static readonly List<EventSystem> systems = new List<EventSystem>();

        private GameObject selected;

        // The first enabled one, as the engine's: others wait until it goes.
        public static EventSystem current
        {
            get
            {
                systems.RemoveAll(s => s == null);
                return systems.Count > 0 ? systems[0] : null;
            }
            set
            {
                if (value == null || !systems.Remove(value)) return;
                systems.Insert(0, value);
            }
        }

        public GameObject currentSelectedGameObject => selected;

        /// <summary>
        /// Only stores the object; Unity's version also sends deselect and select events to the old
        /// and new selection.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected)
        {
            this.selected = selected;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            systems.Add(this);
        }

        protected override void OnDisable()
        {
            systems.Remove(this);
            base.OnDisable();
        }

        // The current event system lets its input module process the frame's input.
        protected virtual void Update()
        {
            if (current != this) return;
            BaseInputModule module = GetComponent<BaseInputModule>();
            if (module != null && module.IsActive()) module.Process();
        }

        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Hook()
        {
            EngineLoop.Resetting += systems.Clear;
        }
    }
}
