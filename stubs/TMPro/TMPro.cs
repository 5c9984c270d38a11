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
        // Stand-in layout: the text's lines run down from its position, LineHeight apart, each character CharWidth wide
        // (rich-text tags take no room). A point on a link's characters finds that link's index in textInfo.linkInfo.
        public const float LineHeight = 0.15f, CharWidth = 0.06f;

        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            Vector3 p = camera.ScreenToWorldPoint(position) - text.transform.position;
            int line = (int)System.Math.Floor(-p.y / LineHeight), column = (int)System.Math.Floor(p.x / CharWidth), link = -1;
            string[] lines = (text.text ?? string.Empty).Split('\n');
            for (int l = 0; l < lines.Length; l++)
            {
                int at = 0, open = -1;
                foreach (Match m in Regex.Matches(lines[l], "(<[^<>]*>)|[^<]+|<"))
                {
                    if (m.Groups[1].Success)
                    {
                        if (m.Value.StartsWith("<link=")) open = ++link;
                        else if (m.Value == "</link>") open = -1;
                    }
                    else
                    {
                        if (l == line && open >= 0 && column >= at && column < at + m.Length) return open;
                        at += m.Length;
                    }
                }
            }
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

        // A listener set up in the scene (data/fields.json): the end of an edit sends this message, with the text, to this object.
        [SerializeField] private GameObject m_EndEditTarget;
        [SerializeField] private string m_EndEditMessage;

        void Awake()
        {
            if (m_EndEditTarget != null)
                m_OnEndEdit.AddListener(value => m_EndEditTarget.SendMessage(m_EndEditMessage, value, SendMessageOptions.DontRequireReceiver));
        }

        public string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }

        public SubmitEvent onEndEdit { get { return m_OnEndEdit; } }
    }
}
