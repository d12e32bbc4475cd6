// Stand-in for Unity's physics, without simulation: box and sphere colliders as world-space axis-aligned
// shapes, trigger enter/exit messages, raycasts and capsule casts against them, layer masks, Rigidbody state.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        public bool isTrigger;
        public bool enabled = true;

        internal override void OnAttach() => Host.Colliders.Add(this);

        internal bool Live => enabled && m_go != null && m_go.activeInHierarchy;

        // world-space bounds, grown by a margin
        internal abstract (Vector3 min, Vector3 max) Bounds(float grow);

        // distance along a unit ray to the shape grown by a margin; no hit when the ray starts inside
        internal abstract bool Cast(Vector3 origin, Vector3 dir, float grow, out float distance, out Vector3 normal);
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        internal override (Vector3 min, Vector3 max) Bounds(float grow)
        {
            var c = transform.TransformPoint(center);
            var s = transform.lossyScale;
            // Rotation is ignored: the box is taken as axis-aligned in world space with its scaled
            // size, while Unity's box collider turns with its Transform.
            var half = new Vector3(Math.Abs(s.x * size.x) / 2 + grow, Math.Abs(s.y * size.y) / 2 + grow, Math.Abs(s.z * size.z) / 2 + grow);
            return (c - half, c + half);
        }

        internal override bool Cast(Vector3 o, Vector3 d, float grow, out float distance, out Vector3 normal)
        {
            var (min, max) = Bounds(grow);
            distance = 0; normal = Vector3.zero;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axisHit = 0; float sign = 0;
            for (int a = 0; a < 3; a++)
            {
                float oa = a == 0 ? o.x : a == 1 ? o.y : o.z, da = a == 0 ? d.x : a == 1 ? d.y : d.z;
                float mn = a == 0 ? min.x : a == 1 ? min.y : min.z, mx = a == 0 ? max.x : a == 1 ? max.y : max.z;
                if (Math.Abs(da) < 1e-8f) { if (oa < mn || oa > mx) return false; continue; }
                float t1 = (mn - oa) / da, t2 = (mx - oa) / da;
                float s = -1;
                if (t1 > t2) { (t1, t2) = (t2, t1); s = 1; }
                if (t1 > tmin) { tmin = t1; axisHit = a; sign = s; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            if (tmin < 0) return false;
            distance = tmin;
            normal = axisHit == 0 ? new Vector3(sign, 0, 0) : axisHit == 1 ? new Vector3(0, sign, 0) : new Vector3(0, 0, sign);
            return true;
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal float WorldRadius
        {
            get { var s = transform.lossyScale; return radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z))); }
        }

        internal override (Vector3 min, Vector3 max) Bounds(float grow)
        {
            var c = transform.TransformPoint(center);
            float r = WorldRadius + grow;
            return (c - Vector3.one * r, c + Vector3.one * r);
        }

        internal override bool Cast(Vector3 o, Vector3 d, float grow, out float distance, out Vector3 normal)
        {
            var c = transform.TransformPoint(center);
            float r = WorldRadius + grow;
            var oc = o - c;
            float b = Vector3.Dot(oc, d), k = oc.sqrMagnitude - r * r;
            distance = 0; normal = Vector3.zero;
            if (k <= 0) return false;
            float disc = b * b - k;
            if (disc < 0 || b > 0) return false;
            distance = -b - (float)Math.Sqrt(disc);
            normal = (o + d * distance - c).normalized;
            return true;
        }
    }

    [Flags]
    public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8 }

    public class Rigidbody : Component
    {
        public bool isKinematic;
        public RigidbodyConstraints constraints;
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
    }

    [Serializable]
    public struct LayerMask
    {
        // the project's layer table
        static readonly string[] Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
            "Environement", "Ground", "Character", "Visual" };

        public int value;
        public static implicit operator int(LayerMask mask) => mask.value;
        public static implicit operator LayerMask(int value) => new LayerMask { value = value };
        public static int NameToLayer(string name) => Array.IndexOf(Names, name);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (var n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }

    public static class Physics
    {
        static HashSet<(Collider, Collider)> s_touching = new HashSet<(Collider, Collider)>();

        internal static void Reset() => s_touching.Clear();

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.OrderBy(h => h.distance).FirstOrDefault();
            return hits.Length > 0;
        }

        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask,
            QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(origin, direction, 0f, maxDistance, layerMask, queryTriggerInteraction);

        /// <summary>The ray from point1 against the shapes grown by the radius.</summary>
        public static RaycastHit[] CapsuleCastAll(Vector3 point1, Vector3 point2, float radius, Vector3 direction, float maxDistance,
            int layerMask, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Cast(point1, direction, radius, maxDistance, layerMask, queryTriggerInteraction);

        static RaycastHit[] Cast(Vector3 origin, Vector3 direction, float grow, float maxDistance, int layerMask, QueryTriggerInteraction qti)
        {
            var d = direction.normalized;
            var hits = new List<RaycastHit>();
            if (d == Vector3.zero) return hits.ToArray();
            foreach (var c in Host.Colliders)
            {
                if (!c.Live || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.isTrigger && qti == QueryTriggerInteraction.Ignore) continue;
                if (c.Cast(origin, d, grow, out float dist, out var normal) && dist <= maxDistance)
                    hits.Add(new RaycastHit { point = origin + d * dist, normal = normal, distance = dist, collider = c });
            }
            return hits.ToArray();
        }

        static bool Overlap(Collider a, Collider b)
        {
            if (a is SphereCollider sa && b is SphereCollider sb)
            {
                float r = sa.WorldRadius + sb.WorldRadius;
                return (sa.transform.TransformPoint(sa.center) - sb.transform.TransformPoint(sb.center)).sqrMagnitude <= r * r;
            }
            if (a is SphereCollider) (a, b) = (b, a);
            var (min, max) = a.Bounds(0);
            if (b is SphereCollider s)
            {
                var c = s.transform.TransformPoint(s.center);
                var p = new Vector3(Mathf.Clamp(c.x, min.x, max.x), Mathf.Clamp(c.y, min.y, max.y), Mathf.Clamp(c.z, min.z, max.z));
                return (p - c).sqrMagnitude <= s.WorldRadius * s.WorldRadius;
            }
            var (bmin, bmax) = b.Bounds(0);
            return min.x <= bmax.x && max.x >= bmin.x && min.y <= bmax.y && max.y >= bmin.y && min.z <= bmax.z && max.z >= bmin.z;
        }

        /// <summary>OnTriggerEnter and OnTriggerExit for the pairs, one of them a trigger, that met or parted.</summary>
        internal static void Step()
        {
            var live = Host.Colliders.Where(c => c.Live).Select(c => (c, b: c.Bounds(0))).OrderBy(x => x.b.min.z).ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count && live[j].b.min.z <= live[i].b.max.z; j++)
                {
                    Collider a = live[i].c, b = live[j].c;
                    // A pair counts here as soon as one collider is a trigger; Unity sends trigger
                    // messages only when at least one of the two objects has a Rigidbody.
                    if (!(a.isTrigger || b.isTrigger) || a.gameObject == b.gameObject) continue;
                    if (a.GetHashCode() > b.GetHashCode()) (a, b) = (b, a);
                    if (Overlap(a, b)) now.Add((a, b));
                }
            }
            var before = s_touching;
            s_touching = now;
            foreach (var pair in now)
                if (!before.Contains(pair)) Send(pair, "OnTriggerEnter");
            foreach (var pair in before)
                if (!now.Contains(pair) && pair.Item1.Live && pair.Item2.Live) Send(pair, "OnTriggerExit");
        }

        static void Send((Collider a, Collider b) pair, string message)
        {
            foreach (var mb in pair.a.gameObject.GetComponents<MonoBehaviour>()) if (mb.m_awoken) Host.CallMessage(mb, message, pair.b, true);
            foreach (var mb in pair.b.gameObject.GetComponents<MonoBehaviour>()) if (mb.m_awoken) Host.CallMessage(mb, message, pair.a, true);
        }
    }
}
