// Stand-in for Unity UI (UnityEngine.UI: Graphic, Image, Selectable, Button, InputField, Dropdown, ScrollRect, LayoutRebuilder; engine package; not the real Unity code).
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.UI
{
    public abstract class Graphic : MonoBehaviour
    {
        [SerializeField] private Color m_Color = new Color(1f, 1f, 1f, 1f);

        public Color color { get { return m_Color; } set { m_Color = value; } }

        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class Image : Graphic
    {
        [SerializeField] private Sprite m_Sprite;

        public Sprite sprite { get { return m_Sprite; } set { m_Sprite = value; } }
    }

    public class Selectable : MonoBehaviour
    {
        [SerializeField] private bool m_Interactable = true;

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
    }

    public class Button : Selectable
    {
        // The scene's onClick listener (a persistent call): the object and the message it is sent.
        [SerializeField] private GameObject m_OnClickTarget;
        [SerializeField] private string m_OnClickMessage;

        // A tap on the button clicks it while it is interactable, as Unity's event system does.
        void OnTouchUpAsButton(Vector2 position)
        {
            if (interactable && m_OnClickTarget != null) m_OnClickTarget.SendMessage(m_OnClickMessage, SendMessageOptions.DontRequireReceiver);
        }
    }

    public class InputField : Selectable
    {
        [SerializeField] private string m_Text = string.Empty;

        public string text { get { return m_Text; } set { m_Text = value ?? string.Empty; } }
    }

    public class Dropdown : Selectable
    {
        [SerializeField] private List<string> m_Options = new List<string>();
        [SerializeField] private int m_Value;

        public int value { get { return m_Value; } }

        public void ClearOptions()
        {
            m_Options.Clear();
            m_Value = 0;
        }

        public void AddOptions(List<string> options)
        {
            m_Options.AddRange(options);
        }
    }

    public class ScrollRect : MonoBehaviour
    {
        [SerializeField] private RectTransform m_Content;
        [SerializeField] private bool m_Vertical = true;
        private bool m_Dragging;
        private float m_PointerY;

        public bool vertical { get { return m_Vertical; } set { m_Vertical = value; } }

        // Unity's event system hands a drag that starts on an object inside the view (the topmost collider under the
        // finger) to the view, which moves its content up and down with the finger while vertical is on.
        void Update()
        {
            Camera cam = m_Content != null ? Camera.main : null;
            if (cam == null) return;
            Vector2 finger = cam.ScreenToWorldPoint(Input.mousePosition);
            if (Input.GetMouseButtonDown(0)) m_Dragging = Inside(finger);
            else if (!Input.GetMouseButton(0)) m_Dragging = false;
            else if (m_Dragging && m_Vertical) m_Content.position += new Vector3(0f, finger.y - m_PointerY, 0f);
            m_PointerY = finger.y;
        }

        bool Inside(Vector2 point)
        {
            Collider2D[] hits = new Collider2D[1];
            Transform t = Physics2D.OverlapPointNonAlloc(point, hits) > 0 ? hits[0].transform : null;
            while (t != null && t != transform) t = t.parent;
            return t != null;
        }
    }

    public sealed class LayoutRebuilder
    {
        // No layout engine here: positions are what the game sets.
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }
}
