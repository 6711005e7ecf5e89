// Stand-in for the engine's physics: the only shape is the axis-aligned BoxCollider that the host's scenes place, which
// Raycast and SphereCast test; other colliders are never hit. A Rigidbody sleeps, CharacterController.Move moves its transform.
namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -5) => Cast(ray, 0, out hitInfo, maxDistance, layerMask);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -5) => Cast(new Ray(origin, direction), 0, out hitInfo, maxDistance, layerMask);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = -5) => Cast(ray, radius, out hitInfo, maxDistance, layerMask);

        // The nearest enabled box on the mask's layers that the ray (a swept sphere: the box grown by the radius) enters
        // within the distance; a ray that starts inside a box doesn't hit it.
        static bool Cast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            foreach (var box in Object.FindObjectsOfType<BoxCollider>())
            {
                if (!box.enabled || (layerMask & (1 << box.gameObject.layer)) == 0) continue;
                var b = box.bounds;
                float near = 0, far = maxDistance;
                var axis = -1;
                for (var i = 0; i < 3; i++)
                {
                    // The box is grown by the radius on every axis, which leaves it square at the
                    // edges and corners. A sphere cast here can therefore hit near a corner where
                    // Unity's rounded sweep would pass by.
                    float o = ray.origin[i] - b.center[i], d = ray.direction[i], e = b.extents[i] + radius;
                    if (Mathf.Abs(d) < 1e-9f) { if (Mathf.Abs(o) > e) far = -1; continue; }
                    float t1 = (-e - o) / d, t2 = (e - o) / d;
                    if (t1 > t2) (t1, t2) = (t2, t1);
                    if (t1 > near) { near = t1; axis = i; }
                    far = Mathf.Min(far, t2);
                }
                if (axis < 0 || near > far || (hitInfo.collider != null && near >= hitInfo.distance)) continue;
                var normal = Vector3.zero;
                normal[axis] = ray.direction[axis] > 0 ? -1 : 1;
                hitInfo = new RaycastHit { collider = box, distance = near, point = ray.GetPoint(near), normal = normal };
            }
            return hitInfo.collider != null;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public Bounds bounds => new Bounds(transform.position + center, size);
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
    }

    public class CharacterController : Collider
    {
        public float radius { get; set; } = 0.5f;
        /// <summary>
        /// Moves with no collision and returns nothing, while Unity's Move stops at colliders and
        /// returns CollisionFlags.
        /// </summary>
        public void Move(Vector3 motion) => transform.position += motion;
    }

    public class Rigidbody : Component
    {
        public float sleepThreshold { get; set; } = 0.005f;
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        /// <summary>
        /// AddForce, AddTorque and WakeUp do nothing and IsSleeping is always true, unlike Unity,
        /// which simulates the body.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force) { }
        public void AddTorque(Vector3 torque, ForceMode mode = ForceMode.Force) { }
        public bool IsSleeping() => true;
        public void WakeUp() { }
    }
}
