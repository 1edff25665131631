// Stand-in for the Unity engine: Camera, Canvas, CanvasGroup and RectTransformUtility.
// Nothing is drawn. A camera projects between the screen and the world with its own place, rotation
// and lens (perspective, or orthographic with orthographicSize), so that a point taken to the screen
// and back lands where it was.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private static readonly List<Camera> s_cameras = new List<Camera>();

        private Camera()
        {
            s_cameras.Add(this);
        }

        /// <summary>The first camera made that is enabled on an active object, else null.</summary>
        public static Camera main
        {
            get
            {
                s_cameras.RemoveAll(c => c == null);
                return s_cameras.Find(c => c.isActiveAndEnabled);
            }
        }

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; }

        /// <summary>The part of the screen the camera draws to, in 0..1 of the screen.</summary>
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

        public Rect pixelRect
        {
            get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
        }

        public float aspect
        {
            get
            {
                Rect __pixels = pixelRect;
                return __pixels.height > 0f ? __pixels.width / __pixels.height : 1f;
            }
        }

        // World units that half the view's height spans at a distance along the view.
        private float HalfHeightAt(float p_distance)
        {
            return orthographic ? orthographicSize : p_distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
        }

        /// <summary>The world point at the screen point, position.z world units in front of the camera.</summary>
        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Rect __pixels = pixelRect;
            float __halfHeight = HalfHeightAt(position.z);
            float __u = __pixels.height > 0f ? (position.x - __pixels.center.x) / (__pixels.height * 0.5f) : 0f;
            float __v = __pixels.height > 0f ? (position.y - __pixels.center.y) / (__pixels.height * 0.5f) : 0f;
            Vector3 __local = new Vector3(__u * __halfHeight, __v * __halfHeight, position.z);
            return transform.position + transform.rotation * __local;
        }

        /// <summary>The screen point of a world point; z is its distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Rect __pixels = pixelRect;
            Vector3 __local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float __halfHeight = HalfHeightAt(__local.z);
            if (__halfHeight == 0f)
                return new Vector3(__pixels.center.x, __pixels.center.y, __local.z);
            float __scale = __pixels.height * 0.5f / __halfHeight;
            return new Vector3(__pixels.center.x + __local.x * __scale, __pixels.center.y + __local.y * __scale, __local.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 __near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            if (orthographic)
                return new Ray(__near, transform.forward);
            return new Ray(__near, __near - transform.position);
        }
    }

    public enum RenderMode
    {
        ScreenSpaceCamera = 1
    }

    public class Canvas : Behaviour
    {
        public Camera worldCamera { get; set; }
        public RenderMode renderMode { get; set; }
        public bool overrideSorting { get; set; }
        public int sortingOrder { get; set; }

        public static void ForceUpdateCanvases()
        {
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha { get; set; } = 1f;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
        public bool ignoreParentGroups { get; set; }
    }

    /// <summary>
    /// Screen points against rect transforms: with no camera a screen point is the world point of the
    /// same x and y (an overlay canvas); with a camera the ray through the point meets the rect's plane.
    /// </summary>
    public static class RectTransformUtility
    {
        private static bool ScreenPointToWorldPoint(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            if (cam == null)
            {
                worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
                return true;
            }
            Ray __ray = cam.ScreenPointToRay(screenPoint);
            Vector3 __normal = rect.rotation * Vector3.forward;
            float __facing = Vector3.Dot(__ray.direction, __normal);
            if (Mathf.Abs(__facing) < 1e-6f)
            {
                worldPoint = Vector3.zero;
                return false;
            }
            float __distance = Vector3.Dot(rect.position - __ray.origin, __normal) / __facing;
            if (__distance < 0f)
            {
                worldPoint = Vector3.zero;
                return false;
            }
            worldPoint = __ray.GetPoint(__distance);
            return true;
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            if (ScreenPointToWorldPoint(rect, screenPoint, cam, out Vector3 __world))
            {
                Vector3 __local = rect.InverseTransformPoint(__world);
                localPoint = new Vector2(__local.x, __local.y);
                return true;
            }
            localPoint = Vector2.zero;
            return false;
        }

        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam)
        {
            return ScreenPointToLocalPointInRectangle(rect, screenPoint, cam, out Vector2 __local) && rect.rect.Contains(__local);
        }
    }
}
