// Stand-in for UnityEngine (Unity engine): Canvas, CanvasGroup, Camera, RectTransformUtility
namespace UnityEngine
{
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public class Canvas : Behaviour
    {
        public RenderMode renderMode = RenderMode.ScreenSpaceOverlay;
        public int sortingOrder;
        public bool overrideSorting;
    }

    public class CanvasGroup : Behaviour
    {
        float m_Alpha = 1f;

        public float alpha { get { return m_Alpha; } set { m_Alpha = Mathf.Clamp01(value); } }
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }

    public class Camera : Behaviour
    {
        public bool orthographic = true;
        public float orthographicSize = 5f;
        public Color backgroundColor = Color.black;

        // the first active camera tagged MainCamera
        public static Camera main {
            get {
                foreach (Camera c in FindObjectsOfType<Camera>())
                    if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        // The stand-in takes world coordinates to be screen coordinates.
        public Vector3 WorldToScreenPoint(Vector3 position) { return position; }
        public Vector3 ScreenToWorldPoint(Vector3 position) { return position; }
    }

    public static class RectTransformUtility
    {
        // true when the point lies inside the object's world rect: position + rect scaled by lossyScale
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            return RectangleContainsScreenPoint(rect, screenPoint, null);
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            if (rect == null) return false;
            Vector3 p = rect.position, s = rect.lossyScale;
            Rect r = rect.rect;
            float x0 = p.x + r.xMin * s.x, x1 = p.x + r.xMax * s.x;
            float y0 = p.y + r.yMin * s.y, y1 = p.y + r.yMax * s.y;
            return screenPoint.x >= Mathf.Min(x0, x1) && screenPoint.x <= Mathf.Max(x0, x1)
                && screenPoint.y >= Mathf.Min(y0, y1) && screenPoint.y <= Mathf.Max(y0, y1);
        }
    }
}
