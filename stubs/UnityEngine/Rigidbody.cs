// Stand-in of Unity's Rigidbody: velocity, forces and MovePosition, integrated by Physics each fixed step.
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

    public class Rigidbody : Component
    {
        [SerializeField] float m_Mass = 1f;
        [SerializeField] bool m_UseGravity = true;
        [SerializeField] bool m_IsKinematic;
        [NonSerialized] Vector3 m_Velocity;
        [NonSerialized] Vector3 m_Acceleration;   // accumulated per step (Force / mass, Acceleration)
        [NonSerialized] Vector3 m_DeltaVelocity;  // accumulated per step (Impulse / mass, VelocityChange)
        [NonSerialized] bool m_HasMove;
        [NonSerialized] Vector3 m_MoveTarget;

        public Vector3 velocity { get { return m_Velocity; } set { m_Velocity = value; } }
        public float mass { get { return m_Mass; } set { m_Mass = Math.Max(value, 1e-7f); } }
        public bool useGravity { get { return m_UseGravity; } set { m_UseGravity = value; } }
        public bool isKinematic { get { return m_IsKinematic; } set { m_IsKinematic = value; } }

        public void AddForce(Vector3 force) { AddForce(force, ForceMode.Force); }
        public void AddForce(Vector3 force, ForceMode mode)
        {
            switch (mode)
            {
                case ForceMode.Force: m_Acceleration += force / m_Mass; break;
                case ForceMode.Acceleration: m_Acceleration += force; break;
                case ForceMode.Impulse: m_DeltaVelocity += force / m_Mass; break;
                case ForceMode.VelocityChange: m_DeltaVelocity += force; break;
            }
        }

        public void MovePosition(Vector3 position)
        {
            m_HasMove = true;
            m_MoveTarget = position;
        }

        internal void Step(float dt, Vector3 gravity)
        {
            if (m_HasMove) transform.position = m_MoveTarget;
            if (!m_IsKinematic)
            {
                var acc = m_Acceleration + (m_UseGravity ? gravity : Vector3.zero);
                m_Velocity += acc * dt + m_DeltaVelocity;
                transform.position += m_Velocity * dt;
            }
            m_Acceleration = m_DeltaVelocity = Vector3.zero;
            m_HasMove = false;
        }
    }
}
