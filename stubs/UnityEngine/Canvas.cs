// Stand-in for UnityEngine (Unity engine): Camera, RectTransformUtility
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        // The stand-in takes world coordinates to be screen coordinates.
        public Vector3 WorldToScreenPoint(Vector3 position) { return position; }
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
