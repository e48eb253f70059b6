// Stand-in for UnityEngine's GameObject (the engine cannot be had here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Holds its components in one list whose Transform entry is replaced in place when a Transform
    /// subtype is added, registers itself with Engine when constructed, and works out
    /// activeInHierarchy by walking up the parent transforms.
    /// </summary>
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool isAsset;
        internal SceneData sceneData;
        private Transform transformComponent;
        private int layerValue;
        private string tagValue = "Untagged";

        public GameObject(string name) : this(name, Type.EmptyTypes)
        {
        }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Engine.Register(this);
            transformComponent = new Transform();
            AttachComponent(transformComponent);
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        public Transform transform => transformComponent;

        public int layer
        {
            get { return layerValue; }
            // Any integer is stored here, whereas the engine logs an error for a layer outside 0
            // to 31.
            set { layerValue = value; }
        }

        public string tag
        {
            get { return tagValue; }
            set { tagValue = value ?? "Untagged"; }
        }

        public bool CompareTag(string t) => tagValue == t;

        public SceneManagement.Scene scene => new SceneManagement.Scene(sceneData);

        public bool activeSelf => activeSelfFlag;

        public bool activeInHierarchy
        {
            get
            {
                if (destroyed) return false;
                for (Transform t = transformComponent; t is not null; t = t.parentTransform)
                {
                    if (!t.gameObject.activeSelfFlag) return false;
                }
                return true;
            }
        }

        public void SetActive(bool value)
        {
            if (destroyed || activeSelfFlag == value) return;
            bool wasActive = activeInHierarchy;
            activeSelfFlag = value;
            bool nowActive = activeInHierarchy;
            if (wasActive == nowActive) return;
            if (nowActive) Engine.Activate(this);
            else Engine.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType)
        {
            if (destroyed) return null;
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                throw new ArgumentException($"{componentType.Name} is not a component type that can be added");
            }
            foreach (object attr in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                // Only the first required type is honoured here, while the engine's
                // RequireComponent also adds its second and third types.
                Type needed = ((RequireComponent)attr).m_Type0;
                if (needed != null && GetComponent(needed) == null && !needed.IsAbstract)
                {
                    AddComponent(needed);
                }
            }
            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                // A RectTransform replaces the plain Transform, keeping its place in the hierarchy.
                if (componentType.IsInstanceOfType(transformComponent)) return transformComponent;
                var replacement = (Transform)Activator.CreateInstance(componentType);
                replacement.TakeOver(transformComponent);
                int index = components.IndexOf(transformComponent);
                transformComponent.destroyed = true;
                transformComponent = replacement;
                replacement.gameObjectRef = this;
                components[index] = replacement;
                return replacement;
            }
            var component = (Component)Activator.CreateInstance(componentType);
            AttachComponent(component);
            Engine.ComponentAdded(component);
            return component;
        }

        private void AttachComponent(Component component)
        {
            component.gameObjectRef = this;
            components.Add(component);
        }

        internal void AttachClonedComponent(Component component)
        {
            if (component is Transform t)
            {
                int index = components.IndexOf(transformComponent);
                transformComponent.destroyed = true;
                transformComponent = t;
                component.gameObjectRef = this;
                components[index] = t;
                return;
            }
            AttachComponent(component);
            Engine.ComponentAdded(component);
        }

        internal void RemoveComponent(Component component)
        {
            components.Remove(component);
        }

        public T GetComponent<T>()
        {
            List<Component> list = components;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] is T match && !list[i].destroyed) return match;
            }
            return default;
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in components)
            {
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            }
            return null;
        }

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T GetComponentInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(transformComponent, includeInactive, found, true);
            return found.Count > 0 ? found[0] : default;
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var found = new List<T>();
            Collect(transformComponent, includeInactive, found, false);
            return found.ToArray();
        }

        private static void Collect<T>(Transform t, bool includeInactive, List<T> found, bool firstOnly)
        {
            GameObject go = t.gameObject;
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (Component c in go.components)
            {
                if (!c.destroyed && c is T match)
                {
                    found.Add(match);
                    if (firstOnly) return;
                }
            }
            foreach (Transform child in t.children.ToArray())
            {
                Collect(child, includeInactive, found, firstOnly);
                if (firstOnly && found.Count > 0) return;
            }
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (Transform t = transformComponent; t is not null; t = t.parentTransform)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy) continue;
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        internal override void DestroyNow()
        {
            Engine.DestroyGameObject(this);
        }
    }
}
