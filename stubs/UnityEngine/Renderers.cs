// Stand-in for Unity's Renderer, SpriteRenderer, MeshRenderer, TextMesh, ParticleSystem, CanvasGroup and GUI (plain state; not the real Unity code).
namespace UnityEngine
{
    public class Renderer : Component
    {
        Material mat;

        public int sortingOrder { get; set; }
        public string sortingLayerName { get; set; } = "Default";
        public int sortingLayerID { get; set; }

        public Material material
        {
            get { return mat ?? (mat = new Material()); }
            set { mat = value; }
        }
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class MeshRenderer : Renderer { }

    public class TextMesh : Component
    {
        public string text { get; set; }
    }

    public class ParticleSystem : Component
    {
        /// <summary>
        /// Play and Stop do nothing in this stub, whereas Unity starts and stops emission.
        /// </summary>
        public void Play() { }
        public void Stop() { }
    }

    public class CanvasGroup : Behaviour
    {
        public bool blocksRaycasts { get; set; } = true;
    }

    public static class GUI
    {
        public static void Label(Rect position, string text) { }
    }
}
