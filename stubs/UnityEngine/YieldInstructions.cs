// Stand-in for Unity's YieldInstruction, Coroutine, WaitForSeconds and WaitForEndOfFrame (engine; not the real Unity code).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    // A running coroutine: a stack of iterators (a yielded IEnumerator runs nested) and what it waits for.
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly List<Coroutine> waiters = new List<Coroutine>();
        internal object waitFor;      // the last yielded value
        internal int yieldFrame;      // frame of the last yield
        internal long yieldStamp;     // order of the last yield, so a pass resumes each coroutine once
        internal double resumeTime;   // for WaitForSeconds
        internal bool done;
    }

    // Waits that long on the game clock (Time.time).
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
}
