// Stand-in for the Unity engine: physics. Colliders are world-space axis-aligned boxes; queries (Raycast,
// Linecast, SphereCastAll, OverlapSphere) test them; Physics.Simulate integrates rigidbodies, pushes them out of
// solid colliders and sends OnCollision*/OnTrigger* messages. Also layers (LayerMask) and the 2D body data that
// SmoothSync reads.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public struct LayerMask
    {
        // Built-in layers plus the project's own (as GameLayer numbers them); unnamed layers are "".
        private static readonly string[] names = Enumerable.Range(0, 32).Select(i => i switch
        {
            0 => "Default", 1 => "TransparentFX", 2 => "Ignore Raycast", 4 => "Water", 5 => "UI",
            8 => "LocalPlayer", 9 => "RemotePlayer", 10 => "PlayerCollider", 11 => "LocalWeapon", 12 => "Ground",
            _ => "",
        }).ToArray();

        private int m_Mask;

        public int value { get { return m_Mask; } set { m_Mask = value; } }

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }

        public static int NameToLayer(string layerName)
        {
            return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(names, layerName);
        }

        public static string LayerToName(int layer) { return layer >= 0 && layer < 32 ? names[layer] : ""; }
    }

    public class Collider : Component
    {
        private bool m_Enabled = true;
        private bool m_IsTrigger;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }
        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
        /// <summary>World-space axis-aligned box around the collider.</summary>
        public Bounds bounds { get { return WorldBounds(); } }

        internal virtual Bounds WorldBounds() { return new Bounds(transform.position, Vector3.zero); }
    }

    public class BoxCollider : Collider
    {
        private Vector3 m_Center = Vector3.zero;
        private Vector3 m_Size = Vector3.one;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        internal override Bounds WorldBounds()
        {
            // The box around the turned and scaled box.
            Quaternion r = transform.rotation;
            Vector3 half = Vector3.Scale(m_Size, transform.lossyScale) * 0.5f;
            Vector3 extents = Physics.Abs(r * new Vector3(half.x, 0f, 0f)) + Physics.Abs(r * new Vector3(0f, half.y, 0f)) + Physics.Abs(r * new Vector3(0f, 0f, half.z));
            return new Bounds(transform.TransformPoint(m_Center), extents * 2f);
        }
    }

    public class SphereCollider : Collider
    {
        private Vector3 m_Center = Vector3.zero;
        private float m_Radius = 0.5f;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        internal override Bounds WorldBounds()
        {
            Vector3 s = transform.lossyScale;
            float r = m_Radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            return new Bounds(transform.TransformPoint(m_Center), Vector3.one * (2f * r));
        }
    }

    public class CapsuleCollider : Collider
    {
        private Vector3 m_Center = Vector3.zero;
        private float m_Radius = 0.5f;
        private float m_Height = 2f;
        private int m_Direction = 1;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }
        public float height { get { return m_Height; } set { m_Height = value; } }
        /// <summary>Axis of the capsule: 0 x, 1 y, 2 z.</summary>
        public int direction { get { return m_Direction; } set { m_Direction = value; } }

        internal override Bounds WorldBounds()
        {
            Vector3 s = transform.lossyScale;
            Vector3 axis = Physics.Unit(m_Direction);
            float along = Mathf.Abs(Physics.Axis(s, m_Direction));
            float across = Mathf.Max(Mathf.Abs(Physics.Axis(s, (m_Direction + 1) % 3)), Mathf.Abs(Physics.Axis(s, (m_Direction + 2) % 3)));
            float r = m_Radius * across;
            float half = Mathf.Max(m_Height * along * 0.5f - r, 0f);
            Vector3 c = transform.TransformPoint(m_Center);
            Vector3 end = transform.TransformDirection(axis) * half;
            var b = new Bounds(c, Vector3.one * (2f * r));
            b.SetMinMax(Vector3.Min(c + end, c - end) - Vector3.one * r, Vector3.Max(c + end, c - end) + Vector3.one * r);
            return b;
        }
    }

    public class Rigidbody : Component
    {
        private Vector3 m_Velocity;
        private Vector3 m_AngularVelocity;
        private float m_Mass = 1f;
        private bool m_UseGravity = true;
        private bool m_IsKinematic;
        private float m_MaxAngularVelocity = 7f;
        // Forces wait for the next physics step, as in the engine.
        private Vector3 m_Acceleration;
        private Vector3 m_VelocityChange;
        private Vector3 m_AngularAcceleration;

        public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        public Vector3 angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; } }
        public float mass { get { return m_Mass; } set { m_Mass = Mathf.Max(value, 1e-7f); } }
        public bool useGravity { get { return m_UseGravity; } set { m_UseGravity = value; } }
        public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }
        public float maxAngularVelocity { get { return m_MaxAngularVelocity; } set { m_MaxAngularVelocity = value; } }
        /// <summary>
        /// Setting position or rotation moves the transform at once here; in Unity, setting
        /// Rigidbody.position or rotation updates the transform only after the next physics step.
        /// </summary>
        public Vector3 position { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

        /// <summary>Centre of the body's colliders, or its position when it has none.</summary>
        public Vector3 worldCenterOfMass
        {
            get
            {
                Collider[] own = GetComponentsInChildren<Collider>().Where(c => c.enabled && c.attachedRigidbody == this).ToArray();
                if (own.Length == 0)
                    return transform.position;
                Bounds b = own[0].bounds;
                foreach (Collider c in own)
                    b.Encapsulate(c.bounds);
                return b.center;
            }
        }

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }

        public void AddForce(Vector3 force, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: m_Acceleration += force / m_Mass; break;
                case ForceMode.Acceleration: m_Acceleration += force; break;
                case ForceMode.Impulse: m_VelocityChange += force / m_Mass; break;
                case ForceMode.VelocityChange: m_VelocityChange += force; break;
            }
        }

        /// <summary>Torque in local axes; the body's inertia is taken as its mass.</summary>
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            Vector3 t = rotation * torque;
            switch (mode)
            {
                case ForceMode.Force: m_AngularAcceleration += t / m_Mass; break;
                case ForceMode.Acceleration: m_AngularAcceleration += t; break;
                case ForceMode.Impulse: m_AngularVelocity += t / m_Mass; break;
                case ForceMode.VelocityChange: m_AngularVelocity += t; break;
            }
        }

        /// <summary>A force away from the explosion, falling off linearly to zero at explosionRadius.</summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius)
        {
            Vector3 away = worldCenterOfMass - explosionPosition;
            float distance = away.magnitude;
            if (explosionRadius > 0f && distance > explosionRadius)
                return;
            float falloff = explosionRadius > 0f ? 1f - distance / explosionRadius : 1f;
            AddForce((distance > 0f ? away / distance : Vector3.up) * (explosionForce * falloff));
        }

        /// <summary>Applies the waiting forces and gravity and turns the body; false for kinematic bodies.</summary>
        internal bool Integrate(float dt)
        {
            Vector3 acceleration = m_Acceleration, change = m_VelocityChange, angular = m_AngularAcceleration;
            m_Acceleration = m_VelocityChange = m_AngularAcceleration = Vector3.zero;
            if (m_IsKinematic)
                return false;
            m_Velocity += change + (acceleration + (m_UseGravity ? Physics.gravity : Vector3.zero)) * dt;
            // No drag is applied, so velocity and angular velocity stay until something changes
            // them; in Unity, angular drag defaults to 0.05 and slows a spinning body every step.
            m_AngularVelocity += angular * dt;
            if (m_AngularVelocity.magnitude > m_MaxAngularVelocity)
                m_AngularVelocity = m_AngularVelocity.normalized * m_MaxAngularVelocity;
            float speed = m_AngularVelocity.magnitude;
            if (speed > 0f)
                rotation = Quaternion.AngleAxis(speed * dt * Mathf.Rad2Deg, m_AngularVelocity / speed) * rotation;
            return true;
        }
    }

    /// <summary>Data only: nothing in the game simulates 2D bodies.</summary>
    public class Rigidbody2D : Component
    {
        private Vector2 m_Velocity;
        private float m_AngularVelocity;

        public Vector2 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        public float angularVelocity { get { return m_AngularVelocity; } set { m_AngularVelocity = value; } }
        public Vector2 position { get { return transform.position; } set { transform.position = new Vector3(value.x, value.y, transform.position.z); } }
        public float rotation { get { return transform.eulerAngles.z; } set { transform.rotation = Quaternion.Euler(0f, 0f, value); } }
    }

    public struct ContactPoint
    {
        private Vector3 m_Point;
        private Vector3 m_Normal;

        internal ContactPoint(Vector3 point, Vector3 normal)
        {
            m_Point = point;
            m_Normal = normal;
        }

        public Vector3 point { get { return m_Point; } }
        /// <summary>Points away from the other collider, towards the one receiving the message.</summary>
        public Vector3 normal { get { return m_Normal; } }
    }

    public class Collision
    {
        private readonly Collider m_Collider;
        private readonly ContactPoint[] m_Contacts;

        internal Collision(Collider other, ContactPoint[] contacts)
        {
            m_Collider = other;
            m_Contacts = contacts;
        }

        public Collider collider { get { return m_Collider; } }
        public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
        public Transform transform { get { return rigidbody != null ? rigidbody.transform : m_Collider.transform; } }
        public GameObject gameObject { get { return rigidbody != null ? rigidbody.gameObject : m_Collider.gameObject; } }
        public ContactPoint[] contacts { get { return m_Contacts; } }
    }

    public struct RaycastHit
    {
        private Vector3 m_Point;
        private Vector3 m_Normal;
        private float m_Distance;
        private Collider m_Collider;

        internal RaycastHit(Collider collider, Vector3 point, Vector3 normal, float distance)
        {
            m_Collider = collider;
            m_Point = point;
            m_Normal = normal;
            m_Distance = distance;
        }

        public Vector3 point { get { return m_Point; } set { m_Point = value; } }
        public Vector3 normal { get { return m_Normal; } set { m_Normal = value; } }
        public float distance { get { return m_Distance; } set { m_Distance = value; } }
        public Collider collider { get { return m_Collider; } }
        public Rigidbody rigidbody { get { return m_Collider != null ? m_Collider.attachedRigidbody : null; } }
        public Transform transform
        {
            get
            {
                Rigidbody body = rigidbody;
                return body != null ? body.transform : m_Collider != null ? m_Collider.transform : null;
            }
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        /// <summary>Solid colliders closer than this count as touching (the engine's default contact offset).</summary>
        private const float ContactOffset = 0.01f;

        private static readonly HashSet<(int, int)> ignored = new HashSet<(int, int)>();
        private static Dictionary<(int, int), Contact> touching = new Dictionary<(int, int), Contact>();

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        private sealed class Contact
        {
            public Collider a;
            public Collider b;
            public bool trigger;
            public Vector3 point;
            /// <summary>From b towards a.</summary>
            public Vector3 normal;
        }

        internal static void ResetState()
        {
            ignored.Clear();
            touching.Clear();
            gravity = new Vector3(0f, -9.81f, 0f);
        }

        /// <summary>
        /// A pair stays ignored here even after either collider is disabled or its object is
        /// deactivated; in that case Unity forgets the setting, and the pair must be ignored again.
        /// </summary>
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore)
                ignored.Add(Key(collider1, collider2));
            else
                ignored.Remove(Key(collider1, collider2));
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = new RaycastHit();
            bool found = false;
            Vector3 dir = direction.normalized;
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
            {
                // Every collider is tested by its world axis-aligned bounds, so spheres, capsules
                // and turned boxes are hit as boxes, whereas Unity tests each collider's true
                // shape. SphereCastAll and OverlapSphere work the same way here.
                if (RayBox(origin, dir, c.bounds, out float t, out Vector3 normal) && t <= maxDistance && (!found || t < hitInfo.distance))
                {
                    hitInfo = new RaycastHit(c, origin + dir * t, normal, t);
                    found = true;
                }
            }
            return found;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Vector3 line = end - start;
            return Raycast(start, line, out _, line.magnitude, layerMask, queryTriggerInteraction);
        }

        /// <summary>Hits nearest first. Colliders the sphere starts in have distance 0, point zero and the normal against the ray.</summary>
        public static RaycastHit[] SphereCastAll(Ray ray, float radius, float maxDistance = Mathf.Infinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = new List<RaycastHit>();
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
            {
                Bounds b = c.bounds;
                b.Expand(2f * radius);
                if (b.Contains(ray.origin))
                    hits.Add(new RaycastHit(c, Vector3.zero, -ray.direction, 0f));
                else if (RayBox(ray.origin, ray.direction, b, out float t, out Vector3 normal) && t <= maxDistance)
                    hits.Add(new RaycastHit(c, ray.GetPoint(t) - normal * radius, normal, t));
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Candidates(layerMask, queryTriggerInteraction).Where(c => c.bounds.SqrDistance(position) <= radius * radius).ToArray();
        }

        /// <summary>
        /// One physics step: moves every non-kinematic body by its velocity (in small enough sub-steps), pushes it out of
        /// solid colliders of other bodies and the level (with friction), then sends the collision and trigger messages.
        /// </summary>
        public static void Simulate(float step)
        {
            if (step <= 0f)
                return;
            List<Collider> colliders = Object.FindObjectsOfType<Collider>().Where(c => c.enabled).ToList();
            var bodyOf = new Dictionary<Collider, Rigidbody>(ReferenceEqualityComparer.Instance);
            var boundsOf = new Dictionary<Collider, Bounds>(ReferenceEqualityComparer.Instance);
            foreach (Collider c in colliders)
            {
                bodyOf[c] = c.attachedRigidbody;
                boundsOf[c] = c.bounds;
            }
            foreach (Rigidbody body in Object.FindObjectsOfType<Rigidbody>())
                if (body.Integrate(step))
                    Move(body, step, colliders, bodyOf, boundsOf);
            RaiseMessages(colliders, bodyOf, boundsOf);
        }

        private static void Move(Rigidbody body, float dt, List<Collider> colliders, Dictionary<Collider, Rigidbody> bodyOf, Dictionary<Collider, Bounds> boundsOf)
        {
            List<Collider> own = colliders.Where(c => bodyOf[c] == body).ToList();
            foreach (Collider c in own)
                boundsOf[c] = c.bounds; // the body may have turned
            List<Collider> solid = own.Where(c => !c.isTrigger).ToList();
            List<Collider> others = colliders.Where(c => !c.isTrigger && bodyOf[c] != body).ToList();

            // Each sub-step moves at most half the body's thinnest size, so it cannot pass through a wall.
            float thinnest = solid.Count == 0 ? float.PositiveInfinity : solid.Min(c => MinAxis(boundsOf[c].extents));
            int steps = Mathf.Clamp(Mathf.CeilToInt((body.velocity * dt).magnitude / Mathf.Max(thinnest, 0.01f)), 1, 64);
            Vector3 offset = Vector3.zero;
            for (int s = 0; s < steps; s++)
            {
                offset += body.velocity * (dt / steps);
                for (int pass = 0; pass < 4; pass++)
                {
                    bool pushed = false;
                    foreach (Collider c in solid)
                    {
                        foreach (Collider o in others)
                        {
                            if (!Penetration(Shift(boundsOf[c], offset), boundsOf[o], out Vector3 push) || ignored.Contains(Key(c, o)))
                                continue;
                            // Only this body moves and slows down. The other collider's body keeps
                            // its place and velocity even when it is dynamic, and contacts never
                            // make a body spin. Unity's solver shares the response between two
                            // dynamic bodies and also turns them.
                            offset += push;
                            pushed = true;
                            Vector3 n = push.normalized;
                            float into = Vector3.Dot(body.velocity, n);
                            // Plain friction: the speed along the surface drops by as much as the speed into it stopped.
                            if (into < 0f)
                                body.velocity = Vector3.MoveTowards(body.velocity - n * into, Vector3.zero, -into);
                        }
                    }
                    if (!pushed)
                        break;
                }
            }
            body.position += offset;
            foreach (Collider c in own)
                boundsOf[c] = Shift(boundsOf[c], offset);
        }

        private static void RaiseMessages(List<Collider> colliders, Dictionary<Collider, Rigidbody> bodyOf, Dictionary<Collider, Bounds> boundsOf)
        {
            var now = new Dictionary<(int, int), Contact>();
            // Only pairs with a body on at least one side; level against level never meets.
            foreach (Collider x in colliders.Where(c => bodyOf[c] != null).ToList())
            {
                Rigidbody rx = bodyOf[x];
                foreach (Collider y in colliders)
                {
                    Rigidbody ry = bodyOf[y];
                    // Parts of one body never meet; a pair of two bodies is taken once.
                    if (rx == ry || ry != null && x.GetInstanceID() > y.GetInstanceID())
                        continue;
                    bool trigger = x.isTrigger || y.isTrigger;
                    if (!trigger && rx.isKinematic && (ry == null || ry.isKinematic))
                        continue;
                    Collider a = x.GetInstanceID() < y.GetInstanceID() ? x : y, b = a == x ? y : x;
                    if (Touching(boundsOf[a], boundsOf[b], trigger ? 0f : ContactOffset, out Vector3 point, out Vector3 normal)
                        && !ignored.Contains(Key(a, b)))
                        now[Key(a, b)] = new Contact { a = a, b = b, trigger = trigger, point = point, normal = normal };
                }
            }
            Dictionary<(int, int), Contact> before = touching;
            touching = now;
            foreach (var pair in now)
                Send(pair.Value, before.ContainsKey(pair.Key) ? "Stay" : "Enter");
            // A pair ends with an exit message only when both colliders are still there and apart.
            var live = new HashSet<Collider>(colliders, ReferenceEqualityComparer.Instance);
            foreach (var pair in before)
                if (!now.ContainsKey(pair.Key) && live.Contains(pair.Value.a) && live.Contains(pair.Value.b) && pair.Value.a && pair.Value.b)
                    Send(pair.Value, "Exit");
        }

        private static void Send(Contact contact, string phase)
        {
            Collider a = contact.a, b = contact.b;
            if (contact.trigger)
            {
                // Triggers tell both colliders' objects and the objects of their bodies.
                SendTrigger(a, b, "OnTrigger" + phase);
                SendTrigger(b, a, "OnTrigger" + phase);
            }
            else
            {
                // Collisions tell each side's body object (or the collider's object without a body).
                bool exit = phase == "Exit";
                SendCollision(a, new Collision(b, exit ? new ContactPoint[0] : new[] { new ContactPoint(contact.point, contact.normal) }), "OnCollision" + phase);
                SendCollision(b, new Collision(a, exit ? new ContactPoint[0] : new[] { new ContactPoint(contact.point, -contact.normal) }), "OnCollision" + phase);
            }
        }

        private static void SendTrigger(Collider self, Collider other, string message)
        {
            if (!self || !other)
                return;
            GameObject go = self.gameObject;
            go.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
            Rigidbody body = self.attachedRigidbody;
            if (body && body.gameObject != go && self && other)
                body.gameObject.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
        }

        private static void SendCollision(Collider self, Collision collision, string message)
        {
            if (!self || !collision.collider)
                return;
            Rigidbody body = self.attachedRigidbody;
            (body ? body.gameObject : self.gameObject).SendMessage(message, collision, SendMessageOptions.DontRequireReceiver);
        }

        private static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction query)
        {
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
                if (c.enabled && (layerMask & (1 << c.gameObject.layer)) != 0 && !(c.isTrigger && query == QueryTriggerInteraction.Ignore))
                    yield return c;
        }

        /// <summary>Entry distance and face normal of a ray with unit direction; a box around the origin is not hit (as in the engine).</summary>
        private static bool RayBox(Vector3 origin, Vector3 dir, Bounds box, out float distance, out Vector3 normal)
        {
            distance = 0f;
            normal = Vector3.zero;
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                float o = Axis(origin, i), d = Axis(dir, i), lo = Axis(box.min, i), hi = Axis(box.max, i);
                if (Mathf.Abs(d) < 1e-8f)
                {
                    if (o < lo || o > hi)
                        return false;
                    continue;
                }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                if (t1 > t2)
                    (t1, t2) = (t2, t1);
                if (t1 > near)
                {
                    near = t1;
                    normal = Unit(i) * (d > 0f ? -1f : 1f);
                }
                far = Mathf.Min(far, t2);
                if (near > far)
                    return false;
            }
            if (near < 0f)
                return false;
            distance = near;
            return true;
        }

        /// <summary>The shortest move that takes a out of b, when they overlap.</summary>
        private static bool Penetration(Bounds a, Bounds b, out Vector3 push)
        {
            push = Vector3.zero;
            Vector3 overlap = Vector3.Min(a.max, b.max) - Vector3.Max(a.min, b.min);
            float least = MinAxis(overlap);
            if (least <= 1e-5f)
                return false;
            int axis = overlap.x == least ? 0 : overlap.y == least ? 1 : 2;
            push = Unit(axis) * (Axis(a.center, axis) >= Axis(b.center, axis) ? least : -least);
            return true;
        }

        /// <summary>Overlap (or a gap below margin) with the middle of the shared region and the normal from b to a.</summary>
        private static bool Touching(Bounds a, Bounds b, float margin, out Vector3 point, out Vector3 normal)
        {
            point = normal = Vector3.zero;
            Vector3 lo = Vector3.Max(a.min, b.min), hi = Vector3.Min(a.max, b.max), overlap = hi - lo;
            if (MinAxis(overlap) <= (margin > 0f ? -margin : 0f))
                return false;
            int axis = overlap.x <= overlap.y && overlap.x <= overlap.z ? 0 : overlap.y <= overlap.z ? 1 : 2;
            point = (lo + hi) * 0.5f;
            normal = Unit(axis) * (Axis(a.center, axis) >= Axis(b.center, axis) ? 1f : -1f);
            return true;
        }

        private static Bounds Shift(Bounds b, Vector3 offset) { return new Bounds(b.center + offset, b.size); }

        private static float MinAxis(Vector3 v) { return Mathf.Min(v.x, Mathf.Min(v.y, v.z)); }

        private static (int, int) Key(Collider a, Collider b)
        {
            int x = a.GetInstanceID(), y = b.GetInstanceID();
            return x < y ? (x, y) : (y, x);
        }

        internal static Vector3 Abs(Vector3 v) { return new Vector3(Mathf.Abs(v.x), Mathf.Abs(v.y), Mathf.Abs(v.z)); }

        internal static float Axis(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }

        internal static Vector3 Unit(int i) { return i == 0 ? Vector3.right : i == 1 ? Vector3.up : Vector3.forward; }
    }
}
