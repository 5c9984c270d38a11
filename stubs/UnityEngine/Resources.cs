// Stand-in for Unity's UnityEngine.Resources (engine; not the real Unity code).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Resources
    {
        // Every live (not destroyed) object of that type: scene objects, prefab assets and loose assets alike.
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            List<T> found = new List<T>();
            Object.all.RemoveAll(w => !w.TryGetTarget(out Object o) || o.destroyed);
            foreach (WeakReference<Object> w in Object.all)
                if (w.TryGetTarget(out Object o) && o is T t) found.Add(t);
            return found.ToArray();
        }
    }
}
