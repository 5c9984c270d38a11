// Stand-in for Unity's UnityEngine.Rect and Hash128 (engine value types; not the real Unity code).
namespace UnityEngine
{
    public struct Rect
    {
        public Rect(float x, float y, float width, float height) { }
    }

    public struct Hash128
    {
        public uint u0, u1, u2, u3;

        public Hash128(uint u0, uint u1, uint u2, uint u3) { this.u0 = u0; this.u1 = u1; this.u2 = u2; this.u3 = u3; }
    }
}
