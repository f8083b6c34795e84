// Stand-in for the Unity engine (UnityEngine): colliders, rigidbodies, layers and ray casts against the colliders present; nothing is simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    [Serializable]
    public struct LayerMask
    {
        // The engine's built-in layers; other names get the next free layer the first time they are asked for.
        private static readonly Dictionary<string, int> layers = new Dictionary<string, int>
        {
            { "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 },
        };

        [SerializeField] private int m_Mask;

        public int value { get => m_Mask; set => m_Mask = value; }

        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        public static int NameToLayer(string layerName)
        {
            lock (layers)
            {
                if (layers.TryGetValue(layerName, out int layer)) return layer;
                // Unity returns -1 for any name that is not set up as a layer. This stub instead
                // gives such a name the lowest free layer from 8 up and keeps it, so two new names
                // get 8 and then 9.
                if (string.IsNullOrEmpty(layerName) || layers.Count >= 32) return -1;
                layer = 8;
                while (layers.ContainsValue(layer)) layer++;
                layers[layerName] = layer;
                return layer;
            }
        }
    }

    public class Collider : Component
    {
        internal static readonly List<Collider> all = new List<Collider>();

        public Collider() { all.Add(this); }

        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        // World-space box around the collider.
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        // Distance along the ray to the collider's surface, or -1 when missed.
        internal virtual float Intersect(Ray ray)
        {
            Bounds b = bounds;
            if (!b.IntersectRay(ray)) return -1f;
            // A ray that starts inside the box counts as a hit at distance 0 here, whereas Unity's
            // ray casts do not detect colliders that contain the ray's origin.
            if (b.Contains(ray.origin)) return 0f;
            Vector3 lo = b.min, hi = b.max, o = ray.origin, d = ray.direction;
            float t = 0f;
            if (d.x != 0f) t = Math.Max(t, Math.Min((lo.x - o.x) / d.x, (hi.x - o.x) / d.x));
            if (d.y != 0f) t = Math.Max(t, Math.Min((lo.y - o.y) / d.y, (hi.y - o.y) / d.y));
            if (d.z != 0f) t = Math.Max(t, Math.Min((lo.z - o.z) / d.z, (hi.z - o.z) / d.z));
            return t;
        }
    }

    public sealed class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;

        private float WorldRadius
        {
            get
            {
                Vector3 s = transform.lossyScale;
                return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            }
        }

        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.one * (2f * WorldRadius));

        internal override float Intersect(Ray ray)
        {
            Vector3 oc = ray.origin - transform.TransformPoint(center);
            float r = WorldRadius;
            float b = Vector3.Dot(oc, ray.direction);
            float c = oc.sqrMagnitude - r * r;
            // As with boxes, an origin inside the sphere is a hit at 0 here, which Unity would not
            // report.
            if (c <= 0f) return 0f;
            float disc = b * b - c;
            if (disc < 0f || b > 0f) return -1f;
            return -b - (float)Math.Sqrt(disc);
        }
    }

    public sealed class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;

        /// <summary>
        /// Rotation is ignored here, so ray casts treat the box as axis-aligned, unlike Unity,
        /// which tests the rotated box.
        /// </summary>
        public override Bounds bounds => new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale));
    }

    public sealed class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public bool isKinematic { get; set; }

        private Vector3 Change(Vector3 force, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: return force / mass * Time.fixedDeltaTime;
                case ForceMode.Acceleration: return force * Time.fixedDeltaTime;
                case ForceMode.Impulse: return force / mass;
                default: return force;
            }
        }

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            // The velocity changes at once here, not during Unity's next physics step.
            if (!isKinematic) velocity += Change(force, mode);
        }

        public void AddRelativeForce(Vector3 force, ForceMode mode = ForceMode.Force) => AddForce(transform.rotation * force, mode);

        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (!isKinematic) angularVelocity += Change(transform.rotation * torque, mode);
        }
    }

    public class ContactPoint
    {
        public Vector3 point { get; internal set; }
    }

    public class Collision
    {
        public ContactPoint[] contacts { get; internal set; } = new ContactPoint[0];
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;

        // The nearest enabled, non-trigger collider on an active object of the masked layers along the ray.
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default;
            float best = float.PositiveInfinity;
            Collider.all.RemoveAll(c => c == null);
            foreach (Collider c in Collider.all)
            {
                // Triggers are always skipped here; Unity's ray casts hit triggers unless
                // Physics.queriesHitTriggers is turned off, and by default it is on.
                if (!c.enabled || c.isTrigger || !c.gameObject.activeInHierarchy || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                float d = c.Intersect(ray);
                if (d < 0f || d > maxDistance || d >= best) continue;
                best = d;
                // The normal is just the reversed ray, not the surface normal Unity reports.
                hitInfo = new RaycastHit { point = ray.GetPoint(d), distance = d, collider = c, normal = -ray.direction };
            }
            return hitInfo.collider != null;
        }
    }
}
