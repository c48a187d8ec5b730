// Stand-in for UnityEngine.RectTransformUtility (Unity engine): plain geometry between screen points and rect transforms; with no camera, screen space is world space (an overlay canvas).
namespace UnityEngine
{
    public sealed class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            if (cam == null)
                return new Vector2(worldPoint.x, worldPoint.y);
            var screen = cam.WorldToScreenPoint(worldPoint);
            return new Vector2(screen.x, screen.y);
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam,
            out Vector2 localPoint)
        {
            localPoint = Vector2.zero;
            if (rect == null)
                return false;
            if (!ScreenPointToWorldPointInRectangle(rect, screenPoint, cam, out var world))
                return false;
            var local = rect.InverseTransformPoint(world);
            localPoint = new Vector2(local.x, local.y);
            return true;
        }

        /// <summary>
        /// Private in this stub, while Unity makes ScreenPointToWorldPointInRectangle public.
        /// </summary>
        private static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam,
            out Vector3 worldPoint)
        {
            worldPoint = Vector3.zero;
            if (rect == null)
                return false;
            var ray = cam == null
                ? new Ray(new Vector3(screenPoint.x, screenPoint.y, -100f), Vector3.forward)
                : cam.ScreenPointToRay(new Vector3(screenPoint.x, screenPoint.y, 0f));
            // Meet the rect's plane.
            var normal = rect.rotation * Vector3.back;
            var denominator = Vector3.Dot(ray.direction, normal);
            if (Mathf.Abs(denominator) < 1e-6f)
                return false;
            var distance = Vector3.Dot(rect.position - ray.origin, normal) / denominator;
            if (distance < 0f)
                return false;
            worldPoint = ray.GetPoint(distance);
            return true;
        }
    }
}
