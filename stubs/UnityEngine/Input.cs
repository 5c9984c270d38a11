// Stand-in for Unity's UnityEngine.Input, KeyCode and TouchPhase (engine input, driven by the host; not the real Unity code).
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        A = 97,
        D = 100,
        S = 115,
        T = 116,
        Escape = 27
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended
    }

    public static class Input
    {
        static bool pointerHeld, pointerDown, pointerUp;
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> keysUp = new HashSet<KeyCode>();

        public static Vector3 mousePosition { get; private set; }

        // Stand-in only: the host moves the single pointer (mouse button 0 / first finger), in screen pixels.
        // "Down" and "Up" hold for the next frame only (cleared after its updates).
        public static void SetPointer(Vector3 screenPosition, bool pressed)
        {
            mousePosition = screenPosition;
            if (pressed && !pointerHeld) pointerDown = true;
            if (!pressed && pointerHeld) pointerUp = true;
            pointerHeld = pressed;
            WatchFrame();
        }

        // Stand-in only: the host presses and releases a key (Escape is Android's back button).
        public static void SetKey(KeyCode key, bool pressed)
        {
            (pressed ? keysDown : keysUp).Add(key);
            WatchFrame();
        }

        static void WatchFrame()
        {
            EngineLoop.AfterUpdate -= ClearEdges;
            EngineLoop.AfterUpdate += ClearEdges;
        }

        static void ClearEdges()
        {
            pointerDown = pointerUp = false;
            keysDown.Clear();
            keysUp.Clear();
        }

        public static bool GetMouseButton(int button) => button == 0 && pointerHeld;
        public static bool GetMouseButtonDown(int button) => button == 0 && pointerDown;
        public static bool GetMouseButtonUp(int button) => button == 0 && pointerUp;
        public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
        public static bool GetKeyUp(KeyCode key) => keysUp.Contains(key);
    }
}
