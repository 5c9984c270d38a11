// Stand-in for Unity's UnityEngine.Object (engine; not the real Unity code).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        // Every live Object, for Resources.FindObjectsOfTypeAll (weak, so placeholders can be collected).
        internal static readonly List<WeakReference<Object>> all = new List<WeakReference<Object>>();

        internal bool destroyed;
        string _name;

        public Object()
        {
            all.Add(new WeakReference<Object>(this));
        }

        public string name
        {
            get { return this is Component c ? (c.gameObject != null ? c.gameObject.name : null) : _name; }
            set { if (this is Component c && c.gameObject != null) c.gameObject.name = value; else _name = value; }
        }

        public HideFlags hideFlags { get; set; }

        // A destroyed object compares equal to null, as in Unity.
        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            return an || bn ? an && bn : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && IsNull(this);

        public override int GetHashCode() => base.GetHashCode();

        public override string ToString() => name + " (" + GetType().Name + ")";

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, position, rotation);

        static T Clone<T>(T original, Vector3? position, Quaternion? rotation) where T : Object
        {
            if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                Object copy = (Object)((Object)original).MemberwiseClone();
                copy.destroyed = false;
                copy._name = original._name + "(Clone)";
                all.Add(new WeakReference<Object>(copy));
                return (T)copy;
            }
            GameObject clone = Cloner.CloneTree(source, out Dictionary<Object, Object> map);
            clone.name = source.name + "(Clone)";
            SceneFill.Respot(map);
            if (position.HasValue) clone.transform.position = position.Value;
            if (rotation.HasValue) clone.transform.rotation = rotation.Value;
            EngineLoop.Activate(clone);
            return (T)map[original];
        }

        // The components of type T on active scene objects, in creation order.
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            // Only components are collected, so FindObjectsOfType<GameObject>() gives an empty
            // array here, whereas Unity returns the active GameObjects.
            List<T> found = new List<T>();
            foreach (GameObject go in EngineLoop.objects)
                if (go.activeInHierarchy)
                    foreach (Component c in go.components)
                        if (!c.destroyed && c is T t) found.Add(t);
            return found.ToArray();
        }

        // Destroy takes effect at the end of the frame.
        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!IsNull(obj)) EngineLoop.QueueDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!IsNull(obj)) EngineLoop.DestroyNow(obj);
        }

        // Keeps the object's whole root hierarchy through SceneManager.LoadScene.
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            while (go.transform.parent != null) go = go.transform.parent.gameObject;
            go.dontDestroyOnLoad = true;
        }
    }

    public enum HideFlags
    {
        None = 0,
        DontSaveInEditor = 4
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }
}
