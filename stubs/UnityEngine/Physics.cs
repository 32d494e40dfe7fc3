// Stand-in for UnityEngine's physics, kept plain: every collider is a sphere, the world is the ground plane y = 0,
// and a moving Rigidbody that meets a collider gets OnCollisionEnter.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        internal virtual float Radius => 0.5f;
        internal virtual Vector3 Center => transform.position;
        internal float WorldRadius { get { Vector3 s = transform.lossyScale; return Radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); } }
    }

    public class SphereCollider : Collider
    {
        public float radius = 0.5f;
        public Vector3 center;
        internal override float Radius => radius;
        internal override Vector3 Center => transform.TransformPoint(center);
    }

    public class BoxCollider : Collider
    {
        public Vector3 size = Vector3.one;
        public Vector3 center;
        internal override float Radius => Math.Max(size.x, Math.Max(size.y, size.z)) / 2f;
        internal override Vector3 Center => transform.TransformPoint(center);
    }

    public class CapsuleCollider : Collider
    {
        public float radius = 0.5f;
        public float height = 2f;
        internal override float Radius => Math.Max(radius, height / 2f);
    }

    // The ground: a plane through its transform's height.
    public class MeshCollider : Collider { }

    public class Rigidbody : Component
    {
        public Vector3 velocity;
        public float mass = 1f;
        public bool isKinematic;
        /// <summary>
        /// useGravity defaults to false here, while a new Unity Rigidbody has gravity on.
        /// </summary>
        public bool useGravity;
        public Vector3 position { get => transform.position; set => transform.position = value; }
    }

    public struct ContactPoint
    {
        public Vector3 point;
        public Vector3 normal;
    }

    public class Collision
    {
        public Collider collider;
        public ContactPoint[] contacts;
        public GameObject gameObject => collider.gameObject;
        public Transform transform => collider.transform;
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
        public float distance;
        public Collider collider;
        public Transform transform => collider ? collider.transform : null;
    }

    public static class Physics
    {
        public const int worldLayer = 11;
        static GameObject ground;
        static readonly HashSet<(Collider, Collider)> ignored = new HashSet<(Collider, Collider)>();
        static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        static Physics()
        {
            Host.physicsStep += Step;
        }

        static IEnumerable<Collider> Colliders(int layerMask, QueryTriggerInteraction q)
        {
            if (!ground)
            {
                ground = new GameObject("Ground") { layer = worldLayer };
                ground.AddComponent<MeshCollider>();
            }
            return Host.live.OfType<Collider>().Where(c => c && c.enabled && c.gameObject.inScene
                && (layerMask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && q == QueryTriggerInteraction.Ignore)).ToList();
        }

        // Distance along the ray to the collider grown by radius, or -1.
        static float Cast(Ray ray, float radius, Collider c, out Vector3 normal)
        {
            if (c is MeshCollider)
            {
                float h = c.transform.position.y + radius;
                normal = Vector3.up;
                if (ray.origin.y < h) return ray.direction.y < 0 ? 0f : -1f;
                return ray.direction.y < 0 ? (ray.origin.y - h) / -ray.direction.y : -1f;
            }
            float r = c.WorldRadius + radius;
            Vector3 m = ray.origin - c.Center;
            float b = Vector3.Dot(m, ray.direction), cc = m.sqrMagnitude - r * r;
            normal = m.normalized;
            // A ray that starts inside the grown sphere hits at distance 0, even with radius 0,
            // whereas Unity's Raycast does not report a collider that contains its origin.
            if (cc <= 0) return 0f;
            if (b > 0) return -1f;
            float disc = b * b - cc;
            if (disc < 0) return -1f;
            float t = -b - (float)Math.Sqrt(disc);
            normal = (ray.GetPoint(t) - c.Center).normalized;
            return t;
        }

        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            List<RaycastHit> hits = new List<RaycastHit>();
            foreach (Collider c in Colliders(layerMask, q))
            {
                float t = Cast(ray, radius, c, out Vector3 normal);
                if (t >= 0 && t <= maxDistance) hits.Add(new RaycastHit { collider = c, distance = t, normal = normal, point = ray.GetPoint(t) - normal * radius });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => SphereCastAll(ray, 0f, maxDistance, layerMask, q);

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit[] hits = SphereCastAll(ray, radius, maxDistance, layerMask, q);
            hitInfo = hits.FirstOrDefault();
            return hits.Length > 0;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) => SphereCast(ray, 0f, out hitInfo, maxDistance, layerMask, q);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Colliders(layerMask, q).Where(c => c is MeshCollider ? position.y - radius <= c.transform.position.y : Vector3.Distance(c.Center, position) <= c.WorldRadius + radius).ToArray();

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal) =>
            Colliders(layerMask, q).Where(c =>
            {
                // The ground is never returned by OverlapBox, while Unity reports any collider the
                // box touches.
                if (c is MeshCollider) return false;
                Vector3 l = Quaternion.Inverse(orientation) * (c.Center - center);
                Vector3 nearest = new Vector3(Mathf.Clamp(l.x, -halfExtents.x, halfExtents.x), Mathf.Clamp(l.y, -halfExtents.y, halfExtents.y), Mathf.Clamp(l.z, -halfExtents.z, halfExtents.z));
                return Vector3.Distance(nearest, l) <= c.WorldRadius;
            }).ToArray();

        public static void IgnoreCollision(Collider a, Collider b, bool ignore = true)
        {
            if (ignore) { ignored.Add((a, b)); ignored.Add((b, a)); }
            else { ignored.Remove((a, b)); ignored.Remove((b, a)); }
        }

        // Moves each Rigidbody by its velocity and sends OnCollisionEnter on the first contact with another collider (moving bodies pass through each other).
        static void Step()
        {
            foreach (Rigidbody rb in Host.live.OfType<Rigidbody>().Where(r => r && !r.isKinematic && r.gameObject.inScene).ToList())
            {
                Collider own = rb.GetComponent<Collider>();
                if (rb.useGravity) rb.velocity += Vector3.down * 9.81f * Time.fixedDeltaTime;
                Vector3 move = rb.velocity * Time.fixedDeltaTime;
                if (!own || own.isTrigger)
                {
                    rb.position += move;
                    continue;
                }
                Transform root = rb.transform.root;
                RaycastHit[] hits = SphereCastAll(new Ray(own.Center, move), own.WorldRadius, move.magnitude, ~0, QueryTriggerInteraction.Ignore)
                    .Where(h => h.collider.transform.root != root && !ignored.Contains((own, h.collider)) && !(h.collider.attachedRigidbody is Rigidbody other && !other.isKinematic)).ToArray();
                foreach (var key in touching.Where(k => k.Item1 == own && !hits.Any(h => h.collider == k.Item2)).ToList()) touching.Remove(key);
                RaycastHit hit = hits.FirstOrDefault(h => !touching.Contains((own, h.collider)));
                rb.position += move.normalized * (hit.collider ? hit.distance : move.magnitude);
                if (!hit.collider) continue;
                touching.Add((own, hit.collider));
                // Only the moving body's object gets the message and its velocity is left as it
                // was, whereas Unity also notifies the other collider's object and resolves the
                // contact.
                rb.gameObject.SendMessage("OnCollisionEnter", new Collision { collider = hit.collider, contacts = new[] { new ContactPoint { point = hit.point, normal = hit.normal } } });
            }
        }
    }
}
