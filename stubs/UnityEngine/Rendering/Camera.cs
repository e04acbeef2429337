// Stand-in for the Unity engine's Camera, Light, RenderSettings, GL and Gizmos: state plus real perspective maths; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        static readonly List<Camera> s_Enabled = new List<Camera>();

        public float fieldOfView = 60f;
        public float farClipPlane = 1000f;
        public Color backgroundColor = new Color(0.192f, 0.302f, 0.475f, 0f);

        // The first live, enabled camera on an active object (no tags in this project).
        public static Camera main
        {
            get
            {
                s_Enabled.RemoveAll(c => c == null);
                foreach (Camera c in s_Enabled)
                    if (c.isActiveAndEnabled) return c;
                return null;
            }
        }

        /// <summary>
        /// Read-only and always the full screen's ratio here; Unity's aspect follows the camera's
        /// pixel rect and can be set.
        /// </summary>
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        void OnEnable() { if (!s_Enabled.Contains(this)) s_Enabled.Add(this); }
        void OnDisable() { s_Enabled.Remove(this); }

        float TanHalfFov { get { return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float h = v.z * TanHalfFov;
            return new Vector3((v.x / (h * aspect) + 1f) * 0.5f * Screen.width, (v.y / h + 1f) * 0.5f * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float h = position.z * TanHalfFov;
            Vector3 v = new Vector3((position.x / Screen.width * 2f - 1f) * h * aspect, (position.y / Screen.height * 2f - 1f) * h, position.z);
            return transform.position + transform.rotation * v;
        }
    }

    public class Light : Behaviour
    {
        public Color color = Color.white;
    }

    public static class RenderSettings
    {
        public static Color ambientLight = new Color(0.2f, 0.2f, 0.2f, 1f);
        public static Color fogColor = Color.gray;
    }

    public static class GL
    {
        /// <summary>
        /// Empty here; Unity hands the event id to a native rendering plugin.
        /// </summary>
        public static void IssuePluginEvent(int eventID) { }
    }

    public static class Gizmos
    {
        public static Color color = Color.white;
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }
}
