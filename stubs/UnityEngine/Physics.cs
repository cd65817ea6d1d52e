// Stand-in for the engine: plain physics. Colliders are world-aligned boxes at their object (rotation and scale
// ignored); bodies fall, take forces and drag, and rest on the top of solid colliders that have no body while the
// middle of their own collider, in x and z, is over that top, where friction slows them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }

    public enum CollisionDetectionMode { Discrete, Continuous }

    public class Rigidbody : Component
    {
        public float mass = 1, drag, angularDrag = 0.05f;
        public bool useGravity = true, isKinematic;
        public Vector3 velocity, angularVelocity;
        /// <summary>
        /// Neither field is read by the physics step in this stub, unlike Unity, where they smooth
        /// the drawn motion and catch fast bodies.
        /// </summary>
        public RigidbodyInterpolation interpolation;
        public CollisionDetectionMode collisionDetectionMode;
        [NonSerialized] internal Vector3 force, torque;

        public void AddForce(Vector3 value) { force += value; }

        public void AddTorque(Vector3 value) { torque += value; }
    }

    public abstract class Collider : Component
    {
        public bool isTrigger, enabled = true;

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody body = t.GetComponent<Rigidbody>();
                    if (body != null) return body;
                }
                return null;
            }
        }

        internal abstract Vector3 Offset { get; }
        internal abstract Vector3 Extents { get; }
        internal Vector3 Min { get { return transform.position + Offset - Extents; } }
        internal Vector3 Max { get { return transform.position + Offset + Extents; } }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;

        internal override Vector3 Offset { get { return center; } }
        internal override Vector3 Extents { get { return size / 2; } }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f, height = 2;

        internal override Vector3 Offset { get { return center; } }
        /// <summary>
        /// The capsule always stands along y here, with no direction setting as Unity has.
        /// </summary>
        internal override Vector3 Extents { get { return new Vector3(radius, Math.Max(height / 2, radius), radius); } }
    }

    public struct Ray
    {
        public Vector3 origin, direction;

        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction.normalized; }
    }

    public struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;

        public Rigidbody rigidbody { get { return collider == null ? null : collider.attachedRigidbody; } }
        public Transform transform { get { return rigidbody != null ? rigidbody.transform : collider == null ? null : collider.transform; } }
    }

    public static class Physics
    {
        /// <summary>
        /// Gravity is fixed in this stub, while Unity lets Physics.gravity be set.
        /// </summary>
        static readonly Vector3 gravity = new Vector3(0, -9.81f, 0);
        const float friction = 0.6f;
        static HashSet<KeyValuePair<Collider, Collider>> touching = new HashSet<KeyValuePair<Collider, Collider>>();

        static List<Collider> Colliders()
        {
            return EngineLoop.LiveObjects().SelectMany(o => o.components).OfType<Collider>().Where(c => c.enabled && c != null).ToList();
        }

        static bool Overlap(Collider a, Collider b)
        {
            Vector3 amin = a.Min, amax = a.Max, bmin = b.Min, bmax = b.Max;
            return amin.x < bmax.x && bmin.x < amax.x && amin.y < bmax.y && bmin.y < amax.y && amin.z < bmax.z && bmin.z < amax.z;
        }

        internal static void Step(float dt)
        {
            List<Collider> colliders = Colliders();
            // Each collider's body, found once a step: the parent chain is walked for every pair otherwise.
            var bodyOf = colliders.ToDictionary(c => c, c => c.attachedRigidbody);
            List<Collider> ground = colliders.Where(c => !c.isTrigger && bodyOf[c] == null).ToList();
            foreach (Rigidbody body in EngineLoop.LiveObjects().SelectMany(o => o.components).OfType<Rigidbody>().ToList())
            {
                if (!body.isKinematic && body != null)
                {
                    Vector3 acceleration = body.force / body.mass + (body.useGravity ? gravity : Vector3.zero);
                    body.velocity = (body.velocity + acceleration * dt) * Math.Max(0, 1 - body.drag * dt);
                    // Torque is divided by mass here; Unity uses the body's inertia tensor.
                    body.angularVelocity = (body.angularVelocity + body.torque / body.mass * dt) * Math.Max(0, 1 - body.angularDrag * dt);
                    body.transform.position += body.velocity * dt;
                    float turn = body.angularVelocity.magnitude;
                    if (turn > 0) body.transform.rotation = Quaternion.AngleAxis(turn * dt * Mathf.Rad2Deg, body.angularVelocity) * body.transform.rotation;
                    // A body whose collider sank into the upper half of a solid collider, with its middle in x and z over
                    // that collider's top, is set back onto the top; past an edge it slides off.
                    bool rests = false;
                    foreach (Collider own in colliders.Where(c => !c.isTrigger && bodyOf[c] == body))
                    {
                        foreach (Collider floor in ground)
                        {
                            Vector3 min = own.Min, max = own.Max, fmin = floor.Min, fmax = floor.Max;
                            Vector3 middle = (min + max) / 2;
                            if (fmin.x <= middle.x && middle.x <= fmax.x && fmin.z <= middle.z && middle.z <= fmax.z && min.y < fmax.y && min.y >= (fmin.y + fmax.y) / 2)
                            {
                                body.transform.position += new Vector3(0, fmax.y - min.y, 0);
                                if (body.velocity.y < 0) body.velocity = new Vector3(body.velocity.x, 0, body.velocity.z);
                                rests = true;
                            }
                        }
                    }
                    // A resting body's horizontal speed falls by the default friction, 0.6, times gravity, down to 0.
                    float slide = new Vector3(body.velocity.x, 0, body.velocity.z).magnitude;
                    if (rests && slide > 0)
                    {
                        float keep = Math.Max(0, 1 - friction * -gravity.y * dt / slide);
                        body.velocity = new Vector3(body.velocity.x * keep, body.velocity.y, body.velocity.z * keep);
                    }
                }
                body.force = body.torque = Vector3.zero;
            }
            var now = new HashSet<KeyValuePair<Collider, Collider>>();
            foreach (Collider trigger in colliders.Where(c => c.isTrigger))
            {
                foreach (Collider other in colliders.Where(c => bodyOf[c] != null && bodyOf[c] != bodyOf[trigger]))
                {
                    var pair = new KeyValuePair<Collider, Collider>(trigger, other);
                    if (!Overlap(trigger, other)) continue;
                    now.Add(pair);
                    if (touching.Contains(pair)) continue;
                    // Only the trigger's own object gets OnTriggerEnter, and no stay or exit
                    // message is sent; Unity also messages the other collider's object and sends
                    // OnTriggerStay and OnTriggerExit.
                    foreach (Component c in trigger.gameObject.components.ToList()) EngineLoop.Send(c, "OnTriggerEnter", other);
                }
            }
            touching = now;
        }

        internal static void Reset() { touching.Clear(); }

        static float Axis(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }

        public static bool Raycast(Ray ray, out RaycastHit hit) { return Raycast(ray.origin, ray.direction, out hit); }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hit)
        {
            hit = new RaycastHit();
            Vector3 d = direction.normalized;
            float best = float.MaxValue;
            // Triggers are never hit here, whereas Unity's default query setting lets raycasts hit
            // them.
            foreach (Collider c in Colliders().Where(c => !c.isTrigger))
            {
                Vector3 min = c.Min, max = c.Max;
                float near = 0, far = float.MaxValue;
                int face = -1;
                bool inside = true, miss = false;
                for (int i = 0; i < 3 && !miss; i++)
                {
                    float o = Axis(origin, i), dir = Axis(d, i), lo = Axis(min, i), hi = Axis(max, i);
                    inside &= o > lo && o < hi;
                    if (Math.Abs(dir) < 1e-8f)
                    {
                        miss = o < lo || o > hi;
                        continue;
                    }
                    float t1 = (lo - o) / dir, t2 = (hi - o) / dir;
                    if (Math.Min(t1, t2) > near)
                    {
                        near = Math.Min(t1, t2);
                        face = i;
                    }
                    far = Math.Min(far, Math.Max(t1, t2));
                    miss = near > far;
                }
                if (inside || miss || face < 0 || near >= best) continue;
                best = near;
                float sign = -Math.Sign(Axis(d, face));
                hit = new RaycastHit
                {
                    point = origin + d * near, distance = near, collider = c,
                    normal = new Vector3(face == 0 ? sign : 0, face == 1 ? sign : 0, face == 2 ? sign : 0)
                };
            }
            return hit.collider != null;
        }

        /// <summary>Whether a solid collider lies within the radius of the point, borders included; a negative radius finds nothing.</summary>
        public static bool CheckSphere(Vector3 position, float radius)
        {
            if (radius < 0) return false;
            // Triggers are skipped here too, unlike Unity's default, which counts them.
            foreach (Collider c in Colliders().Where(c => !c.isTrigger))
            {
                Vector3 min = c.Min, max = c.Max;
                var gap = new Vector3(Math.Max(Math.Max(min.x - position.x, position.x - max.x), 0),
                    Math.Max(Math.Max(min.y - position.y, position.y - max.y), 0), Math.Max(Math.Max(min.z - position.z, position.z - max.z), 0));
                if (gap.sqrMagnitude <= radius * radius) return true;
            }
            return false;
        }
    }
}
