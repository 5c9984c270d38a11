// Stand-in for the Unity player loop (frames, lifecycle messages, coroutines, Invoke, deferred Destroy, scene loading; engine internals, not the real Unity code).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    // What the Unity player does, driven by the host and tests. A frame: NextFrame actions, Start, Update,
    // AfterUpdate, coroutines, Invoke, destroys, WaitForEndOfFrame coroutines, destroys, then a scene load asked for in the frame.
    public static class EngineLoop
    {
        public static string DataFolder;

        public static event Action AfterUpdate;

        /// <summary>
        /// Each Step moves the clock by exactly this step, whatever real time passes, whereas
        /// Unity's frame time follows the real frame rate.
        /// </summary>
        internal const float FrameStep = 1f / 30f;
        internal static double clock;
        static int frame;
        static bool inFrame, loading;
        static long stamp;

        internal static readonly List<GameObject> objects = new List<GameObject>();      // scene objects, creation order
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<Invocation> invokes = new List<Invocation>();
        static readonly List<(Object obj, double at)> destroyQueue = new List<(Object, double)>();
        static List<Action> nextFrame = new List<Action>();
        static readonly Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();
        static List<GameObject> building;
        static string pendingScene;

        class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public double at;
            public float repeat;
            public int frame;
            public bool dead;
        }

        public static void RegisterScene(string name, Action build) => scenes[name] = build;

        public static void NextFrame(Action action) => nextFrame.Add(action);

        public static void Run(float seconds)
        {
            double end = clock + seconds - 1e-6;
            do Step(); while (clock < end);
        }

        public static void Step()
        {
            if (inFrame || loading) throw new InvalidOperationException("EngineLoop.Step called inside a frame");
            inFrame = true;
            try
            {
                frame++;
                clock += FrameStep;
                List<Action> actions = nextFrame;
                nextFrame = new List<Action>();
                foreach (Action a in actions) Guard(a);
                StartPass();
                // No LateUpdate or FixedUpdate is sent in this loop, unlike Unity; behaviours with
                // equal order keep their list order here, since OrderBy is stable, an order Unity
                // does not promise.
                foreach (MonoBehaviour mb in Ordered())
                    if (mb.started && mb.isActiveAndEnabled) Messages.Send(mb, "Update");
                if (AfterUpdate != null)
                    foreach (Action a in AfterUpdate.GetInvocationList()) Guard(a);
                CoroutinePass(false);
                InvokePass();
                FlushDestroy();
                CoroutinePass(true);
                FlushDestroy();
            }
            finally
            {
                inFrame = false;
            }
            LoadPending();
            objects.RemoveAll(o => o.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
            coroutines.RemoveAll(c => c.done);
            invokes.RemoveAll(i => i.dead);
            if (frame % 300 == 0) Object.all.RemoveAll(w => !w.TryGetTarget(out Object o) || o.destroyed);
        }

        static void Guard(Action a)
        {
            try { a?.Invoke(); }
            catch (Exception e) { Debug.LogError(e); }
        }

        // Enabled behaviours in execution order ([DefaultExecutionOrder], then creation).
        static MonoBehaviour[] Ordered() => behaviours.Where(b => !b.destroyed).OrderBy(b => Order(b.GetType())).ToArray();

        static int Order(Type t)
        {
            if (!orders.TryGetValue(t, out int o))
                orders[t] = o = (Attribute.GetCustomAttribute(t, typeof(DefaultExecutionOrder)) as DefaultExecutionOrder)?.order ?? 0;
            return o;
        }

        // Start comes once, before the first Update, for each awakened behaviour that is enabled on an active object.
        static void StartPass()
        {
            for (int round = 0; round < 10; round++)
            {
                MonoBehaviour[] due = Ordered().Where(b => b.awoken && !b.started && b.isActiveAndEnabled).ToArray();
                if (due.Length == 0) return;
                foreach (MonoBehaviour mb in due)
                {
                    if (mb.started || !mb.isActiveAndEnabled) continue;
                    mb.started = true;
                    Messages.Send(mb, "Start");
                }
            }
        }

        // ---- objects and lifecycle ----

        internal static void Register(GameObject go)
        {
            objects.Add(go);
            if (building == null) return;
            building.Add(go);
            go.sceneBuilt = go.pendingBuild = true;
        }

        internal static void ComponentAdded(Component c)
        {
            GameObject go = c.gameObject;
            if (go.pendingBuild || go.asset) return;
            if (go.sceneBuilt) SceneFill.Fill(c, go, 0);
            Wake(go, true);
        }

        // Awake and OnEnable, per component, for every object of the tree that is active and not being built.
        internal static void Wake(GameObject go, bool tree)
        {
            if (go.pendingBuild || !go.activeInHierarchy) return;
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.destroyed) continue;
                if (!go.activeInHierarchy) return;
                if (!mb.awoken)
                {
                    mb.awoken = true;
                    Messages.Send(mb, "Awake");
                }
                if (mb._enabled && !mb.enabledState && !mb.destroyed && go.activeInHierarchy)
                {
                    mb.enabledState = true;
                    Messages.Send(mb, "OnEnable");
                }
            }
            if (tree)
                foreach (Transform child in go.transform.children.ToArray()) Wake(child.gameObject, true);
        }

        // OnDisable for each enabled behaviour of the tree; their coroutines stop, as in Unity.
        static void Sleep(GameObject go)
        {
            foreach (Component c in go.components.ToArray())
            {
                if (!(c is MonoBehaviour mb)) continue;
                StopCoroutines(mb, null);
                if (!mb.enabledState) continue;
                mb.enabledState = false;
                Messages.Send(mb, "OnDisable");
            }
            foreach (Transform child in go.transform.children.ToArray())
                if (child.gameObject.activeSelfFlag) Sleep(child.gameObject);
        }

        // Called by Instantiate once the clone is complete.
        internal static void Activate(GameObject root) => Wake(root, true);

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.activeSelfFlag == value) return;
            bool was = go.activeInHierarchy;
            go.activeSelfFlag = value;
            ActiveChanged(go, was);
        }

        internal static void ActiveChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (!was && now) Wake(go, true);
            else if (was && !now) Sleep(go);
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (!mb.awoken || mb.destroyed || !mb.gameObject.activeInHierarchy) return;
            if (mb._enabled && !mb.enabledState)
            {
                mb.enabledState = true;
                Messages.Send(mb, "OnEnable");
            }
            else if (!mb._enabled && mb.enabledState)
            {
                mb.enabledState = false;
                Messages.Send(mb, "OnDisable");
            }
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj, float t) => destroyQueue.Add((obj, clock + t));

        static void FlushDestroy()
        {
            for (int guard = 0; guard < 100; guard++)
            {
                var due = destroyQueue.Where(d => d.at <= clock + 1e-6).ToList();
                if (due.Count == 0) return;
                destroyQueue.RemoveAll(d => d.at <= clock + 1e-6);
                foreach (var d in due) DestroyNow(d.obj);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Sleep(go);
                Transform p = go.transform.parent;
                if (p != null) p.children.Remove(go.transform);
                Kill(go);
            }
            else if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb && mb.enabledState)
                {
                    mb.enabledState = false;
                    Messages.Send(mb, "OnDisable");
                }
                c.gameObject?.components.Remove(c);
                Kill(c);
            }
            else obj.destroyed = true;
        }

        /// <summary>
        /// No OnDestroy message is sent on destroy here, whereas Unity sends OnDestroy to each
        /// awakened behaviour it destroys, after OnDisable.
        /// </summary>
        static void Kill(Object obj)
        {
            obj.destroyed = true;
            if (obj is GameObject go)
            {
                foreach (Component c in go.components) Kill(c);
                foreach (Transform child in go.transform.children) Kill(child.gameObject);
            }
            else if (obj is MonoBehaviour mb)
            {
                StopCoroutines(mb, null);
                foreach (Invocation i in invokes)
                    if (i.owner == (object)mb) i.dead = true;
            }
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine co = new Coroutine { owner = owner, methodName = name };
            co.stack.Push(routine);
            coroutines.Add(co);
            Advance(co);
            return co;
        }

        // Stops the owner's coroutines started by that name (all of them when name is null).
        internal static void StopCoroutines(MonoBehaviour owner, string name)
        {
            foreach (Coroutine co in coroutines)
                if (co.owner == (object)owner && (name == null || co.methodName == name)) co.done = true;
        }

        // Runs the coroutine until it yields something to wait for. A yielded IEnumerator runs nested.
        static void Advance(Coroutine co)
        {
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                    co.stack.Clear();
                    Finish(co);
                    return;
                }
                if (co.done) return;
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count > 0) continue;
                    Finish(co);
                    return;
                }
                object y = top.Current;
                if (y is IEnumerator nested)
                {
                    co.stack.Push(nested);
                    continue;
                }
                if (y is Coroutine child && child.done) continue;
                co.waitFor = y;
                co.yieldFrame = frame;
                co.yieldStamp = ++stamp;
                if (y is WaitForSeconds w) co.resumeTime = clock + w.seconds;
                if (y is Coroutine c) c.waiters.Add(co);
                return;
            }
        }

        // A finished coroutine resumes the coroutines waiting on it at once.
        static void Finish(Coroutine co)
        {
            co.done = true;
            foreach (Coroutine w in co.waiters.ToArray())
                if (!w.done && w.waitFor == co) Advance(w);
            co.waiters.Clear();
        }

        static void CoroutinePass(bool endOfFrame)
        {
            long passStart = stamp;
            foreach (Coroutine co in coroutines.ToArray())
            {
                if (co.done || co.yieldStamp > passStart) continue;
                if (co.owner.destroyed || !co.owner.gameObject.activeInHierarchy)
                {
                    co.done = true;
                    continue;
                }
                object y = co.waitFor;
                bool ready = y is WaitForEndOfFrame ? endOfFrame
                    : !endOfFrame && co.yieldFrame < frame && (y is WaitForSeconds ? clock >= co.resumeTime - 1e-6 : !(y is Coroutine c) || c.done);
                if (ready) Advance(co);
            }
        }

        // ---- Invoke ----

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat) =>
            invokes.Add(new Invocation { owner = owner, method = method, at = clock + time, repeat = repeat, frame = frame });

        internal static void CancelInvoke(MonoBehaviour owner, string method)
        {
            foreach (Invocation i in invokes)
                if (i.owner == (object)owner && i.method == method) i.dead = true;
        }

        // Invokes run on the game clock, also on inactive objects (as in Unity), until cancelled or destroyed.
        static void InvokePass()
        {
            foreach (Invocation i in invokes.ToArray())
            {
                if (i.dead || i.frame >= frame || clock < i.at - 1e-6) continue;
                if (i.owner.destroyed)
                {
                    i.dead = true;
                    continue;
                }
                if (i.repeat > 0f) i.at += i.repeat;
                else i.dead = true;
                Messages.Send(i.owner, i.method);
            }
        }

        // ---- scenes ----

        internal static void LoadScene(string name)
        {
            if (!scenes.ContainsKey(name))
            {
                Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been registered.");
                return;
            }
            // Outside a frame the scene loads at once, and inside one at the end of that Step;
            // Unity's SceneManager.LoadScene finishes the load in the next frame.
            pendingScene = name;
            if (!inFrame && !loading) LoadPending();
        }

        // Destroys every root that is not DontDestroyOnLoad, builds the scene, fills fields, then Awake/OnEnable.
        static void LoadPending()
        {
            while (pendingScene != null)
            {
                string name = pendingScene;
                pendingScene = null;
                loading = true;
                try
                {
                    foreach (GameObject go in objects.ToArray())
                        if (!go.destroyed && go.transform.parent == null && !go.dontDestroyOnLoad) DestroyNow(go);
                    building = new List<GameObject>();
                    Guard(scenes[name]);
                    List<GameObject> built = building;
                    foreach (GameObject go in built.ToArray())
                        if (!go.destroyed) SceneFill.FillObject(go, 0);
                    building = null;
                    foreach (GameObject go in built) go.pendingBuild = false;
                    foreach (GameObject go in built)
                        if (!go.destroyed) Wake(go, false);
                    FlushDestroy();   // what Awake destroyed is gone before the first Start
                }
                finally
                {
                    building = null;
                    loading = false;
                }
            }
        }

        // The player ending after Application.Quit: OnApplicationQuit to each active behaviour.
        public static void Quit()
        {
            foreach (MonoBehaviour mb in Ordered())
                if (mb.isActiveAndEnabled) Messages.Send(mb, "OnApplicationQuit");
        }

        public static void Reset()
        {
            foreach (WeakReference<Object> w in Object.all)
                if (w.TryGetTarget(out Object o)) o.destroyed = true;
            Object.all.Clear();
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            invokes.Clear();
            destroyQueue.Clear();
            nextFrame.Clear();
            scenes.Clear();
            SceneFill.Reset();
            AfterUpdate = null;
            building = null;
            pendingScene = null;
            inFrame = loading = false;
            clock = 0;
            frame = 0;
        }
    }
}
