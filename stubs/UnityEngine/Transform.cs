// Stand-in for UnityEngine's Transform (the engine cannot be had here).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space
    {
        World,
        Self
    }

    public class Transform : Component
    {
        internal Transform parentTransform;
        internal readonly List<Transform> children = new List<Transform>();
        internal Vector3 localPositionValue = Vector3.zero;
        internal Quaternion localRotationValue = Quaternion.identity;
        internal Vector3 localScaleValue = Vector3.one;

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.parentTransform is not null) t = t.parentTransform;
                return t;
            }
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public Vector3 localPosition
        {
            get { return localPositionValue; }
            set { localPositionValue = value; }
        }

        public Quaternion localRotation
        {
            get { return localRotationValue; }
            set { localRotationValue = value.normalized; }
        }

        public Vector3 localScale
        {
            get { return localScaleValue; }
            set { localScaleValue = value; }
        }

        public Vector3 position
        {
            get { return parentTransform is null ? localPositionValue : parentTransform.TransformPoint(localPositionValue); }
            set { localPosition = parentTransform is null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return parentTransform is null ? localRotationValue : parentTransform.rotation * localRotationValue; }
            set { localRotation = parentTransform is null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 eulerAngles
        {
            get { return rotation.eulerAngles; }
            set { rotation = Quaternion.Euler(value); }
        }

        public Vector3 lossyScale =>
            parentTransform is null ? localScaleValue : Vector3.Scale(parentTransform.lossyScale, localScaleValue);

        public Vector3 forward
        {
            get { return rotation * Vector3.forward; }
            set { rotation = Quaternion.LookRotation(value); }
        }

        public Vector3 right => rotation * Vector3.right;

        public void SetPositionAndRotation(Vector3 newPosition, Quaternion newRotation)
        {
            position = newPosition;
            rotation = newRotation;
        }

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 local = localPositionValue + localRotationValue * Vector3.Scale(localScaleValue, p);
            return parentTransform is null ? local : parentTransform.TransformPoint(local);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            Vector3 inParent = parentTransform is null ? p : parentTransform.InverseTransformPoint(p);
            Vector3 v = Quaternion.Inverse(localRotationValue) * (inParent - localPositionValue);
            return new Vector3(Div(v.x, localScaleValue.x), Div(v.y, localScaleValue.y), Div(v.z, localScaleValue.z));
        }

        private static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            if (relativeTo == Space.Self) localRotation = localRotationValue * q;
            else rotation = q * rotation;
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == this || ReferenceEquals(newParent, parentTransform)) return;
            if (newParent != null && newParent.IsChildOf(this)) return;
            GameObject go = gameObject;
            bool wasActive = go.activeInHierarchy;
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = lossyScale;
            parentTransform?.children.Remove(this);
            parentTransform = newParent;
            newParent?.children.Add(this);
            if (worldPositionStays)
            {
                position = worldPos;
                rotation = worldRot;
                Vector3 ps = newParent != null ? newParent.lossyScale : Vector3.one;
                localScale = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
            }
            if (newParent != null && !go.isAsset)
            {
                Engine.MoveToScene(go, newParent.gameObject.sceneData);
            }
            OnParentChanged();
            bool nowActive = go.activeInHierarchy;
            if (wasActive != nowActive)
            {
                if (nowActive) Engine.Activate(go);
                else Engine.Deactivate(go);
            }
        }

        // Lets a RectTransform stand-in react to a new parent.
        internal virtual void OnParentChanged()
        {
        }

        public bool IsChildOf(Transform p)
        {
            if (p == null) return false;
            for (Transform t = this; t is not null; t = t.parentTransform)
            {
                if (ReferenceEquals(t, p)) return true;
            }
            return false;
        }

        public int GetSiblingIndex() => parentTransform is not null ? parentTransform.children.IndexOf(this) : Engine.RootIndex(this);

        public void SetSiblingIndex(int index)
        {
            // A root transform is left where it is, unlike Unity, which reorders it among the root
            // objects of its scene.
            if (parentTransform is null) return;
            List<Transform> list = parentTransform.children;
            list.Remove(this);
            list.Insert(Mathf.Clamp(index, 0, list.Count), this);
        }

        // A RectTransform added to a game object takes the plain Transform's place.
        internal void TakeOver(Transform old)
        {
            parentTransform = old.parentTransform;
            if (parentTransform is not null)
            {
                int i = parentTransform.children.IndexOf(old);
                if (i >= 0) parentTransform.children[i] = this;
            }
            children.AddRange(old.children);
            foreach (Transform child in children) child.parentTransform = this;
            old.children.Clear();
            localPositionValue = old.localPositionValue;
            localRotationValue = old.localRotationValue;
            localScaleValue = old.localScaleValue;
        }
    }
}
