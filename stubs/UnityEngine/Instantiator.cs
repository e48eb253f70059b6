// Stand-in for the engine's Instantiate: clones a hierarchy the way its serializer does (the engine cannot be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Clones in two passes: CloneObjects builds matching GameObjects and blank components and
    /// records each original against its copy in a map keyed by reference, then CopyFields fills
    /// every copied component's serialized fields, sending references through that map. The work
    /// runs between Engine.BeginDefer and EndDefer, and EndDefer runs even when cloning throws. A
    /// non-null original with no GameObject is copied through CloneAsset instead.
    /// </summary>
    internal static class Instantiator
    {
        private const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic
            | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<Type, List<FieldInfo>> fieldCache = new Dictionary<Type, List<FieldInfo>>();

        internal static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            if (Object.IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObjectRef;
            if (source == null)
            {
                return original.CloneAsset();
            }

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            Engine.BeginDefer();
            try
            {
                GameObject clone = CloneObjects(source, map);
                clone.name = source.name + "(Clone)";
                foreach (var pair in map)
                {
                    if (pair.Key is Component from) CopyFields(from, (Component)pair.Value, map);
                }
                Transform t = clone.transform;
                t.localScaleValue = source.transform.lossyScale;
                t.position = position;
                t.rotation = rotation;
            }
            finally
            {
                Engine.EndDefer();
            }
            return map[original];
        }

        private static GameObject CloneObjects(GameObject source, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(source.name);
            clone.activeSelfFlag = source.activeSelfFlag;
            clone.layer = source.layer;
            clone.tag = source.tag;
            map[source] = clone;
            foreach (Component c in source.components.ToArray())
            {
                if (c.destroyed) continue;
                Component copy;
                if (c is Transform)
                {
                    copy = c.GetType() == typeof(Transform) ? clone.transform
                        : (Component)Activator.CreateInstance(c.GetType());
                    if (!ReferenceEquals(copy, clone.transform)) clone.AttachClonedComponent(copy);
                    var ts = (Transform)c;
                    var tc = (Transform)copy;
                    tc.localPositionValue = ts.localPositionValue;
                    tc.localRotationValue = ts.localRotationValue;
                    tc.localScaleValue = ts.localScaleValue;
                    map[c] = copy;
                    continue;
                }
                copy = (Component)Activator.CreateInstance(c.GetType());
                if (c is Behaviour b) ((Behaviour)copy).SetEnabledQuietly(b.enabled);
                map[c] = copy;
                clone.AttachClonedComponent(copy);
            }
            foreach (Transform child in source.transform.children.ToArray())
            {
                if (child.destroyed) continue;
                GameObject childClone = CloneObjects(child.gameObject, map);
                Transform ct = childClone.transform;
                ct.parentTransform = clone.transform;
                clone.transform.children.Add(ct);
                Engine.MoveToScene(childClone, clone.sceneData);
            }
            return clone;
        }

        private static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
            {
                object value = f.GetValue(from);
                if (TryCopyValue(value, f.FieldType, map, out object copied)) f.SetValue(to, copied);
            }
        }

        private static List<FieldInfo> SerializedFields(Type type)
        {
            if (fieldCache.TryGetValue(type, out List<FieldInfo> cached)) return cached;
            var list = new List<FieldInfo>();
            Assembly engineAssembly = typeof(Object).Assembly;
            for (Type t = type; t != null && t != typeof(Transform) && t != typeof(Behaviour) && t != typeof(Component)
                && t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(InstanceFields))
                {
                    if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                    if (typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                    bool serialized = f.IsPublic || f.IsDefined(typeof(SerializeField), true)
                        || f.IsDefined(typeof(SerializeReference), true)
                        // The stand-ins' own components keep their state as the engine's native side would.
                        || t.Assembly == engineAssembly;
                    if (serialized) list.Add(f);
                }
            }
            fieldCache[type] = list;
            return list;
        }

        private static bool TryCopyValue(object value, Type declared, Dictionary<Object, Object> map, out object copied)
        {
            copied = value;
            if (value == null) return !declared.IsValueType;
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || type.IsValueType) return true;
            if (value is Object o)
            {
                // A reference into the cloned hierarchy is redirected to its copy, while one to an
                // object outside it, such as an asset, keeps pointing at the original.
                copied = map.TryGetValue(o, out Object mapped) ? mapped : o;
                return true;
            }
            if (value is Array array)
            {
                Type element = type.GetElementType();
                Array copy = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    if (TryCopyValue(array.GetValue(i), element, map, out object item)) copy.SetValue(item, i);
                }
                copied = copy;
                return true;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type element = type.GetGenericArguments()[0];
                var copy = (IList)Activator.CreateInstance(type);
                foreach (object item in (IList)value)
                {
                    copy.Add(TryCopyValue(item, element, map, out object c) ? c : null);
                }
                copied = copy;
                return true;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(type)
                && type.Namespace?.StartsWith("System", StringComparison.Ordinal) != true)
            {
                object copy = CreateBlank(type);
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(InstanceFields))
                    {
                        if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) continue;
                        if (TryCopyValue(f.GetValue(value), f.FieldType, map, out object fieldCopy)) f.SetValue(copy, fieldCopy);
                    }
                }
                copied = copy;
                return true;
            }
            return false;
        }

        private static object CreateBlank(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(type);
            }
        }
    }
}
