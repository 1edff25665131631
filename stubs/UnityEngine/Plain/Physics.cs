// Stand-in for the Unity engine: colliders, rigidbodies, rays and Physics. There is no physics
// world: colliders and bodies keep their values, and every raycast hits nothing.
namespace UnityEngine
{
    public struct Ray
    {
        private Vector3 _direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            _direction = direction.normalized;
        }

        public Vector3 origin { get; set; }

        public Vector3 direction
        {
            get { return _direction; }
            set { _direction = value.normalized; }
        }

        public Vector3 GetPoint(float distance)
        {
            return origin + _direction * distance;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }

        public Collider collider { get; set; }

        public Transform transform
        {
            get { return collider != null ? collider.transform : null; }
        }
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; set; }
    }

    public struct LayerMask
    {
        public int value { get; set; }

        private static readonly System.Collections.Generic.List<string> _layerNames = new System.Collections.Generic.List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };

        /// <summary>The engine's built-in layers; a project layer (the project's layer list is not here) gets the next free index when first named.</summary>
        public static int NameToLayer(string layerName)
        {
            // Unity returns -1 for a name no layer has, but this stub appends any unknown name to
            // its list, so it never returns -1.
            if (!_layerNames.Contains(layerName))
            {
                _layerNames.Add(layerName);
            }
            return _layerNames.IndexOf(layerName);
        }

        public static implicit operator int(LayerMask mask)
        {
            return mask.value;
        }

        public static implicit operator LayerMask(int intVal)
        {
            return new LayerMask { value = intVal };
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;

        /// <summary>The world box of the collider's own shape at the object's place and scale.</summary>
        public Bounds bounds
        {
            get
            {
                Vector3 __scale = transform.lossyScale;
                Vector3 __size = Vector3.Scale(LocalSize(), new Vector3(Mathf.Abs(__scale.x), Mathf.Abs(__scale.y), Mathf.Abs(__scale.z)));
                return new Bounds(transform.TransformPoint(LocalCenter()), __size);
            }
        }

        internal virtual Vector3 LocalCenter()
        {
            return Vector3.zero;
        }

        internal virtual Vector3 LocalSize()
        {
            return Vector3.one;
        }

        /// <summary>
        /// Always false here, unlike Unity, which returns true and fills hitInfo when the ray meets
        /// this collider.
        /// </summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = new RaycastHit();
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        internal override Vector3 LocalCenter() { return center; }
        internal override Vector3 LocalSize() { return size; }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        internal override Vector3 LocalCenter() { return center; }
        internal override Vector3 LocalSize() { return Vector3.one * (radius * 2f); }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;

        internal override Vector3 LocalCenter() { return center; }
        internal override Vector3 LocalSize() { return new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f); }
    }

    public class Collider2D : Component
    {
    }

    public class Rigidbody : Component
    {
        public bool isKinematic { get; set; }
    }

    /// <summary>
    /// Every cast here misses: Raycast and SphereCast return false with an empty hit, and
    /// RaycastAll returns an empty array, whereas Unity reports the colliders the ray meets.
    /// </summary>
    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction)
        {
            return new RaycastHit[0];
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance)
        {
            return new RaycastHit[0];
        }
    }
}
