// Stand-in for UnityEngine.UI (Unity UI): Graphic, Text, Image, Selectable, Button, ScrollRect
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public Material material;

        public RectTransform rectTransform { get { return transform as RectTransform; } }
    }

    public class Text : Graphic
    {
        string m_Text = "";

        public string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced }

        float m_FillAmount = 1f;

        public Sprite sprite;
        public Type type = Type.Simple;
        public float fillAmount { get { return m_FillAmount; } set { m_FillAmount = Mathf.Clamp01(value); } }

        // size of the sprite's art; a blank placeholder sprite (no art) leaves the size as it is
        public void SetNativeSize()
        {
            if (sprite == null || rectTransform == null) return;
            Rect r = sprite.rect;
            if (r.width > 0f && r.height > 0f) rectTransform.sizeDelta = new Vector2(r.width, r.height);
        }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
    }

    public class Button : Selectable
    {
        // the editor's wiring of this button, "Type.Method", written in the prefab file (the host's click goes through it)
        public string click;
    }

    public class ScrollRect : UIBehaviour
    {
        public RectTransform content;
        public bool horizontal = true;

        RectTransform View { get { return transform as RectTransform; } }

        // 0 = content's left (bottom) edge at the view's left (bottom) edge, 1 = right (top) edges together;
        // when the content is no larger than the view (e.g. no sizes given), the value last set is kept
        readonly float[] stored = new float[2];

        public float horizontalNormalizedPosition {
            get { return GetNormalized(0); }
            set { SetNormalized(value, 0); }
        }

        float GetNormalized(int axis)
        {
            if (content == null) return stored[axis];
            Rect c = ContentRectInView(), v = View.rect;
            float cMin = axis == 0 ? c.xMin : c.yMin, vMin = axis == 0 ? v.xMin : v.yMin;
            float hidden = (axis == 0 ? c.width - v.width : c.height - v.height);
            if (hidden <= 0f) return stored[axis];
            return (vMin - cMin) / hidden;
        }

        void SetNormalized(float value, int axis)
        {
            stored[axis] = value;
            if (content == null) return;
            Rect c = ContentRectInView(), v = View.rect;
            float cMin = axis == 0 ? c.xMin : c.yMin, vMin = axis == 0 ? v.xMin : v.yMin;
            float hidden = (axis == 0 ? c.width - v.width : c.height - v.height);
            if (hidden <= 0f) return;
            float newMin = vMin - value * hidden;
            Vector3 p = content.localPosition;
            if (axis == 0) p.x += newMin - cMin; else p.y += newMin - cMin;
            content.localPosition = p;
        }

        // content's rect in the view's local space (the view is this object's own rect)
        Rect ContentRectInView()
        {
            Rect r = content.rect;
            Vector3 offset = content.position - View.position;
            Vector3 s = content.lossyScale, vs = View.lossyScale;
            float sx = vs.x != 0f ? s.x / vs.x : 1f, sy = vs.y != 0f ? s.y / vs.y : 1f;
            float ox = vs.x != 0f ? offset.x / vs.x : offset.x, oy = vs.y != 0f ? offset.y / vs.y : offset.y;
            return new Rect(ox + r.x * sx, oy + r.y * sy, r.width * sx, r.height * sy);
        }
    }
}
