// Stand-in for TextMesh Pro (TMPro: TMP_Text, TextMeshPro, TextMeshProUGUI, TMP_InputField, TMP_SubMesh, text info and links; engine package; not the real Unity code).
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public enum TextAlignmentOptions
    {
        Left,
        Center
    }

    // Not abstract here (it is in TextMesh Pro) so that a serialized TMP_Text field can be given a component.
    public class TMP_Text : Graphic
    {
        [SerializeField] private string m_text = string.Empty;
        [SerializeField] private int m_maxVisibleCharacters = 99999;
        [SerializeField] private TextAlignmentOptions m_textAlignment;

        public string text { get { return m_text; } set { m_text = value; } }

        public Material fontMaterial { get; set; }

        public int maxVisibleCharacters { get { return m_maxVisibleCharacters; } set { m_maxVisibleCharacters = value; } }

        public TextAlignmentOptions alignment { get { return m_textAlignment; } set { m_textAlignment = value; } }

        // Worked out from the text: rich-text tags are not characters; lines are split at '\n' (no wrapping here).
        public TMP_TextInfo textInfo
        {
            get
            {
                string source = m_text ?? string.Empty;
                string plain = Regex.Replace(source, "<[^<>]*>", string.Empty);
                TMP_TextInfo info = new TMP_TextInfo();
                info.characterCount = plain.Length;
                info.lineCount = plain.Length == 0 ? 0 : plain.Split('\n').Length;
                info.linkInfo = Regex.Matches(source, "<link=\"?([^\">]*)\"?>").Select(m => new TMP_LinkInfo(m.Groups[1].Value)).ToArray();
                return info;
            }
        }
    }

    public class TextMeshPro : TMP_Text
    {
        public int sortingOrder { get; set; }

        public int sortingLayerID { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_SubMesh : MonoBehaviour
    {
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public int lineCount;
        public TMP_LinkInfo[] linkInfo;
    }

    public struct TMP_LinkInfo
    {
        private readonly string linkId;

        internal TMP_LinkInfo(string linkId)
        {
            this.linkId = linkId;
        }

        public string GetLinkID()
        {
            return linkId;
        }
    }

    public static class TMP_TextUtilities
    {
        // Nothing is laid out on a screen here, so a point never lands on a link.
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            return -1;
        }
    }

    public class TMP_InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string>
        {
        }

        [SerializeField] private string m_Text = string.Empty;
        [SerializeField] private SubmitEvent m_OnEndEdit = new SubmitEvent();

        public string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }

        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } }
    }
}
