// Stand-in for Unity's asset classes Sprite, AudioClip, Material, Texture2D, TextureFormat and ScreenCapture (blank placeholders; not the real Unity code).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Sprite : Object { }

    public class AudioClip : Object
    {
        public float length { get; set; }
    }

    public class Material : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public void SetFloat(string name, float value) { floats[name] = value; }
    }

    public enum TextureFormat
    {
        RGB24 = 3
    }

    public class Texture2D : Object
    {
        byte[] data;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            data = new byte[width * height * 3];
        }

        public void ReadPixels(Rect source, int destX, int destY) { }
        public void Apply() { }
        public byte[] EncodeToPNG() => (byte[])data.Clone();
        public byte[] GetRawTextureData() => (byte[])data.Clone();
        public void LoadRawTextureData(byte[] bytes) { data = (byte[])bytes.Clone(); }
    }

    public static class ScreenCapture
    {
        // Stand-in: nothing is rendered here, so the file (a path under the persistent data path, as on a phone) holds a blank picture.
        public static void CaptureScreenshot(string filename) =>
            System.IO.File.WriteAllBytes(System.IO.Path.Combine(Application.persistentDataPath, filename), new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false).EncodeToPNG());
    }
}
