// Stand-in for UnityEngine's Component, Behaviour and MonoBehaviour (the engine cannot be had here).
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject gameObjectRef;

        // Message bookkeeping used by the player loop.
        internal bool awoken;
        internal bool enableNotified;
        internal bool started;
        internal bool startQueued;

        public GameObject gameObject => gameObjectRef;

        public Transform transform => gameObjectRef?.transform;

        public override string name
        {
            get { return gameObjectRef is not null ? gameObjectRef.name : base.name; }
            set
            {
                if (gameObjectRef is not null) gameObjectRef.name = value;
                else base.name = value;
            }
        }

        public T GetComponent<T>() => gameObjectRef.GetComponent<T>();

        public bool TryGetComponent<T>(out T component) => gameObjectRef.TryGetComponent(out component);

        public T GetComponentInChildren<T>() => gameObjectRef.GetComponentInChildren<T>(false);

        public T[] GetComponentsInChildren<T>() => gameObjectRef.GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObjectRef.GetComponentsInChildren<T>(includeInactive);

        public T GetComponentInParent<T>() => gameObjectRef.GetComponentInParent<T>(false);

        internal override void DestroyNow()
        {
            if (destroyed) return;
            // Destroying a Transform here destroys its whole game object, unlike Unity, which
            // refuses and logs an error.
            if (this is Transform)
            {
                // A transform goes with its game object.
                Engine.DestroyGameObject(gameObjectRef);
                return;
            }
            Engine.DestroyComponent(this);
        }
    }

    public class Behaviour : Component
    {
        private bool enabledFlag = true;

        public bool enabled
        {
            get { return enabledFlag; }
            set
            {
                if (enabledFlag == value) return;
                enabledFlag = value;
                Engine.EnabledChanged(this);
            }
        }

        internal void SetEnabledQuietly(bool value)
        {
            enabledFlag = value;
        }

        // True from OnEnable on (not yet in Awake), as in the engine.
        public bool isActiveAndEnabled => !destroyed && enabledFlag && enableNotified && gameObjectRef is not null
            && gameObjectRef.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) throw new ArgumentNullException(nameof(routine));
            if (!gameObjectRef.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }
    }
}
