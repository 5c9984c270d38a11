// Stand-in for Unity's UnityEngine.GameObject (engine; not the real Unity code).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        internal bool activeSelfFlag = true;
        internal bool asset;              // a prefab asset: outside the scene, never awakened or updated
        internal bool dontDestroyOnLoad;
        internal bool sceneBuilt;         // built with a scene: components added later get their fields filled too
        internal bool pendingBuild;       // built by the scene build still running: no messages yet

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false, false) { }

        internal GameObject(string name, bool rect, bool asset)
        {
            this.name = name;
            this.asset = asset;
            transform = rect ? new RectTransform() : new Transform();
            transform.go = this;
            components.Add(transform);
            if (!asset) EngineLoop.Register(this);
        }

        public Transform transform { get; private set; }

        public GameObject gameObject => this;

        public int layer { get; set; }

        public bool activeSelf => activeSelfFlag;

        public bool activeInHierarchy => !asset && !destroyed && ActiveChain;

        internal bool ActiveChain => activeSelfFlag && (transform.parent == null || transform.parent.gameObject.ActiveChain);

        public void SetActive(bool value) => EngineLoop.SetActive(this, value);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        // Awake/OnEnable run at once on an active object (after field filling on an object built with a scene).
        public Component AddComponent(Type componentType)
        {
            Component c = AddRaw(componentType);
            EngineLoop.ComponentAdded(c);
            return c;
        }

        // Adds a component without any message (clones, scene filling).
        internal Component AddRaw(Type componentType)
        {
            // As in Unity, a RectTransform added to an object takes the place of its Transform (the object becomes a UI element).
            if (componentType == typeof(RectTransform) && !(transform is RectTransform))
            {
                Transform old = transform, p = old.parent;
                RectTransform rt = new RectTransform { localPosition = old.localPosition, localRotation = old.localRotation, localScale = old.localScale };
                rt.go = this;
                components[components.IndexOf(old)] = rt;
                transform = rt;
                if (p != null)
                {
                    rt.Link(p);
                    p.children.Remove(rt);
                    p.children[p.children.IndexOf(old)] = rt;
                }
                foreach (Transform child in old.children) child.Link(rt);
                return rt;
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.go = this;
            components.Add(c);
            if (c is MonoBehaviour mb) EngineLoop.behaviours.Add(mb);
            // A UI graphic or a TextMesh Pro text lives on a RectTransform, as in Unity.
            if (c is UnityEngine.UI.Graphic && !(transform is RectTransform)) AddRaw(typeof(RectTransform));
            return c;
        }

        internal Component Find(Type type)
        {
            foreach (Component c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in components)
                if (!c.destroyed && c is T t) return t;
            return default(T);
        }

        // Unity always searches the object it is called on, active or not, then its active children.
        public T GetComponentInChildren<T>()
        {
            T own = destroyed ? default(T) : GetComponent<T>();
            if (own != null) return own;
            T[] found = GetComponentsInChildren<T>(false);
            return found.Length > 0 ? found[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> found = new List<T>();
            Collect(this, includeInactive, found);
            return found.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (go.destroyed || (!includeInactive && !go.ActiveChain)) return;
            foreach (Component c in go.components)
                if (!c.destroyed && c is T t) found.Add(t);
            foreach (Transform child in go.transform.children)
                Collect(child.gameObject, includeInactive, found);
        }

        // The first active object in the scene with that name.
        public static GameObject Find(string name)
        {
            foreach (GameObject go in EngineLoop.objects)
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        public void SendMessage(string methodName, SendMessageOptions options) => Send(methodName, null, false, options);

        public void SendMessage(string methodName, object value, SendMessageOptions options) => Send(methodName, value, true, options);

        // Calls the method of that name (any access) on every MonoBehaviour here; not sent to inactive objects.
        void Send(string methodName, object value, bool hasValue, SendMessageOptions options)
        {
            if (!activeInHierarchy) return;
            bool received = false;
            foreach (Component c in components.ToArray())
            {
                if (!(c is MonoBehaviour) || c.destroyed) continue;
                System.Reflection.MethodInfo m = Messages.Find(c.GetType(), methodName);
                if (m == null) continue;
                var ps = m.GetParameters();
                if (ps.Length > 1 || (ps.Length == 1 && hasValue && value != null && !ps[0].ParameterType.IsInstanceOfType(value))) continue;
                received = true;
                Messages.Call(c, m, ps.Length == 1 ? new[] { value } : null);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }
    }
}
