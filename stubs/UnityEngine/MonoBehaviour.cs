// Stand-in for Unity's UnityEngine.MonoBehaviour (engine; not the real Unity code).
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken;        // Awake sent
        internal bool started;       // Start sent
        internal bool enabledState;  // OnEnable sent and OnDisable not since

        public Coroutine StartCoroutine(IEnumerator routine) => EngineLoop.StartCoroutine(this, routine, null);

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        // Started by method name (any access); such coroutines can be stopped by that name.
        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo m = Messages.Find(GetType(), methodName);
            if (m == null)
            {
                Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
                return null;
            }
            object routine = Messages.Call(this, m, m.GetParameters().Length == 1 ? new[] { value } : null);
            return EngineLoop.StartCoroutine(this, routine as IEnumerator, methodName);
        }

        public void StopCoroutine(string methodName) => EngineLoop.StopCoroutines(this, methodName);

        public void Invoke(string methodName, float time) => EngineLoop.AddInvoke(this, methodName, time, -1f);

        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineLoop.AddInvoke(this, methodName, time, repeatRate);

        public void CancelInvoke(string methodName) => EngineLoop.CancelInvoke(this, methodName);
    }
}
