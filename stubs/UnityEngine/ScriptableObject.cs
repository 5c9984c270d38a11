// Stand-in for Unity's UnityEngine.ScriptableObject (engine; not the real Unity code).
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        // A new instance with its field defaults; it gets Awake and OnEnable, as in Unity.
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T so = (T)Activator.CreateInstance(typeof(T), true);
            so.name = typeof(T).Name;
            Messages.Send(so, "Awake");
            Messages.Send(so, "OnEnable");
            return so;
        }
    }
}
