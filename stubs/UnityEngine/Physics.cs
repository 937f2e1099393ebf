// Stand-in of Unity's Physics: gravity, Raycast against oriented boxes, the fixed step with trigger/collision messages, mouse events.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    public struct RaycastHit
    {
        internal Collider m_Collider;
        internal Vector3 m_Point, m_Normal;
        internal float m_Distance;

        public Collider collider { get { return m_Collider; } }
        public Vector3 point { get { return m_Point; } }
        public Vector3 normal { get { return m_Normal; } }
        public float distance { get { return m_Distance; } }
    }

    public class Collision
    {
        internal Collision(Collider other) { collider = other; }
        public Collider collider { get; private set; }
        public GameObject gameObject { get { return collider.gameObject; } }
        public Transform transform { get { var rb = collider.attachedRigidbody; return rb ? rb.transform : collider.transform; } }
    }

    public class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        const float TriggerSlop = 1e-4f;    // a trigger pair must overlap by more than this
        const float ContactOffset = 1e-3f;  // solid pairs touch within this gap

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            return Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            hitInfo = default(RaycastHit);
            float len = direction.magnitude;
            if (len < 1e-7f) return false;
            var dir = direction / len;
            bool found = false;
            foreach (var c in Engine.Live<Collider>())
            {
                if (!c.enabled || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (!c.GetBox(out var ctr, out var a0, out var a1, out var a2)) continue;
                if (!RayBox(origin, dir, ctr, a0, a1, a2, out float t, out Vector3 n) || t > maxDistance) continue;
                if (found && t >= hitInfo.m_Distance) continue;
                found = true;
                hitInfo = new RaycastHit { m_Collider = c, m_Distance = t, m_Point = origin + dir * t, m_Normal = n };
            }
            return found;
        }

        // Ray against the box c + s0 a0 + s1 a1 + s2 a2 (|si| <= 1); a ray starting inside does not hit (as Unity).
        static bool RayBox(Vector3 o, Vector3 d, Vector3 c, Vector3 a0, Vector3 a1, Vector3 a2, out float t, out Vector3 normal)
        {
            t = 0f;
            normal = Vector3.zero;
            var f = new[] { Vector3.Cross(a1, a2), Vector3.Cross(a2, a0), Vector3.Cross(a0, a1) };
            float det = Vector3.Dot(a0, f[0]);
            if (Math.Abs(det) < 1e-12f) return false;
            var rel = o - c;
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            for (int i = 0; i < 3; i++)
            {
                var g = f[i] / det;  // s_i(point) = g . (point - c)
                float p = Vector3.Dot(g, rel), q = Vector3.Dot(g, d);
                if (Math.Abs(q) < 1e-12f)
                {
                    if (Math.Abs(p) > 1f) return false;
                    continue;
                }
                float t1 = (-1f - p) / q, t2 = (1f - p) / q;
                float near = Math.Min(t1, t2), far = Math.Max(t1, t2);
                if (near > tmin) { tmin = near; normal = q > 0f ? -g : g; }
                if (far < tmax) tmax = far;
                if (tmin > tmax) return false;
            }
            if (tmin < 0f) return false;
            t = tmin;
            normal = normal.normalized;
            return true;
        }

        class Shape
        {
            public Collider col;
            public Rigidbody rb;
            public bool dynamic;
            public Vector3 c, a0, a1, a2, min, max;
            public void Move(Vector3 delta) { c += delta; min += delta; max += delta; }
        }

        struct Pair : IEquatable<Pair>
        {
            public Collider a, b;
            public bool trigger;
            public bool Equals(Pair o) { return ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b) || ReferenceEquals(a, o.b) && ReferenceEquals(b, o.a); }
            public override bool Equals(object o) { return o is Pair p && Equals(p); }
            public override int GetHashCode() { return RuntimeHelpers.GetHashCode(a) ^ RuntimeHelpers.GetHashCode(b); }
        }

        static Dictionary<Pair, bool> pairs = new Dictionary<Pair, bool>();

        internal static void Simulate(float dt)
        {
            foreach (var rb in Engine.Live<Rigidbody>().ToList()) if (rb) rb.Step(dt, gravity);

            var shapes = new List<Shape>();
            foreach (var col in Engine.Live<Collider>())
            {
                if (!col.enabled || !col.GetBox(out var c, out var a0, out var a1, out var a2)) continue;
                var ext = new Vector3(
                    Math.Abs(a0.x) + Math.Abs(a1.x) + Math.Abs(a2.x),
                    Math.Abs(a0.y) + Math.Abs(a1.y) + Math.Abs(a2.y),
                    Math.Abs(a0.z) + Math.Abs(a1.z) + Math.Abs(a2.z));
                var rb = col.attachedRigidbody;
                shapes.Add(new Shape { col = col, rb = rb, dynamic = rb && !rb.isKinematic, c = c, a0 = a0, a1 = a1, a2 = a2, min = c - ext, max = c + ext });
            }
            shapes.Sort((p, q) => p.min.x.CompareTo(q.min.x));

            var now = new Dictionary<Pair, bool>();
            for (int i = 0; i < shapes.Count; i++)
            {
                var A = shapes[i];
                for (int j = i + 1; j < shapes.Count && shapes[j].min.x <= A.max.x + ContactOffset; j++)
                {
                    var B = shapes[j];
                    if (A.rb != null && ReferenceEquals(A.rb, B.rb)) continue;
                    bool trigger = A.col.isTrigger || B.col.isTrigger;
                    // Unity's matrix: triggers need a Rigidbody on one side, contacts need a non-kinematic one.
                    if (trigger ? A.rb == null && B.rb == null : !A.dynamic && !B.dynamic) continue;
                    if (A.min.y > B.max.y + ContactOffset || B.min.y > A.max.y + ContactOffset ||
                        A.min.z > B.max.z + ContactOffset || B.min.z > A.max.z + ContactOffset) continue;
                    if (!Overlap(A, B, trigger ? TriggerSlop : -ContactOffset, out float depth, out Vector3 n)) continue;
                    now[new Pair { a = A.col, b = B.col }] = trigger;
                    // Only a pair of one dynamic body and one static or kinematic body is pushed
                    // apart, with no mass, bounce or friction; this step does not push two dynamic
                    // bodies apart and only records their pair for the messages, whereas Unity's
                    // solver separates both.
                    if (!trigger && A.dynamic != B.dynamic && depth > 0f)
                    {
                        if (A.dynamic) Resolve(A.rb, n * -1f, depth, shapes);
                        else Resolve(B.rb, n, depth, shapes);
                    }
                }
            }

            // Only Enter and Exit messages are sent; Unity also sends OnTriggerStay and
            // OnCollisionStay on each step that a pair stays in contact, which this stub never
            // does.
            var events = new List<KeyValuePair<string, Pair>>();
            foreach (var kv in pairs)
                if (!now.TryGetValue(kv.Key, out bool kind))
                {
                    if (kv.Key.a.IsLive && kv.Key.b.IsLive) events.Add(new KeyValuePair<string, Pair>(kv.Value ? "OnTriggerExit" : "OnCollisionExit", new Pair { a = kv.Key.a, b = kv.Key.b, trigger = kv.Value }));
                }
            foreach (var kv in now)
                if (!pairs.TryGetValue(kv.Key, out bool kind) || kind != kv.Value)
                    events.Add(new KeyValuePair<string, Pair>(kv.Value ? "OnTriggerEnter" : "OnCollisionEnter", new Pair { a = kv.Key.a, b = kv.Key.b, trigger = kv.Value }));
            pairs = now;

            foreach (var e in events)
            {
                var p = e.Value;
                if (!p.a.IsLive || !p.b.IsLive) continue;
                Send(e.Key, p.a, p.b, p.trigger);
                Send(e.Key, p.b, p.a, p.trigger);
            }
        }

        static void Send(string message, Collider self, Collider other, bool trigger)
        {
            object arg = trigger ? (object)other : new Collision(other);
            var go = self.gameObject;
            go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
            var rb = self.attachedRigidbody;
            if (rb && rb.gameObject != go) rb.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
        }

        // Push the dynamic body out along n (pointing away from the other side) and drop its velocity into the surface.
        static void Resolve(Rigidbody rb, Vector3 n, float depth, List<Shape> shapes)
        {
            var delta = n * depth;
            rb.transform.position += delta;
            foreach (var s in shapes) if (ReferenceEquals(s.rb, rb)) s.Move(delta);
            var v = rb.velocity;
            float vn = Vector3.Dot(v, n);
            if (vn < 0f) rb.velocity = v - n * vn;
        }

        // Separating axes of two boxes; depth and n (from A to B) along the face axis of least penetration.
        static bool Overlap(Shape A, Shape B, float minPenetration, out float depth, out Vector3 n)
        {
            depth = float.PositiveInfinity;
            n = Vector3.up;
            var ea = new[] { A.a0, A.a1, A.a2 };
            var eb = new[] { B.a0, B.a1, B.a2 };
            var axes = new List<Vector3>(15)
            {
                Vector3.Cross(A.a1, A.a2), Vector3.Cross(A.a2, A.a0), Vector3.Cross(A.a0, A.a1),
                Vector3.Cross(B.a1, B.a2), Vector3.Cross(B.a2, B.a0), Vector3.Cross(B.a0, B.a1),
            };
            foreach (var x in ea) foreach (var y in eb) axes.Add(Vector3.Cross(x, y));
            var d = B.c - A.c;
            for (int k = 0; k < axes.Count; k++)
            {
                var L = axes[k];
                float len = L.magnitude;
                if (len < 1e-9f) continue;
                L /= len;
                float ra = Math.Abs(Vector3.Dot(A.a0, L)) + Math.Abs(Vector3.Dot(A.a1, L)) + Math.Abs(Vector3.Dot(A.a2, L));
                float rb = Math.Abs(Vector3.Dot(B.a0, L)) + Math.Abs(Vector3.Dot(B.a1, L)) + Math.Abs(Vector3.Dot(B.a2, L));
                float dist = Vector3.Dot(d, L);
                float pen = ra + rb - Math.Abs(dist);
                if (pen <= minPenetration) return false;
                if (k < 6 && pen < depth) { depth = pen; n = dist < 0f ? L * -1f : L; }
            }
            return true;
        }

        static GameObject mouseTarget;

        /// <summary>
        /// Only OnMouseDown and OnMouseUp are sent, found with a ray through Camera.main; Unity
        /// also sends OnMouseEnter, OnMouseOver, OnMouseExit, OnMouseDrag and OnMouseUpAsButton.
        /// </summary>
        internal static void SendMouseEvents()
        {
            if (Input.MouseDownThisFrame)
            {
                mouseTarget = null;
                var cam = Camera.main;
                if (cam && Raycast(cam.ScreenPointToRay(Input.mousePosition), out var hit, cam.farClipPlane - cam.nearClipPlane, DefaultRaycastLayers))
                {
                    // Unity sends them to the Rigidbody's object when the collider has one, else to the collider's object.
                    var rb = hit.collider.attachedRigidbody;
                    mouseTarget = rb ? rb.gameObject : hit.collider.gameObject;
                    mouseTarget.SendMessage("OnMouseDown", null, SendMessageOptions.DontRequireReceiver);
                }
            }
            if (Input.MouseUpThisFrame)
            {
                if (mouseTarget) mouseTarget.SendMessage("OnMouseUp", null, SendMessageOptions.DontRequireReceiver);
                mouseTarget = null;
            }
        }
    }
}
