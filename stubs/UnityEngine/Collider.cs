// Stand-in of Unity's Collider and BoxCollider: an oriented box through the transform, used by Physics.
using System;

namespace UnityEngine
{
    public class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] bool m_IsTrigger;

        public bool enabled { get { return m_Enabled; } set { m_Enabled = value; } }
        public bool isTrigger { get { return m_IsTrigger; } set { m_IsTrigger = value; } }

        public Rigidbody attachedRigidbody
        {
            get
            {
                for (var t = transform; t != null; t = t.parent)
                {
                    var rb = t.gameObject.GetComponent<Rigidbody>();
                    if (rb) return rb;
                }
                return null;
            }
        }

        internal bool IsLive { get { return this && m_Enabled && gameObject.activeInHierarchy; } }

        // World box: centre c and half-axis vectors a0, a1, a2 (the box is c + s0 a0 + s1 a1 + s2 a2, |si| <= 1).
        internal virtual bool GetBox(out Vector3 c, out Vector3 a0, out Vector3 a1, out Vector3 a2)
        {
            // Types that don't override this give no box, so only BoxCollider has a shape here; in
            // Unity each collider type has its own.
            c = a0 = a1 = a2 = Vector3.zero;
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center = Vector3.zero;
        [SerializeField] Vector3 m_Size = Vector3.one;

        public Vector3 center { get { return m_Center; } set { m_Center = value; } }
        public Vector3 size { get { return m_Size; } set { m_Size = value; } }

        internal override bool GetBox(out Vector3 c, out Vector3 a0, out Vector3 a1, out Vector3 a2)
        {
            var m = transform.localToWorldMatrix;
            c = m.MultiplyPoint3x4(m_Center);
            a0 = m.MultiplyVector(new Vector3(m_Size.x * 0.5f, 0f, 0f));
            a1 = m.MultiplyVector(new Vector3(0f, m_Size.y * 0.5f, 0f));
            a2 = m.MultiplyVector(new Vector3(0f, 0f, m_Size.z * 0.5f));
            return true;
        }
    }
}
