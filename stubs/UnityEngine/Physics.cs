// A plain stand-in for Unity's engine API: a perspective camera, box colliders and raycasts.
using System;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Perspective, with a vertical field of view, on the fixed Screen size. It looks along its
    /// transform's forward.
    /// </summary>
    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;

        public static Camera main => GameObject.FindGameObjectWithTag("MainCamera")?.GetComponent<Camera>();

        float TanHalfFov => (float)Math.Tan(fieldOfView / Quaternion.Rad2Deg / 2f);

        public Vector3 ScreenToViewportPoint(Vector3 position) =>
            new Vector3(position.x / Screen.width, position.y / Screen.height, position.z);

        public Ray ScreenPointToRay(Vector3 position)
        {
            float aspect = (float)Screen.width / Screen.height;
            var local = new Vector3(
                (position.x / Screen.width * 2f - 1f) * TanHalfFov * aspect,
                (position.y / Screen.height * 2f - 1f) * TanHalfFov,
                1f);
            return new Ray(transform.position, transform.rotation * local);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            float aspect = (float)Screen.width / Screen.height;
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3(
                (local.x / (local.z * TanHalfFov * aspect) + 1f) / 2f * Screen.width,
                (local.y / (local.z * TanHalfFov) + 1f) / 2f * Screen.height,
                local.z);
        }
    }

    public struct Ray
    {
        public Vector3 origin { get; }
        public Vector3 direction { get; }

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction.normalized;
        }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        internal float distance { get; set; }
        public Collider collider { get; internal set; }
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct LayerMask
    {
        public int value { get; set; }

        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) =>
            Raycast(ray, out hitInfo, maxDistance, ~(1 << 2), QueryTriggerInteraction.UseGlobal);

        /// <summary>
        /// Hits the nearest BoxCollider on an active object in the mask's layers.
        /// </summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            // The queryTriggerInteraction argument is never read, so every box in the mask can be
            // hit whatever that setting is; Unity can skip triggers by it.
            hitInfo = new RaycastHit { distance = float.PositiveInfinity };
            foreach (var box in Object.FindObjectsOfType<BoxCollider>().Where(b => (layerMask & (1 << b.gameObject.layer)) != 0))
            {
                if (box.bounds.IntersectRay(ray, out var distance, out var normal) && distance <= maxDistance && distance < hitInfo.distance)
                {
                    hitInfo = new RaycastHit { point = ray.origin + ray.direction * distance, normal = normal, distance = distance, collider = box };
                }
            }
            return hitInfo.collider;
        }
    }

    public struct Bounds
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; }

        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.size = size;
        }

        internal Vector3 min => center - size / 2f;
        internal Vector3 max => center + size / 2f;

        public bool Contains(Vector3 point) =>
            point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y && point.z >= min.z && point.z <= max.z;

        public Vector3 ClosestPoint(Vector3 point) => new Vector3(
            Mathf.Clamp(point.x, min.x, max.x), Mathf.Clamp(point.y, min.y, max.y), Mathf.Clamp(point.z, min.z, max.z));

        // Slab test; the normal is that of the face the ray enters by.
        internal bool IntersectRay(Ray ray, out float distance, out Vector3 normal)
        {
            // Starting near at 0 makes a ray whose origin lies inside the box hit it at distance 0
            // with a zero normal, whereas Unity's raycasts miss colliders that contain the origin.
            float near = 0f, far = float.PositiveInfinity;
            normal = Vector3.zero;
            for (int axis = 0; axis < 3; axis++)
            {
                float origin = Axis(ray.origin, axis), direction = Axis(ray.direction, axis);
                float low = Axis(min, axis), high = Axis(max, axis);
                if (Math.Abs(direction) < 1e-8f)
                {
                    if (origin < low || origin > high)
                    {
                        distance = 0f;
                        return false;
                    }
                    continue;
                }
                float t1 = (low - origin) / direction, t2 = (high - origin) / direction;
                if (Math.Min(t1, t2) > near)
                {
                    near = Math.Min(t1, t2);
                    normal = axis == 0 ? new Vector3(-Math.Sign(direction), 0, 0)
                        : axis == 1 ? new Vector3(0, -Math.Sign(direction), 0) : new Vector3(0, 0, -Math.Sign(direction));
                }
                far = Math.Min(far, Math.Max(t1, t2));
            }
            distance = near;
            return near <= far;
        }

        static float Axis(Vector3 v, int axis) => axis == 0 ? v.x : axis == 1 ? v.y : v.z;
    }

    public class Collider : Component
    {
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        /// <summary>
        /// The world box of centre and size, scaled by the transform (rotation left out).
        /// </summary>
        public Bounds bounds
        {
            get
            {
                var scale = transform.lossyScale;
                return new Bounds(transform.TransformPoint(center),
                    new Vector3(Math.Abs(size.x * scale.x), Math.Abs(size.y * scale.y), Math.Abs(size.z * scale.z)));
            }
        }
    }
}
