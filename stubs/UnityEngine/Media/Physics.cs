// Stand-in for Unity's physics: colliders and rigidbodies keep their settings; nothing is simulated,
// so collision and trigger messages come only when the host says colliders meet (Host.Collide/Trigger); raycasts hit box colliders.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }
    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
    }
    public class SphereCollider : Collider { }

    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
        public float mass { get; set; } = 1f;
        public float drag { get; set; }
        public bool useGravity { get; set; } = true;
        public bool freezeRotation { get; set; }
        bool sleeping;
        public void Sleep() { sleeping = true; }
        public void WakeUp() { sleeping = false; }
        /// <summary>A continuous force over one physics step: velocity += force / mass * fixedDeltaTime.</summary>
        public void AddForce(Vector3 force)
        {
            sleeping = false;
            velocity += force * (Time.fixedDeltaTime / Mathf.Max(mass, 1e-7f));
        }
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
    }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Collider collider { get; internal set; }
        public Transform transform { get { return collider != null ? collider.transform : null; } }
    }

    public static class Physics
    {
        /// <summary>The nearest enabled box collider on an active object that the ray enters (box in its object's space).</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            hitInfo = new RaycastHit();
            float best = float.PositiveInfinity;
            foreach (var box in Object.FindObjectsOfType<BoxCollider>())
            {
                if (!box.enabled) continue;
                // World distance along the ray maps linearly into the box's space, so t stays a world distance.
                Vector3 o = box.transform.InverseTransformPoint(ray.origin), d = box.transform.InverseTransformPoint(ray.origin + ray.direction) - o;
                Vector3 min = box.center - box.size * 0.5f, max = box.center + box.size * 0.5f;
                float[] oa = { o.x, o.y, o.z }, da = { d.x, d.y, d.z }, lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
                float near = 0f, far = float.PositiveInfinity;
                for (int i = 0; i < 3 && near <= far; i++)
                {
                    if (Mathf.Abs(da[i]) < 1e-9f) { if (oa[i] < lo[i] || oa[i] > hi[i]) near = float.PositiveInfinity; continue; }
                    float a = (lo[i] - oa[i]) / da[i], b = (hi[i] - oa[i]) / da[i];
                    near = Mathf.Max(near, Mathf.Min(a, b));
                    far = Mathf.Min(far, Mathf.Max(a, b));
                }
                if (near > far || near >= best) continue;
                best = near;
                hitInfo = new RaycastHit { point = ray.origin + ray.direction * near, collider = box };
            }
            return best < float.PositiveInfinity;
        }
    }

    public struct LayerMask
    {
        static readonly string[] builtin = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
        /// <summary>Only Unity's built-in layers exist (no project settings); other names give -1, as in Unity.</summary>
        public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : System.Array.IndexOf(builtin, layerName); }
    }
}
