// Stand-in for the Unity player's message dispatch: methods found by name, any access, through base classes (engine internals; not the real Unity code).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> cache = new Dictionary<(Type, string), MethodInfo>();

        // The most derived method of that name taking at most one parameter, or null.
        internal static MethodInfo Find(Type type, string name)
        {
            if (cache.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == name && m.GetParameters().Length <= 1 && (found == null || m.GetParameters().Length < found.GetParameters().Length))
                        found = m;
            return cache[(type, name)] = found;
        }

        // Sends the message if the object has it; an exception is logged, as the Unity player does, and the caller goes on.
        internal static void Send(object target, string name, object arg = null)
        {
            MethodInfo m = Find(target.GetType(), name);
            if (m != null) Call(target, m, m.GetParameters().Length == 1 ? new[] { arg } : null);
        }

        internal static object Call(object target, MethodInfo m, object[] args)
        {
            try
            {
                return m.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError(e.InnerException);
            }
            catch (Exception e)
            {
                Debug.LogError(e);
            }
            return null;
        }
    }
}
