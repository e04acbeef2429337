// Stand-in for the Unity engine's physics queries: box/sphere colliders, ray casts, layers and swept trigger detection.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityStub;

namespace UnityEngine
{
    public abstract class Collider : Component
    {
        internal bool m_Enabled = true;
        bool m_IsTrigger;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

        internal abstract Physics.Shape Shape();
        internal bool Live { get { return m_Enabled && !m_Dead && gameObject.ActiveInScene; } }
    }

    public class BoxCollider : Collider
    {
        Vector3 m_Size = Vector3.one;
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        internal override Physics.Shape Shape()
        {
            var s = transform.lossyScale;
            var half = new Vector3(Math.Abs(m_Size.x * s.x), Math.Abs(m_Size.y * s.y), Math.Abs(m_Size.z * s.z)) * 0.5f;
            return new Physics.Shape { Centre = transform.position, Rotation = transform.rotation, Half = half, Radius = Math.Min(half.x, Math.Min(half.y, half.z)) };
        }
    }

    public class SphereCollider : Collider
    {
        Vector3 m_Center;
        float m_Radius = 0.5f;
        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public float radius { get { return m_Radius; } set { m_Radius = value; } }

        internal override Physics.Shape Shape()
        {
            var s = transform.lossyScale;
            float r = m_Radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            return new Physics.Shape { Centre = transform.TransformPoint(m_Center), Rotation = transform.rotation, IsSphere = true, Radius = r };
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
    }

    public struct LayerMask
    {
        /// <summary>
        /// Layer names come from this fixed table rather than the project's layer settings, as in
        /// Unity. An unknown name gives -1, as it does in Unity.
        /// </summary>
        static readonly string[] s_Names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "Targets", "LOD", "Gaze" };
        int m_Mask;

        public static implicit operator int(LayerMask mask) { return mask.m_Mask; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { m_Mask = intVal }; }

        public static int NameToLayer(string layerName) { return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(s_Names, layerName); }
    }

    public static class Physics
    {
        internal struct Shape
        {
            public Vector3 Centre, Half;
            public Quaternion Rotation;
            public bool IsSphere;
            public float Radius;

            // Entry parameter t >= 0 of the line p + d*t into this shape grown by r (0 when p is inside and fromInside); NaN on a miss.
            public float Enter(Vector3 p, Vector3 d, float r, bool fromInside)
            {
                if (IsSphere)
                {
                    var m = p - Centre;
                    float R = Radius + r, a = Vector3.Dot(d, d), b = Vector3.Dot(m, d), c = Vector3.Dot(m, m) - R * R;
                    if (c <= 0f) return fromInside ? 0f : float.NaN;
                    if (a == 0f || b > 0f) return float.NaN;
                    float disc = b * b - a * c;
                    if (disc < 0f) return float.NaN;
                    return (-b - (float)Math.Sqrt(disc)) / a;
                }
                var inv = Quaternion.Inverse(Rotation);
                Vector3 lp = inv * (p - Centre), ld = inv * d, h = Half + Vector3.one * r;
                float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
                for (int i = 0; i < 3; i++)
                {
                    if (Math.Abs(ld[i]) < 1e-9f) { if (Math.Abs(lp[i]) > h[i]) return float.NaN; continue; }
                    float t1 = (-h[i] - lp[i]) / ld[i], t2 = (h[i] - lp[i]) / ld[i];
                    if (t1 > t2) { var x = t1; t1 = t2; t2 = x; }
                    tmin = Math.Max(tmin, t1);
                    tmax = Math.Min(tmax, t2);
                    if (tmin > tmax) return float.NaN;
                }
                if (tmin < 0f) return fromInside && tmax >= 0f ? 0f : float.NaN;
                return tmin;
            }
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            float best = maxDistance;
            bool hit = false;
            foreach (var c in World.Colliders)
            {
                if (!c.Live || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                float t = c.Shape().Enter(ray.origin, ray.direction, 0f, false);
                if (float.IsNaN(t) || t > best) continue;
                best = t;
                hit = true;
                hitInfo = new RaycastHit { collider = c, point = ray.GetPoint(t) };
            }
            return hit;
        }

        // Trigger detection: colliders whose centre moved since the last step are swept against the others. A move longer
        // than MaxSweep in one step is a transform set directly (a teleport): as in Unity, only its end is tested.
        const float MaxSweep = 10f;
        static Dictionary<Collider, Vector3> s_Last = new Dictionary<Collider, Vector3>();
        static readonly HashSet<Tuple<Collider, Collider>> s_Touching = new HashSet<Tuple<Collider, Collider>>();

        internal static void Reset() { s_Last.Clear(); s_Touching.Clear(); }

        static bool Sweep(Shape target, Vector3 from, Vector3 delta, float radius)
        {
            float t = target.Enter(from, delta, radius, true);
            return !float.IsNaN(t) && t <= 1f;
        }

        internal static void Step()
        {
            var live = World.Colliders.Where(c => c.Live).ToList();
            var shapes = live.Select(c => c.Shape()).ToList();
            var moves = new Vector3[live.Count];
            var movers = new List<int>();
            var now = new Dictionary<Collider, Vector3>();
            for (int i = 0; i < live.Count; i++)
            {
                Vector3 last;
                // Only colliders whose centre moved since the last step become movers. A collider
                // that appears already overlapping a trigger, or two that never move, get no
                // OnTriggerEnter. Unity reports a new overlap even without motion.
                if (s_Last.TryGetValue(live[i], out last) && last != shapes[i].Centre)
                {
                    movers.Add(i);
                    if ((shapes[i].Centre - last).magnitude <= MaxSweep) moves[i] = shapes[i].Centre - last;
                }
                now[live[i]] = shapes[i].Centre;
            }
            s_Last = now;
            s_Touching.RemoveWhere(p => !now.ContainsKey(p.Item1) || !now.ContainsKey(p.Item2));

            var entered = new List<Tuple<Collider, Collider>>();
            var done = new HashSet<Tuple<Collider, Collider>>();
            foreach (int i in movers)
                for (int j = 0; j < live.Count; j++)
                {
                    Collider a = live[i], b = live[j];
                    // Any pair in which one collider is a trigger qualifies, with no Rigidbody
                    // check. Unity requires a Rigidbody on one of the two before it sends trigger
                    // messages.
                    if (i == j || a.gameObject == b.gameObject || !(a.isTrigger || b.isTrigger)) continue;
                    var key = a.GetInstanceID() < b.GetInstanceID() ? Tuple.Create(a, b) : Tuple.Create(b, a);
                    if (!done.Add(key)) continue;
                    var rel = moves[i] - moves[j];
                    bool overlap = Sweep(shapes[j], shapes[i].Centre - rel, rel, shapes[i].Radius) || Sweep(shapes[i], shapes[j].Centre + rel, -rel, shapes[j].Radius);
                    // Separating only clears the pair, and a continuing overlap sends nothing.
                    // Unity sends OnTriggerExit and OnTriggerStay in those cases.
                    if (!overlap) s_Touching.Remove(key);
                    else if (s_Touching.Add(key)) entered.Add(key);
                }
            foreach (var p in entered)
            {
                if (p.Item1.Live && p.Item2.Live) World.SendToObject(p.Item1.gameObject, "OnTriggerEnter", p.Item2, true);
                if (p.Item1.Live && p.Item2.Live) World.SendToObject(p.Item2.gameObject, "OnTriggerEnter", p.Item1, true);
            }
        }
    }
}
