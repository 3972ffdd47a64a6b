// Stand-in for the Unity engine: plain 2D physics. Box colliders are axis-aligned boxes (the
// object's rotation is ignored); gravity pulls bodies, a falling body comes to rest on top of a
// solid collider, and triggers send OnTriggerEnter2D/OnTriggerExit2D. Joints only hold their
// values; there are no rotation dynamics. Own code, written from the game's callers.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public bool isTrigger;

        /// <summary>The body this collider moves with: its own object's or an ancestor's.</summary>
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody2D body = t.gameObject.GetComponent<Rigidbody2D>();
                    if (body) return body;
                }
                return null;
            }
        }

        internal virtual bool GetBox(out Vector2 min, out Vector2 max) { min = max = Vector2.zero; return false; }

        internal bool Live { get { return enabled && !destroyed && Engine.InScene(gameObject) && gameObject.activeInHierarchy; } }

        public bool OverlapPoint(Vector2 point)
        {
            return Live && GetBox(out Vector2 min, out Vector2 max)
                && point.x >= min.x && point.x <= max.x && point.y >= min.y && point.y <= max.y;
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        public Vector2 offset;

        internal override bool GetBox(out Vector2 min, out Vector2 max)
        {
            Vector3 scale = transform.lossyScale;
            Vector2 centre = transform.TransformPoint(offset);
            Vector2 half = new Vector2(Mathf.Abs(size.x * scale.x), Mathf.Abs(size.y * scale.y)) / 2;
            min = centre - half;
            max = centre + half;
            return true;
        }
    }

    public class Rigidbody2D : Component
    {
        public Vector2 velocity;
        public float mass = 1;
        public float gravityScale = 1;
        public Vector2 centerOfMass;
        public bool fixedAngle;
        [NonSerialized] internal Vector2 force;

        /// <summary>The force acts over the next fixed step.</summary>
        public void AddForce(Vector2 f) { force += f; }
    }

    public struct JointMotor2D
    {
        public float motorSpeed;
        public float maxMotorTorque;
    }

    public class HingeJoint2D : Behaviour
    {
        public JointMotor2D motor;
        public bool useMotor;
        /// <summary>There are no rotation dynamics: the joint turns at its motor's speed while the motor is on.</summary>
        public float jointSpeed { get { return useMotor ? motor.motorSpeed : 0; } }
    }

    public class WheelJoint2D : HingeJoint2D { }

    /// <summary>
    /// Unlike Unity's material, this one has no friction or bounciness.
    /// </summary>
    public class PhysicsMaterial2D : Object { }

    /// <summary>
    /// Only the other game object is held, while Unity's Collision2D also gives the colliders,
    /// contact points and relative velocity.
    /// </summary>
    public class Collision2D
    {
        public GameObject gameObject;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public float distance;
        public Transform transform { get { return collider ? collider.transform : null; } }
    }

    public static class Physics2D
    {
        public static Vector2 gravity = new Vector2(0, -9.81f);
        public const int DefaultRaycastLayers = ~(1 << 2);

        static HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        internal static void Reset()
        {
            touching = new HashSet<(Collider2D, Collider2D)>();
            gravity = new Vector2(0, -9.81f);
        }

        static bool Overlap(Vector2 aMin, Vector2 aMax, Vector2 bMin, Vector2 bMax)
        {
            return aMin.x < bMax.x && aMax.x > bMin.x && aMin.y < bMax.y && aMax.y > bMin.y;
        }

        static float Area(Collider2D c)
        {
            c.GetBox(out Vector2 min, out Vector2 max);
            return (max.x - min.x) * (max.y - min.y);
        }

        /// <summary>
        /// The nearest collider on the mask that the ray meets within distance; a zero direction
        /// tests the origin itself. A ray that starts inside a collider hits it at distance 0.
        /// Among equally near colliders the smallest wins. No hit gives an empty result.
        /// </summary>
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit2D best = new RaycastHit2D();
            float bestArea = 0;
            float length = direction.magnitude;
            Vector2 dir = length > 0 ? direction / length : Vector2.zero;
            foreach (Collider2D c in Engine.Live<Collider2D>())
            {
                if (!c.Live || (layerMask & (1 << c.gameObject.layer)) == 0 || !c.GetBox(out Vector2 min, out Vector2 max)) continue;
                float enter = 0, exit = distance;
                if (!Slab(origin.x, dir.x, min.x, max.x, ref enter, ref exit) || !Slab(origin.y, dir.y, min.y, max.y, ref enter, ref exit)) continue;
                float area = Area(c);
                if (best.collider == null || enter < best.distance - 1e-6f || (enter < best.distance + 1e-6f && area < bestArea))
                {
                    best = new RaycastHit2D { collider = c, distance = enter, point = origin + dir * enter };
                    bestArea = area;
                }
            }
            return best;
        }

        static bool Slab(float o, float d, float min, float max, ref float enter, ref float exit)
        {
            if (Mathf.Abs(d) < 1e-9f) return o >= min && o <= max;
            float t1 = (min - o) / d, t2 = (max - o) / d;
            if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
            enter = Mathf.Max(enter, t1);
            exit = Mathf.Min(exit, t2);
            return enter <= exit;
        }

        /// <summary>One fixed step: forces and gravity, landing on solid colliders, then trigger messages.</summary>
        internal static void Simulate(float dt)
        {
            var colliders = new List<Collider2D>();
            foreach (Collider2D c in Engine.Live<Collider2D>()) if (c.Live) colliders.Add(c);
            var bodyOf = new Dictionary<Collider2D, Rigidbody2D>();
            foreach (Collider2D c in colliders) bodyOf[c] = c.attachedRigidbody;

            foreach (Rigidbody2D body in Engine.Live<Rigidbody2D>())
            {
                if (!body.gameObject.activeInHierarchy) { body.force = Vector2.zero; continue; }
                body.velocity += (gravity * body.gravityScale + body.force / body.mass) * dt;
                body.force = Vector2.zero;
                Transform t = body.transform;
                float oldBottom = Bottom(body, colliders, bodyOf);
                Vector3 p = t.position;
                t.position = new Vector3(p.x + body.velocity.x * dt, p.y + body.velocity.y * dt, p.z);
                // Rising bodies and all sideways motion are not checked against solid colliders,
                // so a body can pass through walls and ceilings, where Unity would stop it.
                if (body.velocity.y > 0 || float.IsInfinity(oldBottom)) continue;
                float newBottom = Bottom(body, colliders, bodyOf), land = float.NegativeInfinity;
                foreach (Collider2D c in colliders)
                {
                    // Colliders that move with a body are skipped as ground, so bodies never land
                    // on one another, unlike Unity, where two dynamic bodies collide.
                    if (c.isTrigger || bodyOf[c] != null) continue;
                    c.GetBox(out Vector2 min, out Vector2 max);
                    if (max.y <= oldBottom + 1e-4f && max.y > newBottom && max.y > land && Across(body, colliders, bodyOf, min.x, max.x))
                        land = max.y;
                }
                if (!float.IsNegativeInfinity(land))
                {
                    p = t.position;
                    t.position = new Vector3(p.x, p.y + land - newBottom, p.z);
                    body.velocity = new Vector2(body.velocity.x, 0);
                }
            }
            Triggers(colliders, bodyOf);
        }

        static float Bottom(Rigidbody2D body, List<Collider2D> colliders, Dictionary<Collider2D, Rigidbody2D> bodyOf)
        {
            float bottom = float.PositiveInfinity;
            foreach (Collider2D c in colliders)
                if (bodyOf[c] == body && !c.isTrigger && c.GetBox(out Vector2 min, out Vector2 max)) bottom = Mathf.Min(bottom, min.y);
            return bottom;
        }

        static bool Across(Rigidbody2D body, List<Collider2D> colliders, Dictionary<Collider2D, Rigidbody2D> bodyOf, float left, float right)
        {
            foreach (Collider2D c in colliders)
                if (bodyOf[c] == body && !c.isTrigger && c.GetBox(out Vector2 min, out Vector2 max) && min.x < right && max.x > left) return true;
            return false;
        }

        static void Triggers(List<Collider2D> colliders, Dictionary<Collider2D, Rigidbody2D> bodyOf)
        {
            var now = new HashSet<(Collider2D, Collider2D)>();
            foreach (Collider2D a in colliders)
            {
                if (bodyOf[a] == null) continue;
                a.GetBox(out Vector2 aMin, out Vector2 aMax);
                foreach (Collider2D b in colliders)
                {
                    if (a == b || !(a.isTrigger || b.isTrigger) || bodyOf[a] == bodyOf[b]) continue;
                    if (bodyOf[b] != null && a.GetInstanceID() > b.GetInstanceID()) continue;
                    b.GetBox(out Vector2 bMin, out Vector2 bMax);
                    if (Overlap(aMin, aMax, bMin, bMax)) now.Add((a, b));
                }
            }
            var previous = touching;
            touching = now;
            foreach (var pair in now) if (!previous.Contains(pair)) Notify(pair, "OnTriggerEnter2D");
            foreach (var pair in previous) if (!now.Contains(pair)) Notify(pair, "OnTriggerExit2D");
        }

        static void Notify((Collider2D a, Collider2D b) pair, string message)
        {
            Tell(pair.a, pair.b, message);
            Tell(pair.b, pair.a, message);
        }

        static void Tell(Collider2D self, Collider2D other, string message)
        {
            if (!self || !other) return;
            Engine.SendToObject(self.gameObject, message, other);
            Rigidbody2D body = self.attachedRigidbody;
            if (body && body.gameObject != self.gameObject) Engine.SendToObject(body.gameObject, message, other);
        }
    }
}
