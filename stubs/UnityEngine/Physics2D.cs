// Stand-in for the Unity engine's 2D physics: circle colliders, rigidbodies, queries, casts and trigger messages (the engine is not available here).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine
{
    [Serializable]
    public struct LayerMask
    {
        int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };
    }

    public enum ForceMode2D { Force, Impulse }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Rigidbody2D attachedRigidbody => _go.GetComponentInParent<Rigidbody2D>(true);

        internal Vector2 Center => _go._transform.position;
        internal virtual float WorldRadius => 0f;
        internal bool Live => !_destroyed && _enabled && !_go._destroyed && _go.activeInHierarchy && !_go.IsAsset;
    }

    public class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;
        internal override float WorldRadius
        {
            get { var s = _go._transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Abs(s.y)); }
        }
        protected internal override string ScreenText() =>
            string.Format(CultureInfo.InvariantCulture, "collider r={0:F2}{1}", WorldRadius, isTrigger ? " trigger" : "");
    }

    // A dynamic body with no gravity and no drag (a top-down world); velocity, impulses and MovePosition are
    // applied in the fixed step, and it is pushed out of the solid colliders it overlaps.
    public sealed class Rigidbody2D : Component
    {
        public Vector2 linearVelocity { get; set; }
        public float angularVelocity { get; set; }
        public bool freezeRotation { get; set; }
        [NonSerialized] internal bool _hasMove;
        [NonSerialized] internal Vector2 _movePos, _force;

        public Vector2 position
        {
            get => _go._transform.position;
            set { var t = _go._transform; t.position = new Vector3(value.x, value.y, t.position.z); }
        }
        public float rotation
        {
            get { float z = _go._transform.eulerAngles.z; return z > 180f ? z - 360f : z; }
            set => _go._transform.rotation = Quaternion.Euler(0f, 0f, value);
        }
        public void MovePosition(Vector2 position) { _hasMove = true; _movePos = position; }
        public void AddForce(Vector2 force, ForceMode2D mode = ForceMode2D.Force)
        {
            if (mode == ForceMode2D.Impulse) linearVelocity += force;
            else _force += force;
        }
        internal bool Live => !_destroyed && !_go._destroyed && _go.activeInHierarchy && !_go.IsAsset;
    }

    public struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;
        internal static readonly List<Collider2D> Colliders = new List<Collider2D>();
        internal static readonly List<Rigidbody2D> Bodies = new List<Rigidbody2D>();
        static HashSet<(Collider2D, Collider2D)> s_touching = new HashSet<(Collider2D, Collider2D)>();

        static IEnumerable<Collider2D> Query(int layerMask) =>
            Colliders.Where(c => c.Live && (layerMask & (1 << c._go.layer)) != 0);

        // Overlap results come nearest first.
        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) =>
            Query(layerMask).Select(c => (c, d: (c.Center - point).magnitude))
                .Where(x => x.d <= radius + x.c.WorldRadius).OrderBy(x => x.d).Select(x => x.c).ToArray();

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers) =>
            OverlapCircleAll(point, radius, layerMask).FirstOrDefault();

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results, int layerMask = DefaultRaycastLayers)
        {
            var all = OverlapCircleAll(point, radius, layerMask);
            int n = Math.Min(all.Length, results.Length);
            Array.Copy(all, results, n);
            return n;
        }

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            var hits = CircleCastAll(origin, radius, direction, distance, layerMask);
            return hits.Length > 0 ? hits[0] : default;
        }

        // Sweeps the circle from origin along direction; hits are sorted by distance (start overlaps at 0).
        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            Vector2 dir = direction.normalized;
            var hits = new List<RaycastHit2D>();
            foreach (var c in Query(layerMask))
            {
                Vector2 center = c.Center;
                float rc = c.WorldRadius, r = radius + rc;
                Vector2 m = origin - center;
                float b = Vector2.Dot(m, dir), cc = Vector2.Dot(m, m) - r * r, t;
                if (cc <= 0f) t = 0f;
                else
                {
                    if (b > 0f || dir == Vector2.zero) continue;
                    float disc = b * b - cc;
                    if (disc < 0f) continue;
                    t = -b - (float)Math.Sqrt(disc);
                    if (t > distance) continue;
                }
                Vector2 n = (origin + dir * t - center).normalized;
                if (n == Vector2.zero) n = -dir;
                hits.Add(new RaycastHit2D { collider = c, point = center + n * rc, distance = t });
            }
            return hits.OrderBy(h => h.distance).ToArray();
        }

        // One fixed step: integrate bodies, push dynamic bodies out of solid colliders, then send trigger enters.
        internal static void Simulate(float dt)
        {
            foreach (var rb in Bodies.ToArray())
            {
                if (!rb.Live) continue;
                rb.linearVelocity += rb._force * dt;
                rb._force = Vector2.zero;
                if (rb._hasMove) { rb._hasMove = false; rb.position = rb._movePos; }
                else if (rb.linearVelocity != Vector2.zero) rb.position += rb.linearVelocity * dt;
                if (!rb.freezeRotation && rb.angularVelocity != 0f) rb.rotation += rb.angularVelocity * dt;
            }
            var live = Colliders.Where(c => c.Live).ToList();
            var body = live.Select(c => c.attachedRigidbody).ToArray();
            for (int i = 0; i < live.Count; i++)
            {
                Rigidbody2D rb = body[i];
                if (rb == null || live[i].isTrigger) continue;
                for (int j = 0; j < live.Count; j++)
                {
                    if (live[j].isTrigger || ReferenceEquals(body[j], rb)) continue;
                    Vector2 d = live[i].Center - live[j].Center;
                    float depth = live[i].WorldRadius + live[j].WorldRadius - d.magnitude;
                    if (depth <= 1e-4f) continue;
                    Vector2 n = d.magnitude > 1e-5f ? d.normalized
                        : new Vector2(Mathf.Cos(live[i]._id * 2.39996f), Mathf.Sin(live[i]._id * 2.39996f));
                    rb.position += n * (body[j] != null ? depth * 0.5f : depth);
                }
            }
            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < live.Count; i++)
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider2D a = live[i], b = live[j];
                    if (!a.isTrigger && !b.isTrigger) continue;
                    if ((body[i] == null && body[j] == null) || (body[i] != null && ReferenceEquals(body[i], body[j])) || ReferenceEquals(a._go, b._go)) continue;
                    if ((a.Center - b.Center).magnitude >= a.WorldRadius + b.WorldRadius) continue;
                    now.Add((a, b));
                }
            var previous = s_touching;
            s_touching = now;
            // Only pairs that began touching in this step get a message, one sent to each side.
            // Pairs that stay overlapping or come apart send nothing here, whereas Unity also
            // sends OnTriggerStay2D and OnTriggerExit2D.
            foreach (var (a, b) in now)
            {
                if (previous.Contains((a, b))) continue;
                if (a.Live && b.Live) Engine.SendTrigger(a._go, b);
                if (a.Live && b.Live) Engine.SendTrigger(b._go, a);
            }
        }

        internal static void ResetState() => s_touching.Clear();
    }
}
