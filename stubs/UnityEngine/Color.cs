// Stand-in for Unity's UnityEngine.Color and Color32 (engine value types; not the real Unity code).

namespace UnityEngine
{
    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

        public static Color white => new Color(1f, 1f, 1f, 1f);
        public static Color black => new Color(0f, 0f, 0f, 1f);
        public static Color red => new Color(1f, 0f, 0f, 1f);
        public static Color green => new Color(0f, 1f, 0f, 1f);
        public static Color yellow => new Color(1f, 0.92156863f, 0.015686275f, 1f);
    }

    public struct Color32
    {
        /// <summary>
        /// Drops the channels; Unity scales each into a byte from 0 to 255.
        /// </summary>
        public static implicit operator Color32(Color c) => new Color32();
    }
}
