// Stand-in for the Unity engine: plain 2D physics
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public enum ForceMode2D
    {
        Force = 0,
        Impulse = 1,
    }

    [Flags]
    public enum RigidbodyConstraints2D
    {
        None = 0,
        FreezeRotation = 4,
    }

    public enum CollisionDetectionMode2D
    {
        Continuous = 1,
    }

    public class PhysicsMaterial2D : Object
    {
        public float bounciness = 0f;
        public float friction = 0.4f;
    }

    public class Rigidbody2D : Component
    {
        public float mass = 1f;
        public float drag = 0f;
        public float angularDrag = 0.05f;
        public float gravityScale = 1f;
        public bool isKinematic;
        /// <summary>
        /// Neither constraints nor angularDrag is read by the step. Dynamic bodies are only turned
        /// by MoveRotation and never by contacts, whereas Unity also simulates their rotation.
        /// </summary>
        public RigidbodyConstraints2D constraints;
        public CollisionDetectionMode2D collisionDetectionMode;
        public PhysicsMaterial2D sharedMaterial;

        Vector2 linearVelocity;
        internal Vector2 force;
        internal bool sleeping;
        internal bool hasMovePosition;
        internal Vector2 movePosition;
        internal bool hasMoveRotation;
        internal float moveRotation;
        // Velocity and angular speed (deg/s) a kinematic body had in the last step, for contacts.
        internal Vector2 stepVelocity;
        internal float stepAngularVelocity;

        public Vector2 velocity
        {
            get { return linearVelocity; }
            set
            {
                linearVelocity = value;
                if (value.x != 0f || value.y != 0f)
                {
                    sleeping = false;
                }
            }
        }

        public Vector2 position
        {
            get { return transform.position; }
        }

        /// <summary>
        /// Only this call ever puts a body to sleep: the step never sends a body that comes to rest
        /// to sleep on its own, whereas Unity does so by default.
        /// </summary>
        public void Sleep()
        {
            sleeping = true;
        }

        public void WakeUp()
        {
            sleeping = false;
        }

        public void MovePosition(Vector2 position)
        {
            movePosition = position;
            hasMovePosition = true;
            sleeping = false;
        }

        public void MoveRotation(float angle)
        {
            moveRotation = angle;
            hasMoveRotation = true;
            sleeping = false;
        }

        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse)
            {
                linearVelocity += force * (1f / mass);
            }
            else
            {
                this.force += force;
            }
            sleeping = false;
        }

        public void AddRelativeForce(Vector2 relativeForce, ForceMode2D mode = ForceMode2D.Force)
        {
            Vector3 world = transform.rotation * new Vector3(relativeForce.x, relativeForce.y, 0f);
            AddForce(new Vector2(world.x, world.y), mode);
        }
    }

    public abstract class Collider2D : Behaviour
    {
        public bool isTrigger;
        public PhysicsMaterial2D sharedMaterial;
        public Vector2 offset;

        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    Rigidbody2D body = t.GetComponent<Rigidbody2D>();
                    if (body != null)
                    {
                        return body;
                    }
                }
                return null;
            }
        }

        // World shape: a circle (center, radius) or a polygon (world points).
        internal abstract Physics2D.Shape GetShape();
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;

        internal override Physics2D.Shape GetShape()
        {
            Vector3 scale = transform.lossyScale;
            float s = MathF.Max(MathF.Abs(scale.x), MathF.Abs(scale.y));
            Vector3 c = transform.TransformPoint(new Vector3(offset.x, offset.y, 0f));
            return new Physics2D.Shape { center = new Vector2(c.x, c.y), radius = radius * s };
        }
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = new Vector2(1f, 1f);

        internal override Physics2D.Shape GetShape()
        {
            float hx = size.x * 0.5f;
            float hy = size.y * 0.5f;
            return Physics2D.PolygonShape(transform, offset, new[]
            {
                new Vector2(-hx, -hy), new Vector2(hx, -hy), new Vector2(hx, hy), new Vector2(-hx, hy),
            });
        }
    }

    // Not called by the game; lets a scene give triangles, hexagons and half circles their outline.
    public class PolygonCollider2D : Collider2D
    {
        public Vector2[] points = new Vector2[0];

        internal override Physics2D.Shape GetShape()
        {
            return Physics2D.PolygonShape(transform, offset, points);
        }
    }

    public struct ContactPoint2D
    {
        public Vector2 point;
        public Vector2 normal;
    }

    public class Collision2D
    {
        public Collider2D collider;
        public ContactPoint2D[] contacts;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider;
        public Vector2 point;
        public Vector2 normal;
        public float distance;

        public static implicit operator bool(RaycastHit2D hit)
        {
            return hit.collider != null;
        }
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);
        const float VelocityThreshold = 1f;
        const float TouchSlop = 0.01f;

        internal struct Shape
        {
            public Vector2 center;
            public float radius;
            public Vector2[] points;
        }

        struct Pair : IEquatable<Pair>
        {
            public Collider2D Mover;
            public Collider2D Other;

            public bool Equals(Pair o)
            {
                return ReferenceEquals(Mover, o.Mover) && ReferenceEquals(Other, o.Other);
            }

            public override int GetHashCode()
            {
                return RuntimeHelpers.GetHashCode(Mover) * 397 ^ RuntimeHelpers.GetHashCode(Other);
            }
        }

        struct Hit
        {
            public Pair Pair;
            public Vector2 Point;
            public Vector2 Normal;
        }

        static readonly Vector2 gravity = new Vector2(0f, -9.81f);
        static HashSet<Pair> triggerPairs = new HashSet<Pair>();
        static HashSet<Pair> touchingPairs = new HashSet<Pair>();

        public static void ResetState()
        {
            triggerPairs = new HashSet<Pair>();
            touchingPairs = new HashSet<Pair>();
        }

        internal static Shape PolygonShape(Transform t, Vector2 offset, Vector2[] local)
        {
            Vector2[] world = new Vector2[local.Length];
            Vector2 sum = Vector2.zero;
            for (int i = 0; i < local.Length; i++)
            {
                Vector3 p = t.TransformPoint(new Vector3(local[i].x + offset.x, local[i].y + offset.y, 0f));
                world[i] = new Vector2(p.x, p.y);
                sum += world[i];
            }
            return new Shape { points = world, center = local.Length > 0 ? sum * (1f / local.Length) : Vector2.zero };
        }

        static bool IsLive(Collider2D c)
        {
            return c != null && c.enabled && c.gameObject.activeInHierarchy;
        }

        static bool IsLiveBody(Rigidbody2D b)
        {
            return b != null && b.gameObject.activeInHierarchy;
        }

        internal static void Step(float dt)
        {
            if (dt <= 0f)
            {
                return;
            }
            List<Collider2D> colliders = new List<Collider2D>();
            Dictionary<Collider2D, Rigidbody2D> bodyOf = new Dictionary<Collider2D, Rigidbody2D>(ReferenceEqualityComparer.Instance);
            // The step ignores layers and the layer collision matrix, so every live collider can
            // meet every other, unlike Unity, which filters contacts by that matrix.
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
            {
                if (IsLive(c))
                {
                    colliders.Add(c);
                    Rigidbody2D body = c.attachedRigidbody;
                    bodyOf[c] = IsLiveBody(body) ? body : null;
                }
            }

            // Kinematic bodies first: they move to their MovePosition/MoveRotation target or by velocity.
            List<Rigidbody2D> dynamics = new List<Rigidbody2D>();
            foreach (Rigidbody2D b in Object.FindObjectsOfType<Rigidbody2D>())
            {
                if (!IsLiveBody(b))
                {
                    continue;
                }
                if (!b.isKinematic)
                {
                    dynamics.Add(b);
                }
                else
                {
                    MoveKinematic(b, dt);
                }
            }

            // Shapes of everything that is not a dynamic body, at their new place.
            List<Collider2D> others = new List<Collider2D>();
            // Only colliders with no body or on a kinematic body become obstacles, and only a
            // dynamic body moves against them. Two dynamic bodies therefore never collide or
            // trigger each other here, unlike in Unity.
            List<Shape> otherShapes = new List<Shape>();
            foreach (Collider2D c in colliders)
            {
                Rigidbody2D body = bodyOf[c];
                if (body == null || body.isKinematic)
                {
                    others.Add(c);
                    otherShapes.Add(c.GetShape());
                }
            }

            HashSet<Pair> triggersNow = new HashSet<Pair>();
            HashSet<Pair> touchingNow = new HashSet<Pair>();
            HashSet<Pair> frozen = new HashSet<Pair>();
            List<Hit> enters = new List<Hit>();
            foreach (Rigidbody2D b in dynamics)
            {
                List<Collider2D> own = new List<Collider2D>();
                foreach (Collider2D c in colliders)
                {
                    if (ReferenceEquals(bodyOf[c], b))
                    {
                        own.Add(c);
                    }
                }
                if (b.sleeping)
                {
                    // A sleeping body keeps its contacts as they were and sends nothing.
                    foreach (Collider2D c in own)
                    {
                        foreach (Collider2D o in others)
                        {
                            Pair p = new Pair { Mover = c, Other = o };
                            if (triggerPairs.Contains(p))
                            {
                                triggersNow.Add(p);
                                frozen.Add(p);
                            }
                            if (touchingPairs.Contains(p))
                            {
                                touchingNow.Add(p);
                            }
                        }
                    }
                    b.force = Vector2.zero;
                    continue;
                }
                MoveDynamic(b, dt, own, others, otherShapes, bodyOf, triggersNow, touchingNow, enters);
            }

            HashSet<Pair> previous = triggerPairs;
            triggerPairs = triggersNow;
            touchingPairs = touchingNow;

            foreach (Pair p in previous)
            {
                if (!triggersNow.Contains(p))
                {
                    SendBoth(p, "OnTriggerExit2D");
                }
            }
            foreach (Pair p in triggersNow)
            {
                if (!previous.Contains(p))
                {
                    SendBoth(p, "OnTriggerEnter2D");
                }
            }
            foreach (Pair p in triggersNow)
            {
                if (previous.Contains(p) && !frozen.Contains(p) && IsLive(p.Mover) && IsLive(p.Other))
                {
                    SendBoth(p, "OnTriggerStay2D");
                }
            }
            // OnCollisionEnter2D is the only collision message sent here. Unity also sends
            // OnCollisionStay2D and OnCollisionExit2D, but this step never does; touching pairs
            // are tracked only to keep Enter from repeating while contact lasts.
            foreach (Hit h in enters)
            {
                Send(h.Pair.Mover, "OnCollisionEnter2D", MakeCollision(h.Pair.Other, h.Point, h.Normal));
                Send(h.Pair.Other, "OnCollisionEnter2D", MakeCollision(h.Pair.Mover, h.Point, h.Normal * -1f));
            }
        }

        static void MoveKinematic(Rigidbody2D b, float dt)
        {
            Transform t = b.transform;
            Vector3 pos = t.position;
            Vector2 from = new Vector2(pos.x, pos.y);
            Vector2 to = from;
            if (b.hasMovePosition)
            {
                to = b.movePosition;
            }
            else if (!b.sleeping)
            {
                to = from + b.velocity * dt;
            }
            b.hasMovePosition = false;
            b.stepVelocity = (to - from) * (1f / dt);
            if (to.x != from.x || to.y != from.y)
            {
                t.position = new Vector3(to.x, to.y, pos.z);
            }
            b.stepAngularVelocity = 0f;
            if (b.hasMoveRotation)
            {
                Vector3 euler = t.eulerAngles;
                float delta = (b.moveRotation - euler.z) % 360f;
                delta = delta > 180f ? delta - 360f : delta < -180f ? delta + 360f : delta;
                b.stepAngularVelocity = delta / dt;
                t.eulerAngles = new Vector3(euler.x, euler.y, b.moveRotation);
                b.hasMoveRotation = false;
            }
        }

        static void MoveDynamic(Rigidbody2D b, float dt, List<Collider2D> own, List<Collider2D> others, List<Shape> otherShapes,
            Dictionary<Collider2D, Rigidbody2D> bodyOf, HashSet<Pair> triggersNow, HashSet<Pair> touchingNow, List<Hit> enters)
        {
            Transform t = b.transform;
            if (b.hasMovePosition)
            {
                Vector3 z = t.position;
                t.position = new Vector3(b.movePosition.x, b.movePosition.y, z.z);
                b.hasMovePosition = false;
            }
            if (b.hasMoveRotation)
            {
                Vector3 e = t.eulerAngles;
                t.eulerAngles = new Vector3(e.x, e.y, b.moveRotation);
                b.hasMoveRotation = false;
            }

            Vector2 v = b.velocity + (gravity * b.gravityScale + b.force * (1f / b.mass)) * dt;
            v = v * (1f / (1f + b.drag * dt));
            b.force = Vector2.zero;

            // Own shapes are kept relative to the body so each substep only shifts them.
            Vector3 start = t.position;
            Vector2 pos = new Vector2(start.x, start.y);
            Shape[] ownShapes = new Shape[own.Count];
            float size = float.PositiveInfinity;
            for (int i = 0; i < own.Count; i++)
            {
                ownShapes[i] = Shift(own[i].GetShape(), pos * -1f);
                size = MathF.Min(size, ShapeSize(ownShapes[i]));
            }
            int steps = 1;
            if (own.Count > 0 && size > 0f)
            {
                steps = Math.Clamp((int)MathF.Ceiling(v.magnitude * dt / (0.5f * size)), 1, 400);
            }
            float h = dt / steps;

            for (int s = 0; s < steps; s++)
            {
                pos += v * h;
                for (int i = 0; i < own.Count; i++)
                {
                    Shape mine = Shift(ownShapes[i], pos);
                    for (int j = 0; j < others.Count; j++)
                    {
                        Vector2 normal;
                        Vector2 point;
                        float depth;
                        if (!Contact(mine, otherShapes[j], out normal, out point, out depth))
                        {
                            continue;
                        }
                        Pair p = new Pair { Mover = own[i], Other = others[j] };
                        if (own[i].isTrigger || others[j].isTrigger)
                        {
                            if (depth > 0f)
                            {
                                triggersNow.Add(p);
                            }
                            continue;
                        }
                        if (depth < -TouchSlop)
                        {
                            continue;
                        }
                        touchingNow.Add(p);
                        if (depth > 0f)
                        {
                            pos += normal * depth;
                            mine = Shift(ownShapes[i], pos);
                        }
                        // A touching contact (within the slop) already answers, as its collision message is sent.
                        v = Respond(v, normal, point, own[i], others[j], bodyOf[others[j]]);
                        if (!touchingPairs.Contains(p) && !enters.Exists(e => e.Pair.Equals(p)))
                        {
                            enters.Add(new Hit { Pair = p, Point = point, Normal = normal });
                        }
                    }
                }
            }

            b.velocity = v;
            if (pos.x != start.x || pos.y != start.y)
            {
                t.position = new Vector3(pos.x, pos.y, start.z);
            }
        }

        static Vector2 Respond(Vector2 v, Vector2 n, Vector2 point, Collider2D mine, Collider2D other, Rigidbody2D otherBody)
        {
            Vector2 otherV = Vector2.zero;
            if (otherBody != null)
            {
                Vector2 r = point - (Vector2)otherBody.transform.position;
                float w = otherBody.stepAngularVelocity * MathF.PI / 180f;
                otherV = otherBody.stepVelocity + new Vector2(-w * r.y, w * r.x);
            }
            Vector2 rel = v - otherV;
            float vn = Vector2.Dot(rel, n);
            if (vn >= 0f)
            {
                return v;
            }
            PhysicsMaterial2D a = MaterialOf(mine);
            PhysicsMaterial2D c = MaterialOf(other);
            float bounce = MathF.Max(a != null ? a.bounciness : 0f, c != null ? c.bounciness : 0f);
            if (-vn < VelocityThreshold)
            {
                bounce = 0f;
            }
            float friction = MathF.Sqrt((a != null ? a.friction : 0.4f) * (c != null ? c.friction : 0.4f));
            float jn = -(1f + bounce) * vn;
            Vector2 tangent = rel - n * vn;
            float vt = tangent.magnitude;
            rel += n * jn;
            if (vt > 0f)
            {
                rel -= tangent * (MathF.Min(vt, friction * jn) / vt);
            }
            return otherV + rel;
        }

        static PhysicsMaterial2D MaterialOf(Collider2D c)
        {
            if (c.sharedMaterial != null)
            {
                return c.sharedMaterial;
            }
            Rigidbody2D body = c.attachedRigidbody;
            return body != null ? body.sharedMaterial : null;
        }

        static Collision2D MakeCollision(Collider2D other, Vector2 point, Vector2 normal)
        {
            return new Collision2D { collider = other, contacts = new[] { new ContactPoint2D { point = point, normal = normal } } };
        }

        static void SendBoth(Pair p, string message)
        {
            Send(p.Mover, message, p.Other);
            Send(p.Other, message, p.Mover);
        }

        static void Send(Collider2D self, string message, object arg)
        {
            if (self == null || self.gameObject == null)
            {
                return;
            }
            GameObject go = self.gameObject;
            go.SendMessage(message, arg);
            Rigidbody2D body = self.attachedRigidbody;
            if (body != null && body.gameObject != go)
            {
                body.gameObject.SendMessage(message, arg);
            }
        }

        // Geometry

        static Shape Shift(Shape s, Vector2 d)
        {
            Shape r = s;
            r.center = s.center + d;
            if (s.points != null)
            {
                r.points = new Vector2[s.points.Length];
                for (int i = 0; i < s.points.Length; i++)
                {
                    r.points[i] = s.points[i] + d;
                }
            }
            return r;
        }

        static float ShapeSize(Shape s)
        {
            if (s.points == null)
            {
                return s.radius;
            }
            float size = float.PositiveInfinity;
            for (int i = 0; i < s.points.Length; i++)
            {
                size = MathF.Min(size, (s.points[i] - s.center).magnitude);
            }
            return size;
        }

        // Contact of a moving shape with another: normal points from the other toward the mover, depth > 0 when
        // overlapping, point lies on the other's surface. Two polygons never touch (only balls move here).
        static bool Contact(Shape mover, Shape other, out Vector2 normal, out Vector2 point, out float depth)
        {
            if (mover.points == null && other.points == null)
            {
                Vector2 d = mover.center - other.center;
                float dist = d.magnitude;
                normal = dist > 1e-6f ? d * (1f / dist) : new Vector2(0f, 1f);
                point = other.center + normal * other.radius;
                depth = mover.radius + other.radius - dist;
                return true;
            }
            if (mover.points == null)
            {
                return CircleVsPolygon(mover, other, out normal, out point, out depth);
            }
            if (other.points == null && CircleVsPolygon(other, mover, out normal, out point, out depth))
            {
                normal = normal * -1f;
                point = other.center + normal * other.radius;
                return true;
            }
            normal = point = Vector2.zero;
            depth = 0f;
            return false;
        }

        // Normal points from the polygon toward the circle; point is the nearest point of the outline.
        static bool CircleVsPolygon(Shape circle, Shape poly, out Vector2 normal, out Vector2 point, out float depth)
        {
            Vector2[] pts = poly.points;
            normal = point = Vector2.zero;
            depth = 0f;
            if (pts.Length < 2)
            {
                return false;
            }
            float best = float.PositiveInfinity;
            Vector2 bestEdge = Vector2.zero;
            for (int i = 0; i < pts.Length; i++)
            {
                Vector2 a = pts[i];
                Vector2 e = pts[(i + 1) % pts.Length] - a;
                float len2 = Vector2.Dot(e, e);
                float k = len2 > 0f ? Math.Clamp(Vector2.Dot(circle.center - a, e) / len2, 0f, 1f) : 0f;
                Vector2 q = a + e * k;
                float d = (circle.center - q).magnitude;
                if (d < best)
                {
                    best = d;
                    point = q;
                    bestEdge = e;
                }
            }
            bool inside = Contains(pts, circle.center);
            if (best > 1e-6f)
            {
                normal = (circle.center - point) * (1f / best);
                if (inside)
                {
                    normal = normal * -1f;
                }
            }
            else
            {
                normal = new Vector2(bestEdge.y, -bestEdge.x).normalized;
                if (Vector2.Dot(normal, point - poly.center) < 0f)
                {
                    normal = normal * -1f;
                }
            }
            depth = inside ? circle.radius + best : circle.radius - best;
            return true;
        }

        static bool Contains(Vector2[] pts, Vector2 p)
        {
            bool inside = false;
            for (int i = 0, j = pts.Length - 1; i < pts.Length; j = i++)
            {
                if ((pts[i].y > p.y) != (pts[j].y > p.y)
                    && p.x < (pts[j].x - pts[i].x) * (p.y - pts[i].y) / (pts[j].y - pts[i].y) + pts[i].x)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        static bool Contains(Shape s, Vector2 p)
        {
            return s.points == null ? (p - s.center).magnitude <= s.radius : s.points.Length > 2 && Contains(s.points, p);
        }

        // Queries

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            RaycastHit2D result = new RaycastHit2D();
            float nearest = float.PositiveInfinity;
            float nearestZ = float.PositiveInfinity;
            bool point = direction.x == 0f && direction.y == 0f;
            Vector2 dir = point ? Vector2.zero : direction.normalized;
            foreach (Collider2D c in Object.FindObjectsOfType<Collider2D>())
            {
                if (!IsLive(c) || (layerMask & (1 << c.gameObject.layer)) == 0)
                {
                    continue;
                }
                Shape s = c.GetShape();
                if (point)
                {
                    float z = c.transform.position.z;
                    if (Contains(s, origin) && z < nearestZ)
                    {
                        nearestZ = z;
                        result = new RaycastHit2D { collider = c, point = origin, normal = Vector2.zero, distance = 0f };
                    }
                    continue;
                }
                float t;
                Vector2 n;
                if (Cast(s, origin, dir, out t, out n) && t <= distance && t < nearest)
                {
                    nearest = t;
                    result = new RaycastHit2D { collider = c, point = origin + dir * t, normal = n, distance = t };
                }
            }
            return result;
        }

        static bool Cast(Shape s, Vector2 o, Vector2 dir, out float t, out Vector2 n)
        {
            t = 0f;
            n = dir * -1f;
            if (Contains(s, o))
            {
                return true;
            }
            if (s.points == null)
            {
                Vector2 m = o - s.center;
                float b = Vector2.Dot(m, dir);
                float c = Vector2.Dot(m, m) - s.radius * s.radius;
                float disc = b * b - c;
                if (b > 0f || disc < 0f)
                {
                    return false;
                }
                t = -b - MathF.Sqrt(disc);
                n = (o + dir * t - s.center).normalized;
                return true;
            }
            t = float.PositiveInfinity;
            Vector2[] pts = s.points;
            for (int i = 0; i < pts.Length; i++)
            {
                Vector2 a = pts[i];
                Vector2 e = pts[(i + 1) % pts.Length] - a;
                float den = dir.x * e.y - dir.y * e.x;
                if (MathF.Abs(den) < 1e-9f)
                {
                    continue;
                }
                Vector2 ao = a - o;
                float u = (ao.x * e.y - ao.y * e.x) / den;
                float k = (ao.x * dir.y - ao.y * dir.x) / den;
                if (u >= 0f && k >= 0f && k <= 1f && u < t)
                {
                    t = u;
                    n = new Vector2(e.y, -e.x).normalized;
                    if (Vector2.Dot(n, dir) > 0f)
                    {
                        n = n * -1f;
                    }
                }
            }
            return t < float.PositiveInfinity;
        }
    }
}
