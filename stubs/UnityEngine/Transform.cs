// Stand-in for Unity's UnityEngine.Transform and RectTransform (engine; not the real Unity code).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    // Keeps local values; world values are worked out through the parents (scale taken per axis, as Unity's lossyScale).
    public class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform _parent;

        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; } = Quaternion.identity;
        public Vector3 localScale { get; set; } = new Vector3(1f, 1f, 1f);

        public Transform parent
        {
            get { return _parent; }
            set { SetParent(value, true); }
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, _parent)) return;
            Vector3 pos = position, scale = lossyScale;
            Quaternion rot = rotation;
            bool wasActive = gameObject.activeInHierarchy;
            if (_parent != null) _parent.children.Remove(this);
            _parent = p;
            if (p != null) p.children.Add(this);
            if (worldPositionStays)
            {
                position = pos;
                rotation = rot;
                Vector3 ps = p != null ? p.lossyScale : new Vector3(1f, 1f, 1f);
                localScale = new Vector3(Div(scale.x, ps.x), Div(scale.y, ps.y), Div(scale.z, ps.z));
            }
            EngineLoop.ActiveChanged(gameObject, wasActive);
        }

        // Links to a parent without keeping world values or sending messages (clones, scene filling).
        internal void Link(Transform p)
        {
            _parent = p;
            p.children.Add(this);
        }

        static float Div(float a, float b) => b == 0f ? 0f : a / b;

        public Vector3 lossyScale
        {
            get
            {
                Vector3 s = localScale;
                if (_parent == null) return s;
                Vector3 p = _parent.lossyScale;
                return new Vector3(s.x * p.x, s.y * p.y, s.z * p.z);
            }
        }

        public Vector3 position
        {
            get
            {
                if (_parent == null) return localPosition;
                Vector3 s = _parent.lossyScale, l = localPosition;
                return _parent.position + _parent.rotation * new Vector3(l.x * s.x, l.y * s.y, l.z * s.z);
            }
            set
            {
                if (_parent == null) { localPosition = value; return; }
                Vector3 s = _parent.lossyScale;
                Vector3 l = Quaternion.Inverse(_parent.rotation) * (value - _parent.position);
                localPosition = new Vector3(Div(l.x, s.x), Div(l.y, s.y), Div(l.z, s.z));
            }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? localRotation : _parent.rotation * localRotation; }
            set { localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        public Vector3 forward
        {
            get { return rotation * new Vector3(0f, 0f, 1f); }
            // Unity sets forward with Quaternion.LookRotation, which keeps the world up, but this
            // stub turns by the shortest arc from the local z axis, so the object can end up
            // rolled about that axis.
            set { rotation = FromTo(new Vector3(0f, 0f, 1f), value); }
        }

        public Vector3 up
        {
            get { return rotation * new Vector3(0f, 1f, 0f); }
            set { rotation = FromTo(new Vector3(0f, 1f, 0f), value); }
        }

        // The shortest rotation taking direction a onto direction b.
        static Quaternion FromTo(Vector3 a, Vector3 b)
        {
            float lb = (float)System.Math.Sqrt(b.x * b.x + b.y * b.y + b.z * b.z);
            if (lb < 1E-06f) return Quaternion.identity;
            float dot = (a.x * b.x + a.y * b.y + a.z * b.z) / lb;
            Vector3 axis = new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
            if (axis.x * axis.x + axis.y * axis.y + axis.z * axis.z < 1E-12f)
                axis = dot > 0f ? new Vector3(1f, 0f, 0f) : (a.x == 0f ? new Vector3(1f, 0f, 0f) : new Vector3(0f, 1f, 0f));
            float angle = (float)(System.Math.Acos(System.Math.Clamp(dot, -1f, 1f)) * 180.0 / System.Math.PI);
            return Quaternion.AngleAxis(angle, axis);
        }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        public void SetSiblingIndex(int index)
        {
            // A transform with no parent stays where it is in this stub, while Unity moves it
            // among the scene's root objects.
            if (_parent == null) return;
            List<Transform> list = _parent.children;
            list.Remove(this);
            list.Insert(System.Math.Clamp(index, 0, list.Count), this);
        }

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
    }

    public sealed class RectTransform : Transform
    {
        public Vector2 sizeDelta { get; set; }
        public Vector2 offsetMax { get; set; }

        // Anchors are not modelled: the anchored position is the local x and y.
        public Vector2 anchoredPosition
        {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }
    }
}
