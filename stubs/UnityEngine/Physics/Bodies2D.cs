// Stand-in for the Unity engine: 2D rigid bodies, colliders (circle, box, capsule, polygon,
// composite) and Collision2D, the argument of the OnCollision*2D messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Unity also has Kinematic = 1, which this stub leaves out, so a body here is either Dynamic
    /// or Static.
    /// </summary>
    public enum RigidbodyType2D { Dynamic = 0, Static = 2 }
    /// <summary>
    /// Unity also has Horizontal = 1, which this stub does not name. CapsuleCollider2D.WorldShape
    /// treats any value other than Vertical as horizontal.
    /// </summary>
    public enum CapsuleDirection2D { Vertical = 0 }

    /// <summary>Moves its transform by velocity on each physics step (no gravity, drag or pushing apart).</summary>
    public sealed class Rigidbody2D : Component
    {
        [SerializeField] RigidbodyType2D m_BodyType = RigidbodyType2D.Dynamic;
        [SerializeField] bool m_Simulated = true;
        [SerializeField] float m_Mass = 1f;
        [NonSerialized] Vector2 _velocity, _force;

        internal RigidbodyType2D BodyType => m_BodyType;
        public Vector2 velocity { get => _velocity; set => _velocity = value; }
        public bool simulated { get => m_Simulated; set => m_Simulated = value; }
        public void AddForce(Vector2 force) => _force += force;

        internal void Step(float dt)
        {
            if (m_BodyType == RigidbodyType2D.Static) { _force = Vector2.zero; return; }
            if (m_BodyType == RigidbodyType2D.Dynamic) _velocity += _force / (m_Mass > 0f ? m_Mass : 1f) * dt;
            _force = Vector2.zero;
            if (_velocity != Vector2.zero) transform.position += (Vector3)(_velocity * dt);
        }
    }

    public class Collider2D : Behaviour
    {
        [SerializeField] bool m_IsTrigger;
        [SerializeField] Vector2 m_Offset;

        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public Vector2 offset { get => m_Offset; set => m_Offset = value; }
        public Bounds bounds
        {
            get
            {
                var s = WorldShape();
                var z = transform.position.z;
                var b = new Bounds();
                b.SetMinMax(new Vector3(s.min.x, s.min.y, z), new Vector3(s.max.x, s.max.y, z));
                return b;
            }
        }

        /// <summary>The Rigidbody2D on this object or the nearest parent, as Unity attaches it.</summary>
        internal Rigidbody2D Body
        {
            get
            {
                for (var t = transform; t is not null; t = t.parent)
                {
                    var rb = t.gameObject.GetComponent<Rigidbody2D>();
                    if (rb != null) return rb;
                }
                return null;
            }
        }

        internal virtual Shape2D WorldShape() => Shape2D.Circle(transform.TransformPoint(m_Offset), 0f);
        internal float MaxScale { get { var s = transform.lossyScale; return Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y)); } }
    }

    public sealed class CircleCollider2D : Collider2D
    {
        [SerializeField] float m_Radius = 0.5f;
        public float radius { get => m_Radius; set => m_Radius = value; }
        internal override Shape2D WorldShape() => Shape2D.Circle(transform.TransformPoint(offset), m_Radius * MaxScale);
    }

    public sealed class BoxCollider2D : Collider2D
    {
        [SerializeField] Vector2 m_Size = Vector2.one;
        public Vector2 size { get => m_Size; set => m_Size = value; }
        internal override Shape2D WorldShape()
        {
            Vector2 h = m_Size * 0.5f, o = offset;
            return Shape2D.Polygons(new List<Vector2[]> { new Vector2[]
            {
                transform.TransformPoint(o + new Vector2(-h.x, -h.y)), transform.TransformPoint(o + new Vector2(h.x, -h.y)),
                transform.TransformPoint(o + new Vector2(h.x, h.y)), transform.TransformPoint(o + new Vector2(-h.x, h.y)),
            } });
        }
    }

    public sealed class CapsuleCollider2D : Collider2D
    {
        [SerializeField] Vector2 m_Size = Vector2.one;
        [SerializeField] CapsuleDirection2D m_Direction;
        public Vector2 size { get => m_Size; set => m_Size = value; }
        public CapsuleDirection2D direction { get => m_Direction; set => m_Direction = value; }
        internal override Shape2D WorldShape()
        {
            var s = transform.lossyScale;
            float w = Mathf.Abs(m_Size.x * s.x), h = Mathf.Abs(m_Size.y * s.y);
            bool vertical = m_Direction == CapsuleDirection2D.Vertical;
            float r = (vertical ? w : h) * 0.5f, half = Mathf.Max(0f, (vertical ? h : w) * 0.5f - r);
            Vector2 c = transform.TransformPoint(offset), axis = transform.rotation * (vertical ? Vector3.up : Vector3.right);
            return Shape2D.Capsule(c - axis * half, c + axis * half, r);
        }
    }

    public sealed class PolygonCollider2D : Collider2D
    {
        // Unity outlines an added polygon collider from the sprite; sprites are blank here, so a unit square.
        [SerializeField] Vector2[][] m_Paths = { new[] { new Vector2(-0.5f, -0.5f), new Vector2(0.5f, -0.5f), new Vector2(0.5f, 0.5f), new Vector2(-0.5f, 0.5f) } };

        public int pathCount
        {
            get => m_Paths.Length;
            set { var old = m_Paths; m_Paths = new Vector2[Math.Max(0, value)][]; for (int i = 0; i < m_Paths.Length; i++) m_Paths[i] = i < old.Length ? old[i] : new Vector2[0]; }
        }
        public int GetPath(int index, List<Vector2> points) => Shape2D.CopyPath(m_Paths[index], points);
        public void SetPath(int index, List<Vector2> points) => m_Paths[index] = points.ToArray();
        internal override Shape2D WorldShape() => Shape2D.FromLocalPaths(transform, offset, m_Paths);
    }

    /// <summary>Holds the merged outlines as paths (set as the Inspector would: m_Paths).</summary>
    public sealed class CompositeCollider2D : Collider2D
    {
        [SerializeField] Vector2[][] m_Paths = new Vector2[0][];
        public int pathCount => m_Paths.Length;
        public int GetPath(int index, List<Vector2> points) => Shape2D.CopyPath(m_Paths[index], points);
        internal override Shape2D WorldShape() => Shape2D.FromLocalPaths(transform, offset, m_Paths);
    }

    public class Collision2D
    {
        internal Collider2D _collider;
        /// <summary>The other side: the object of its Rigidbody2D, else of its collider.</summary>
        public GameObject gameObject { get { var rb = _collider.Body; return rb != null ? rb.gameObject : _collider.gameObject; } }
    }

    /// <summary>A collider's shape in world space: a capsule (a circle when a == b) or paths filled even-odd.</summary>
    internal sealed class Shape2D
    {
        public Vector2 a, b;
        public float r;
        public List<Vector2[]> paths;   // null for capsules
        public Vector2 min, max;

        public static Shape2D Circle(Vector2 c, float r) => Capsule(c, c, r);
        public static Shape2D Capsule(Vector2 a, Vector2 b, float r)
            => new Shape2D { a = a, b = b, r = r, min = Vector2.Min(a, b) - new Vector2(r, r), max = Vector2.Max(a, b) + new Vector2(r, r) };
        public static Shape2D Polygons(List<Vector2[]> paths)
        {
            var s = new Shape2D { paths = paths, min = Vector2.positiveInfinity, max = Vector2.negativeInfinity };
            foreach (var p in paths) foreach (var v in p) { s.min = Vector2.Min(s.min, v); s.max = Vector2.Max(s.max, v); }
            return s;
        }
        public static Shape2D FromLocalPaths(Transform t, Vector2 offset, Vector2[][] local)
        {
            var paths = new List<Vector2[]>();
            foreach (var p in local)
            {
                if (p == null || p.Length == 0) continue;
                var w = new Vector2[p.Length];
                for (int i = 0; i < p.Length; i++) w[i] = t.TransformPoint(p[i] + offset);
                paths.Add(w);
            }
            return Polygons(paths);
        }
        public static int CopyPath(Vector2[] path, List<Vector2> points)
        {
            points.Clear();
            points.AddRange(path);
            return path.Length;
        }

        bool BoxesOverlap(Shape2D o) => min.x <= o.max.x && max.x >= o.min.x && min.y <= o.max.y && max.y >= o.min.y;

        public bool Overlaps(Shape2D o)
        {
            if (!BoxesOverlap(o)) return false;
            if (paths == null && o.paths == null) return SegSegDistance(a, b, o.a, o.b) <= r + o.r;
            if (paths == null) return o.Overlaps(this);
            if (o.paths == null)
            {
                if (Contains(o.a)) return true;
                foreach (var (e0, e1) in Edges()) if (SegSegDistance(e0, e1, o.a, o.b) <= o.r) return true;
                return false;
            }
            foreach (var (e0, e1) in Edges())
            foreach (var (f0, f1) in o.Edges())
                if (SegmentsCross(e0, e1, f0, f1)) return true;
            foreach (var p in paths) if (p.Length > 0 && o.Contains(p[0])) return true;
            foreach (var p in o.paths) if (p.Length > 0 && Contains(p[0])) return true;
            return false;
        }

        public bool Contains(Vector2 p)
        {
            if (paths == null) return PointSegDistance(p, a, b) <= r;
            bool inside = false;
            foreach (var path in paths)
                for (int i = 0, j = path.Length - 1; i < path.Length; j = i++)
                    if ((path[i].y > p.y) != (path[j].y > p.y) && p.x < (path[j].x - path[i].x) * (p.y - path[i].y) / (path[j].y - path[i].y) + path[i].x)
                        inside = !inside;
            return inside;
        }

        /// <summary>Distance along the ray (unit direction) to where it enters the shape, 0 from inside; -1 for none.</summary>
        public float Raycast(Vector2 origin, Vector2 dir)
        {
            if (Contains(origin)) return 0f;
            float best = float.PositiveInfinity;
            if (paths == null)
            {
                Take(ref best, RayCircle(origin, dir, a, r));
                Take(ref best, RayCircle(origin, dir, b, r));
                if (a != b)
                {
                    var n = Vector2.Perpendicular((b - a).normalized) * r;
                    Take(ref best, RaySegment(origin, dir, a + n, b + n));
                    Take(ref best, RaySegment(origin, dir, a - n, b - n));
                }
            }
            else foreach (var (e0, e1) in Edges()) Take(ref best, RaySegment(origin, dir, e0, e1));
            return float.IsPositiveInfinity(best) ? -1f : best;
        }
        static void Take(ref float best, float t) { if (t >= 0f && t < best) best = t; }

        IEnumerable<(Vector2, Vector2)> Edges()
        {
            foreach (var p in paths)
                for (int i = 0; i < p.Length; i++)
                    yield return (p[i], p[(i + 1) % p.Length]);
        }

        static float Cross(Vector2 u, Vector2 v) => u.x * v.y - u.y * v.x;

        static float PointSegDistance(Vector2 p, Vector2 a, Vector2 b)
        {
            var ab = b - a;
            float len2 = ab.sqrMagnitude;
            float t = len2 > 0f ? Mathf.Clamp01(Vector2.Dot(p - a, ab) / len2) : 0f;
            return (p - (a + ab * t)).magnitude;
        }

        static bool SegmentsCross(Vector2 p1, Vector2 q1, Vector2 p2, Vector2 q2)
        {
            float d1 = Cross(q2 - p2, p1 - p2), d2 = Cross(q2 - p2, q1 - p2), d3 = Cross(q1 - p1, p2 - p1), d4 = Cross(q1 - p1, q2 - p1);
            if (((d1 > 0f && d2 < 0f) || (d1 < 0f && d2 > 0f)) && ((d3 > 0f && d4 < 0f) || (d3 < 0f && d4 > 0f))) return true;
            const float eps = 1e-6f;
            return (Mathf.Abs(d1) < eps && PointSegDistance(p1, p2, q2) < eps) || (Mathf.Abs(d2) < eps && PointSegDistance(q1, p2, q2) < eps)
                || (Mathf.Abs(d3) < eps && PointSegDistance(p2, p1, q1) < eps) || (Mathf.Abs(d4) < eps && PointSegDistance(q2, p1, q1) < eps);
        }

        static float SegSegDistance(Vector2 p1, Vector2 q1, Vector2 p2, Vector2 q2)
        {
            if (SegmentsCross(p1, q1, p2, q2)) return 0f;
            return Mathf.Min(Mathf.Min(PointSegDistance(p1, p2, q2), PointSegDistance(q1, p2, q2)),
                             Mathf.Min(PointSegDistance(p2, p1, q1), PointSegDistance(q2, p1, q1)));
        }

        static float RaySegment(Vector2 o, Vector2 d, Vector2 e0, Vector2 e1)
        {
            var e = e1 - e0;
            float denom = Cross(d, e);
            if (Mathf.Abs(denom) < 1e-9f) return -1f;
            float t = Cross(e0 - o, e) / denom, s = Cross(e0 - o, d) / denom;
            return s >= 0f && s <= 1f ? t : -1f;
        }

        static float RayCircle(Vector2 o, Vector2 d, Vector2 c, float r)
        {
            var m = o - c;
            float bq = Vector2.Dot(m, d), cq = m.sqrMagnitude - r * r, disc = bq * bq - cq;
            if (disc < 0f) return -1f;
            return -bq - Mathf.Sqrt(disc);
        }
    }
}
