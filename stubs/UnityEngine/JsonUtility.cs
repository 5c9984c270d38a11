// Stand-in for Unity's UnityEngine.JsonUtility (Unity's field rules, handed on to Newtonsoft.Json; not the real Unity code).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        // Unity's rules: public fields and [SerializeField] private fields, not [NonSerialized], no properties, no dictionaries.
        class UnityFieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type)
            {
                var fields = new List<MemberInfo>();
                for (Type t = type; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || typeof(IDictionary).IsAssignableFrom(f.FieldType)) continue;
                        // Every public or [SerializeField] field is kept whatever its type, unlike
                        // Unity, which skips a field whose own class or struct is not marked
                        // [Serializable].
                        if (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) fields.Add(f);
                    }
                }
                return fields;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }

            // Unity builds an object without running a constructor when the class has no parameterless one.
            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                if (objectType.GetConstructor(Type.EmptyTypes) == null && !objectType.IsValueType)
                    contract.DefaultCreator = () => System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectType);
                return contract;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization) =>
                GetSerializableMembers(type).Select(m => CreateProperty(m, memberSerialization)).ToList();
        }

        static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { ContractResolver = new UnityFieldsResolver(), ObjectCreationHandling = ObjectCreationHandling.Replace };

        public static T FromJson<T>(string json)
        {
            T value = JsonConvert.DeserializeObject<T>(json, Settings);
            // A top-level JSON array is read into a list or array here, unlike Unity, whose
            // FromJson accepts only a JSON object.
            if (value is IList list) { foreach (object item in list) { if (Filled(item)) Complete(item, 1); } }
            else Complete(value, 0);
            return value;
        }

        // Unity's serializer has no null lists, arrays or [Serializable] game classes: a field the JSON leaves out is empty.
        static void Complete(object o, int depth)
        {
            if (o == null || depth > 10) return;
            for (Type t = o.GetType(); t != null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))) continue;
                    Type ft = f.FieldType;
                    object v = f.GetValue(o);
                    if (v == null)
                    {
                        if (ft.IsArray) v = Array.CreateInstance(ft.GetElementType(), 0);
                        else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) v = Activator.CreateInstance(ft);
                        else if (Cloner.IsGameSerializable(ft) && !ft.IsAbstract && ft.GetConstructor(Type.EmptyTypes) != null) v = Activator.CreateInstance(ft);
                        if (v != null) f.SetValue(o, v);
                    }
                    if (v is IList list && !(v is string))
                        foreach (object item in list) { if (Filled(item)) Complete(item, depth + 1); }
                    else if (Filled(v)) Complete(v, depth + 1);
                }
        }

        static bool Filled(object v) =>
            v != null && (Cloner.IsGameSerializable(v.GetType()) || (v is ScriptableObject && v.GetType().Namespace == null));

        public static string ToJson(object obj) => obj == null ? "" : JsonConvert.SerializeObject(obj, Settings);
    }
}
