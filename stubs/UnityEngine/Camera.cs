// Stand-in of Unity's Camera: main, its settings, perspective screen/world maths from its transform; nothing is drawn.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }

    public class Camera : Behaviour
    {
        [SerializeField] float m_FieldOfView = 60f;
        [SerializeField] float m_NearClipPlane = 0.3f;
        [SerializeField] float m_FarClipPlane = 1000f;
        [SerializeField] Color m_BackgroundColor = new Color(49f / 255f, 77f / 255f, 121f / 255f, 5f / 255f);
        [SerializeField] RenderingPath m_RenderingPath = RenderingPath.UsePlayerSettings;
        [SerializeField] RenderTexture m_TargetTexture;

        public static Camera main
        {
            get { return Engine.Live<Camera>().FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera"); }
        }

        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
        public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
        public Color backgroundColor { get { return m_BackgroundColor; } set { m_BackgroundColor = value; } }
        public RenderTexture targetTexture { get { return m_TargetTexture; } set { m_TargetTexture = value; } }
        // The player settings of a mobile build render forward.
        public RenderingPath actualRenderingPath { get { return m_RenderingPath == RenderingPath.UsePlayerSettings ? RenderingPath.Forward : m_RenderingPath; } }
        /// <summary>
        /// This aspect is read-only and taken from the screen. Unity's aspect can also be set, and
        /// the camera's viewport rect can make it differ.
        /// </summary>
        public float aspect { get { return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f; } }

        public void Render() { }

        float TanHalfFov { get { return (float)Math.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad); } }

        // Screen origin bottom-left, in pixels; the camera looks along +Z of its transform.
        public Ray ScreenPointToRay(Vector3 position)
        {
            float ty = TanHalfFov, tx = ty * aspect;
            var local = new Vector3((2f * position.x / Screen.width - 1f) * tx, (2f * position.y / Screen.height - 1f) * ty, 1f);
            var dir = transform.TransformDirection(local);
            return new Ray(transform.position + dir * m_NearClipPlane, dir);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var p = transform.InverseTransformDirection(position - transform.position);
            float ty = TanHalfFov, tx = ty * aspect;
            return new Vector3((p.x / (p.z * tx) + 1f) * 0.5f * Screen.width, (p.y / (p.z * ty) + 1f) * 0.5f * Screen.height, p.z);
        }
    }
}
