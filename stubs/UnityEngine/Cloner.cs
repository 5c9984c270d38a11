// Stand-in for Unity's Instantiate copying: a GameObject tree with its components and field values (engine internals; not the real Unity code).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        // Copies the tree without sending messages. Field values are copied; references to objects and components
        // inside the tree point to their clones; arrays, Lists and the game's [Serializable] classes are copied, not shared;
        // values Unity would not serialize (delegates, dictionaries, other classes) keep the clone's own initial value.
        internal static GameObject CloneTree(GameObject source, out Dictionary<Object, Object> map)
        {
            map = new Dictionary<Object, Object>();
            GameObject root = Make(source, null, map);
            foreach (KeyValuePair<Object, Object> pair in map.ToArray())
                if (pair.Key is Component c && !(c is Transform)) CopyFields(c, pair.Value, map);
            return root;
        }

        static GameObject Make(GameObject src, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(src.name, src.transform is RectTransform, false);
            go.activeSelfFlag = src.activeSelfFlag;
            go.layer = src.layer;
            Transform t = go.transform, st = src.transform;
            t.localPosition = st.localPosition;
            t.localRotation = st.localRotation;
            t.localScale = st.localScale;
            // Only sizeDelta and offsetMax are copied here; Unity's Instantiate also keeps the
            // anchors, pivot and offsetMin of a RectTransform.
            if (st is RectTransform sr && t is RectTransform r)
            {
                r.sizeDelta = sr.sizeDelta;
                r.offsetMax = sr.offsetMax;
            }
            if (parent != null) t.Link(parent);
            map[src] = go;
            map[st] = t;
            foreach (Component c in src.components)
                if (!(c is Transform) && !c.destroyed) map[c] = go.AddRaw(c.GetType());
            foreach (Transform child in st.children)
                if (!child.destroyed) Make(child.gameObject, t, map);
            return go;
        }

        static bool IsEngineCore(Type t) =>
            t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(object);

        static void CopyFields(object src, object dst, Dictionary<Object, Object> map, int depth = 0)
        {
            if (src is Behaviour sb) ((Behaviour)dst)._enabled = sb._enabled;
            // Private fields without [SerializeField] are copied as well, unlike Unity's
            // Instantiate, where such fields keep the clone's own initial value.
            for (Type t = src.GetType(); t != null && !IsEngineCore(t); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && Copy(f.GetValue(src), map, depth, out object v))
                        f.SetValue(dst, v);
        }

        static bool Copy(object value, Dictionary<Object, Object> map, int depth, out object result)
        {
            result = value;
            if (value == null || value is string) return true;
            if (value is Object o)
            {
                if (map.TryGetValue(o, out Object m)) result = m;
                return true;
            }
            Type vt = value.GetType();
            if (vt.IsValueType) return true;
            if (depth > 8) return false;
            if (value is Array a && a.Rank == 1)
            {
                Array r = Array.CreateInstance(vt.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                    if (Copy(a.GetValue(i), map, depth + 1, out object e)) r.SetValue(e, i);
                result = r;
                return true;
            }
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList r = (IList)Activator.CreateInstance(vt);
                foreach (object item in (IList)value)
                    r.Add(Copy(item, map, depth + 1, out object e) ? e : null);
                result = r;
                return true;
            }
            if (IsGameSerializable(vt))
            {
                object r = RuntimeHelpers.GetUninitializedObject(vt);
                CopyFields(value, r, map, depth + 1);
                result = r;
                return true;
            }
            return false;
        }

        // The game's own [Serializable] classes (Unity copies and serializes those; System types are left alone).
        internal static bool IsGameSerializable(Type t) =>
            t.IsClass && t.IsSerializable && t.Assembly == typeof(Object).Assembly && !typeof(Object).IsAssignableFrom(t)
            && !typeof(Delegate).IsAssignableFrom(t) && t != typeof(string);
    }
}
