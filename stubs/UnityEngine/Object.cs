// Stand-in for UnityEngine's Object (the engine cannot be had here).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum FindObjectsSortMode
    {
        None,
        InstanceID
    }

    public enum FindObjectsInactive
    {
        Exclude,
        Include
    }

    public class Object
    {
        private static int nextInstanceId = 1;
        private int instanceId;
        private string objectName = string.Empty;

        // Set once the object is destroyed: from then on it compares equal to null.
        internal bool destroyed;

        public Object()
        {
            instanceId = nextInstanceId++;
        }

        public virtual string name
        {
            get { return objectName; }
            set { objectName = value ?? string.Empty; }
        }

        public int GetInstanceID() => instanceId;

        internal static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override bool Equals(object other)
        {
            if (other is Object o) return this == o;
            return other == null && destroyed;
        }

        public override int GetHashCode() => instanceId;

        public override string ToString() => $"{name} ({GetType().FullName})";

        // Called when the object is destroyed (components and game objects override this).
        internal virtual void DestroyNow()
        {
            destroyed = true;
        }

        // Assets (materials, meshes, clips...) are cloned field by field.
        internal virtual Object CloneAsset()
        {
            var copy = (Object)MemberwiseClone();
            copy.instanceId = nextInstanceId++;
            return copy;
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Instantiator.Instantiate(original, position, rotation);

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj)) return;
            Engine.QueueDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (IsNull(go) || go.isAsset) return;
            Transform root = go.transform.root;
            Engine.MoveToScene(root.gameObject, Engine.DontDestroyScene());
        }

        public static T FindAnyObjectByType<T>() where T : Object => FindFirstObjectByType<T>();

        public static T FindFirstObjectByType<T>() where T : Object => FindFirstObjectByType<T>(FindObjectsInactive.Exclude);

        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
        {
            // No ordering is applied here, so the result is whichever match Engine.FindAll yields
            // first; Unity's FindFirstObjectByType returns the match that comes first in
            // instance-ID order.
            foreach (Object o in Engine.FindAll(typeof(T), findObjectsInactive == FindObjectsInactive.Include))
            {
                return (T)o;
            }
            return null;
        }

        public static T[] FindObjectsByType<T>() where T : Object =>
            FindObjectsByType<T>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);

        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object =>
            FindObjectsByType<T>(FindObjectsInactive.Exclude, sortMode);

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode)
            where T : Object
        {
            var list = new List<T>();
            foreach (Object o in Engine.FindAll(typeof(T), findObjectsInactive == FindObjectsInactive.Include))
            {
                list.Add((T)o);
            }
            if (sortMode == FindObjectsSortMode.InstanceID)
            {
                list.Sort((a, b) => a.GetInstanceID().CompareTo(b.GetInstanceID()));
            }
            return list.ToArray();
        }
    }
}
