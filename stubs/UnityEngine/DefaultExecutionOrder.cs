// Stand-in for Unity's UnityEngine.DefaultExecutionOrder (engine; not the real Unity code).
using System;

namespace UnityEngine
{
    // Lower order runs earlier each frame (Start, Update); the default is 0.
    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultExecutionOrder : Attribute
    {
        public DefaultExecutionOrder(int order) { this.order = order; }

        public int order { get; }
    }
}
