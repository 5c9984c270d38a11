// Stand-in for what Unity's saved scenes and prefabs would hold: fills a built object's empty serialized fields (engine internals; not the real Unity code).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace UnityEngine
{
    // For each serialized field (public or [SerializeField]) of the game's components that is still null:
    //  - a field with its own DataFolder/<DeclaringType>.<field>.json: that value (JsonUtility rules; ScriptableObjects in it
    //    get Awake and OnEnable); for an array of a wrapper class (e.g. DelayedAsset, built from one Object) whose field
    //    attribute names an asset type, each JSON element is loaded as that asset and wrapped;
    //  - array / List of GameObjects or components: one new child named after the field; other arrays / Lists: empty;
    //    a game [Serializable] class: a new instance, filled in turn;
    //  - ScriptableObject: one shared instance per type, from DataFolder/<Type>.json or with its defaults, then Awake and OnEnable;
    //  - other assets (Sprite, AudioClip, Material, Texture2D...): a blank placeholder named after the field;
    //  - GameObject / component listed in DataFolder/prefabs.json ({"DeclaringType.field": ["ComponentType", ...]}), whose name
    //    holds "prefab", or inside a ScriptableObject: one prefab asset per field (outside the scene, never awakened) carrying
    //    the field's type and the listed components, filled as a root of its own;
    //  - a bare UnityEngine.Object field of a [Serializable] class (an asset reference): taken as a field of the type that an
    //    attribute on the holding field names (GameObject without one), inside an asset, listed under the holding field's name;
    //  - GameObject / Transform: the scene root of that name (any case); a component: the first scene root carrying that type
    //    (left null in a prefab, which cannot point into the scene);
    //  - else a new child of the owner named after the field (with that component; inside the prefab for a prefab), placed
    //    under a group child when DataFolder/layout.json names one ({"DeclaringType.field": "group"}, or "group/inner"); a new
    //    group that no field holds carries what fields.json gives "DeclaringType.group" (e.g. a scroll view over the field's object).
    // data/fields.json {"DeclaringType.field": {"ComponentType": {"member": value}}}: the object made for that field (child, list
    //    item or prefab) carries those components with those members set; a string for a GameObject / Transform / component
    //    member names the nearest ancestor of that name, else the scene root of that name, else the object's child of that name. For a list field, an array of
    //    those: one new item each (named field0, field1...). {"GameObject": {"active": false}} makes the object start hidden. "DeclaringType.field/child" adds a child that no field holds.
    //    A member set to null stays empty (a saved scene's None).
    // Each new object whose components take touch messages gets a small BoxCollider2D on a spot of its own (the same spot for the
    // same path when a scene is loaded again), so a tap reaches it; Instantiate gives the copies of those objects new spots.
    // New objects have their own fields filled, down to MaxDepth levels.
    internal static class SceneFill
    {
        const int MaxDepth = 4;
        static readonly Dictionary<Type, ScriptableObject> assets = new Dictionary<Type, ScriptableObject>();
        static Dictionary<string, string[]> prefabs;
        static readonly Dictionary<string, object> fieldData = new Dictionary<string, object>();
        static readonly Dictionary<string, object> prefabAssets = new Dictionary<string, object>();
        static readonly HashSet<(object, string)> none = new HashSet<(object, string)>();   // members that fields.json sets to null

        internal static void Reset()
        {
            assets.Clear();
            fieldData.Clear();
            none.Clear();
            prefabAssets.Clear();
            prefabs = null;
            layout = null;
            fields = null;
            spots = 0;
            spotOf.Clear();
            spotted.Clear();
        }

        internal static void FillObject(GameObject go, int depth)
        {
            foreach (Component c in go.components.ToArray())
                if (!(c is Transform)) Fill(c, go, depth);
        }

        // holder: the field holding target when target is a [Serializable] class; assetsOnly: inside an asset (no scene references).
        internal static void Fill(object target, GameObject owner, int depth, FieldInfo holder = null, bool assetsOnly = false)
        {
            for (Type t = target.GetType(); t != null && t.Namespace == null && t != typeof(object); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || f.IsNotSerialized || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || none.Contains((target, f.Name))) continue;
                    object v = f.GetValue(target);
                    if (v is Object) continue;
                    if (v != null)
                    {
                        if (depth < MaxDepth && Cloner.IsGameSerializable(v.GetType())) Fill(v, owner, depth + 1, f, assetsOnly);
                        continue;
                    }
                    object made = Make(f, owner, depth, holder, assetsOnly);
                    if (made != null) f.SetValue(target, made);
                }
        }

        static object Make(FieldInfo f, GameObject owner, int depth, FieldInfo holder, bool assetsOnly)
        {
            Type ft = f.FieldType;
            object own = FieldData(f, depth);
            if (own != null) return own;
            Type et = ft.IsArray ? ft.GetElementType() : ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : null;
            if (et != null && (et == typeof(GameObject) || typeof(Component).IsAssignableFrom(et)) && !et.IsAbstract && !assetsOnly
                && owner != null && depth < MaxDepth)
            {
                // A scene's list of objects holds at least one: new children named after the field (as many as fields.json lists).
                string key = f.DeclaringType.Name + "." + f.Name;
                int count = Fields().TryGetValue(key, out var entry) && entry is Newtonsoft.Json.Linq.JArray items ? items.Count : 1;
                Array a = Array.CreateInstance(et, count);
                for (int i = 0; i < count; i++)
                {
                    GameObject item = new GameObject(count == 1 ? f.Name : f.Name + i, et == typeof(RectTransform), owner.asset);
                    item.transform.Link(owner.transform);
                    a.SetValue(Carrying(item, et, depth, key, i), i);
                }
                return ft.IsArray ? a : Activator.CreateInstance(ft, a);
            }
            if (ft.IsArray) return Array.CreateInstance(ft.GetElementType(), 0);
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return Activator.CreateInstance(ft);
            if (!typeof(Object).IsAssignableFrom(ft))
            {
                if (depth >= MaxDepth || !Cloner.IsGameSerializable(ft) || ft.IsAbstract || ft.GetConstructor(Type.EmptyTypes) == null) return null;
                object plain = Activator.CreateInstance(ft);
                Fill(plain, owner, depth + 1, f, assetsOnly);
                return plain;
            }
            FieldInfo named = f;
            if (ft == typeof(Object) && holder != null)
            {
                // A bare Object field in a [Serializable] asset reference: an asset of the type that an attribute
                // on the holding field names (a GameObject prefab without one), keyed by the holding field.
                ft = TypeHint(holder) ?? typeof(GameObject);
                named = holder;
                assetsOnly = true;
            }
            if (ft.IsAbstract) return null;
            if (typeof(ScriptableObject).IsAssignableFrom(ft)) return Asset(ft, depth);
            bool isGo = ft == typeof(GameObject), isTransform = typeof(Transform).IsAssignableFrom(ft);
            if (!isGo && !typeof(Component).IsAssignableFrom(ft)) return Placeholder(ft, named.Name);
            string[] listed = null;
            if (PrefabList().TryGetValue(named.DeclaringType.Name + "." + named.Name, out listed) || assetsOnly
                || named.Name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0)
                return Prefab(ft, named.DeclaringType.Name + "." + named.Name, named.Name, listed);
            // A prefab cannot point into the scene: there a match leaves the field empty, for the game's code to set.
            foreach (GameObject root in EngineLoop.objects)
            {
                if (root.destroyed || root.transform.parent != null) continue;
                object match = null;
                if (isGo || isTransform)
                {
                    if (string.Equals(root.name, f.Name, StringComparison.OrdinalIgnoreCase) && ft.IsInstanceOfType(isGo ? (object)root : root.transform))
                        match = isGo ? (object)root : root.transform;
                }
                else match = root.Find(ft);
                if (match != null) return owner != null && owner.asset ? null : match;
            }
            if (depth >= MaxDepth || owner == null) return null;
            // A field takes the owner's child of its name when there is one (e.g. a layout group; a component field, a bare group,
            // which then carries the component), with its fields.json entry.
            if (ChildNamed(owner.transform, f.Name) is Transform existing
                && (isGo || isTransform ? ft.IsInstanceOfType(isGo ? (object)existing.gameObject : existing) : existing.gameObject.components.Count == 1))
                return Carrying(existing.gameObject, ft, depth, f.DeclaringType.Name + "." + f.Name);
            GameObject child = new GameObject(f.Name, ft == typeof(RectTransform), owner.asset);
            Transform parent = owner.transform;
            List<Transform> newGroups = new List<Transform>();
            // data/layout.json {"DeclaringType.field": "group"}: the field's object sits in a group under its owner ("group/inner": in a group's group).
            if (Layout().TryGetValue(f.DeclaringType.Name + "." + f.Name, out string group))
                foreach (string name in group.Split('/'))
                {
                    Transform inner = ChildNamed(parent, name);
                    if (inner == null)
                    {
                        inner = new GameObject(name, false, owner.asset).transform;
                        inner.Link(parent);
                        if (f.DeclaringType.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) == null) newGroups.Add(inner);
                    }
                    parent = inner;
                }
            child.transform.Link(parent);
            // A group that no field holds carries its own fields.json entry (a field's object gets it as the field), once the
            // field's object is inside it, so that the entry can name it (a scroll view's content).
            foreach (Transform g in newGroups) SetFields(g.gameObject, f.DeclaringType.Name + "." + g.name);
            return Carrying(child, ft, depth, f.DeclaringType.Name + "." + f.Name);
        }

        static Transform ChildNamed(Transform t, string name) => t.children.FirstOrDefault(c => !c.destroyed && c.name == name);

        // The first System.Type value that an attribute on the field carries (e.g. [SomeAssetType(typeof(T))]).
        static Type TypeHint(FieldInfo f)
        {
            foreach (object a in f.GetCustomAttributes(true))
                foreach (FieldInfo af in a.GetType().GetFields())
                    if (af.FieldType == typeof(Type) && af.GetValue(a) is Type t) return t;
            return null;
        }

        // The object, its transform or its component of the field's type, after filling the object's own fields.
        static object Carrying(GameObject go, Type ft, int depth, string key, int index = 0)
        {
            SetFields(go, key, index);
            if (!(ft == typeof(GameObject)) && !typeof(Transform).IsAssignableFrom(ft) && go.Find(ft) == null) go.AddRaw(ft);
            if (depth + 1 < MaxDepth) FillObject(go, depth + 1);
            Touchable(go);
            return ft == typeof(GameObject) ? go : typeof(Transform).IsAssignableFrom(ft) ? go.transform : (object)go.Find(ft);
        }

        // One prefab asset per field (as Unity holds one asset), filled as its own root, so its contents are complete.
        static object Prefab(Type ft, string key, string name, string[] listed)
        {
            if (prefabAssets.TryGetValue(key, out object made)) return made;
            GameObject p = new GameObject(name, ft == typeof(RectTransform), true);
            foreach (string typeName in listed ?? new string[0])
            {
                Type t = FindType(typeName);
                if (t != null && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && p.Find(t) == null) p.AddRaw(t);
            }
            if (ft != typeof(GameObject) && !typeof(Transform).IsAssignableFrom(ft) && p.Find(ft) == null) p.AddRaw(ft);
            made = ft == typeof(GameObject) ? p : typeof(Transform).IsAssignableFrom(ft) ? p.transform : (object)p.Find(ft);
            prefabAssets[key] = made;
            SetFields(p, key);
            FillObject(p, 0);
            Touchable(p);
            return made;
        }

        // A field's own value from DataFolder/<DeclaringType>.<field>.json, when it exists: a ScriptableObject, or a list or
        // array of them (each loaded as an asset), for fields whose type another field shares with different data.
        static object FieldData(FieldInfo f, int depth)
        {
            string path = EngineLoop.DataFolder == null ? null : Path.Combine(EngineLoop.DataFolder, f.DeclaringType.Name + "." + f.Name + ".json");
            if (path == null || !File.Exists(path)) return null;
            if (fieldData.TryGetValue(path, out object cached)) return cached;
            // An array of a [Serializable] class that wraps one asset (constructor taking an Object), with the asset type named
            // by an attribute on the field: each JSON element is loaded as that asset and wrapped.
            Type et = f.FieldType.IsArray ? f.FieldType.GetElementType() : null, hint = TypeHint(f);
            bool wrapped = et != null && hint != null && !typeof(Object).IsAssignableFrom(et) && et.GetConstructor(new[] { typeof(Object) }) != null;
            object value = typeof(JsonUtility).GetMethods().First(m => m.Name == "FromJson" && m.IsGenericMethod).MakeGenericMethod(wrapped ? hint.MakeArrayType() : f.FieldType).Invoke(null, new object[] { File.ReadAllText(path) });
            fieldData[path] = value;
            foreach (object o in value is System.Collections.IEnumerable list && !(value is Object) ? list : new[] { value })
                if (o is ScriptableObject so)
                {
                    so.name = f.Name;
                    if (depth < MaxDepth) Fill(so, null, depth + 1, null, true);
                    Messages.Send(so, "Awake");
                    Messages.Send(so, "OnEnable");
                }
            if (!wrapped) return value;
            Array loaded = (Array)value, items = Array.CreateInstance(et, loaded.Length);
            for (int i = 0; i < loaded.Length; i++) items.SetValue(Activator.CreateInstance(et, loaded.GetValue(i)), i);
            return fieldData[path] = items;
        }

        static ScriptableObject Asset(Type ft, int depth)
        {
            if (assets.TryGetValue(ft, out ScriptableObject so) && so != null) return so;
            string path = EngineLoop.DataFolder == null ? null : Path.Combine(EngineLoop.DataFolder, ft.Name + ".json");
            return assets[ft] = Load(ft, path != null && File.Exists(path) ? File.ReadAllText(path) : null, ft.Name, depth);
        }

        // A ScriptableObject from its JSON (with its defaults when there is none), filled and awakened; also a bundle's asset.
        internal static ScriptableObject Load(Type ft, string json, string name, int depth = 0)
        {
            ScriptableObject so = json != null
                ? (ScriptableObject)typeof(JsonUtility).GetMethods().First(m => m.Name == "FromJson" && m.IsGenericMethod).MakeGenericMethod(ft).Invoke(null, new object[] { json })
                : (ScriptableObject)Activator.CreateInstance(ft, true);
            so.name = name;
            if (depth < MaxDepth) Fill(so, null, depth + 1, null, true);
            Messages.Send(so, "Awake");
            Messages.Send(so, "OnEnable");
            return so;
        }

        static object Placeholder(Type ft, string name)
        {
            Object o;
            try { o = (Object)Activator.CreateInstance(ft, true); }
            catch (MissingMethodException) { o = (Object)System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(ft); }
            o.name = name;
            return o;
        }

        static Dictionary<string, string[]> PrefabList()
        {
            if (prefabs != null) return prefabs;
            string path = EngineLoop.DataFolder == null ? null : Path.Combine(EngineLoop.DataFolder, "prefabs.json");
            prefabs = path != null && File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string[]>>(File.ReadAllText(path))
                : new Dictionary<string, string[]>();
            return prefabs;
        }

        static Dictionary<string, string> layout;

        static Dictionary<string, string> Layout()
        {
            if (layout != null) return layout;
            string path = EngineLoop.DataFolder == null ? null : Path.Combine(EngineLoop.DataFolder, "layout.json");
            layout = path != null && File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                : new Dictionary<string, string>();
            return layout;
        }

        static Dictionary<string, Newtonsoft.Json.Linq.JToken> fields;

        static Dictionary<string, Newtonsoft.Json.Linq.JToken> Fields()
        {
            if (fields != null) return fields;
            string path = EngineLoop.DataFolder == null ? null : Path.Combine(EngineLoop.DataFolder, "fields.json");
            fields = path != null && File.Exists(path)
                ? JsonConvert.DeserializeObject<Dictionary<string, Newtonsoft.Json.Linq.JToken>>(File.ReadAllText(path))
                : new Dictionary<string, Newtonsoft.Json.Linq.JToken>();
            return fields;
        }

        // A list field's entry is an array: one {"ComponentType": {...}} per item.
        static void SetFields(GameObject go, string key, int index = 0)
        {
            // "DeclaringType.field/child": a child of that name that no field holds (a scene's button), with its components.
            foreach (string childKey in Fields().Keys.Where(k => k.StartsWith(key + "/") && k.IndexOf('/', key.Length + 1) < 0).ToList())
            {
                GameObject child = new GameObject(childKey.Substring(key.Length + 1), false, go.asset);
                child.transform.Link(go.transform);
                SetFields(child, childKey);
                FillObject(child, 1);
                Touchable(child);
            }
            if (!Fields().TryGetValue(key, out var entry)) return;
            if (entry is Newtonsoft.Json.Linq.JArray items) entry = index < items.Count ? items[index] : null;
            if (!(entry is Newtonsoft.Json.Linq.JObject components)) return;
            foreach (var component in components)
            {
                // {"GameObject": {"active": false}}: the object starts hidden, as a scene keeps a closed popup.
                if (component.Key == "GameObject")
                {
                    go.activeSelfFlag = (bool)component.Value["active"];
                    continue;
                }
                Type t = FindType(component.Key);
                Component c = go.Find(t) ?? go.AddRaw(t);
                foreach (var member in (Newtonsoft.Json.Linq.JObject)component.Value)
                {
                    FieldInfo fi = t.GetField(member.Key, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy);
                    PropertyInfo pi = fi == null ? t.GetProperty(member.Key) : null;
                    Type mt = fi?.FieldType ?? pi.PropertyType;
                    object value = mt == typeof(GameObject) || typeof(Component).IsAssignableFrom(mt) ? Named(go, (string)member.Value, mt) : member.Value.ToObject(mt);
                    if (fi != null) fi.SetValue(c, value); else pi.SetValue(c, value);
                    if (member.Value.Type == Newtonsoft.Json.Linq.JTokenType.Null) none.Add((c, member.Key));
                }
            }
        }

        // The nearest ancestor of that name, else the scene root of that name, else the object's own child of that name:
        // the object, or its component of the type.
        static object Named(GameObject from, string name, Type type)
        {
            Transform t = from.transform;
            while (t != null && t.name != name) t = t.parent;
            GameObject go = t != null ? t.gameObject : EngineLoop.objects.FirstOrDefault(o => !o.destroyed && o.transform.parent == null && o.name == name)
                ?? ChildNamed(from.transform, name)?.gameObject;
            if (go == null || type == typeof(GameObject)) return go;
            return typeof(Transform).IsAssignableFrom(type) ? go.transform : (object)go.Find(type);
        }

        static int spots;
        static readonly Dictionary<string, int> spotOf = new Dictionary<string, int>();
        static readonly HashSet<GameObject> spotted = new HashSet<GameObject>();
        static readonly string[] TouchMessages = { "OnTouchDown", "OnTouchUp", "OnTouchUpAsButton", "OnTouchDrag", "OnTouchExit" };

        // A scene would give a button its collider and its place on the screen: a small box on a grid spot of its own,
        // kept by the object's path, so that a scene loaded again (the next battle) has its buttons where they were.
        static void Touchable(GameObject go)
        {
            if (go.Find(typeof(Collider2D)) != null || !go.components.Any(c => c is MonoBehaviour && TouchMessages.Any(m => c.GetType().GetMethod(m, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) != null))) return;
            BoxCollider2D box = (BoxCollider2D)go.AddRaw(typeof(BoxCollider2D));
            box.size = new Vector2(0.1f, 0.1f);
            string path = (go.asset ? "asset:" : "") + PathOf(go.transform);
            if (!spotOf.TryGetValue(path, out int spot)) spotOf[path] = spot = spots++;
            Place(go, spot);
        }

        static void Place(GameObject go, int spot)
        {
            spotted.Add(go);
            go.transform.position = new Vector3(-2.5f + 0.15f * (spot % 34), -4.5f + 0.15f * (spot / 34 % 600), 0f);
        }

        static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

        // Instantiate: each object of the copy whose original sat on a spot gets a new spot, so that the rows of a list
        // made from one prefab each take their own touches.
        internal static void Respot(Dictionary<Object, Object> map)
        {
            foreach (KeyValuePair<Object, Object> pair in map)
                if (pair.Key is GameObject original && spotted.Contains(original)) Place((GameObject)pair.Value, spots++);
        }

        static Type FindType(string name) =>
            typeof(Object).Assembly.GetTypes().FirstOrDefault(t => t.FullName == name || t.Name == name);
    }
}
