// Stand-in for Unity's UnityEngine.Time (engine clock on a fixed step, never wall-clock; not the real Unity code).
namespace UnityEngine
{
    public static class Time
    {
        // Game time at the start of the current frame; EngineLoop.Step advances it by deltaTime.
        public static float time => (float)EngineLoop.clock;

        public static float deltaTime => EngineLoop.FrameStep;
    }
}
