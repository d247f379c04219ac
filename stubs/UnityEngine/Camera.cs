// Stand-in for the Unity engine: Camera, with a real perspective projection onto Screen.width x Screen.height
// (pixels from the bottom left; z is the distance in front of the camera). Nothing is rendered.
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        private float m_FieldOfView = 60f;
        private float m_NearClipPlane = 0.3f;
        private float m_FarClipPlane = 1000f;
        private int m_CullingMask = -1;

        /// <summary>Vertical field of view in degrees.</summary>
        public float fieldOfView { get { return m_FieldOfView; } set { m_FieldOfView = value; } }
        public float nearClipPlane { get { return m_NearClipPlane; } set { m_NearClipPlane = value; } }
        public float farClipPlane { get { return m_FarClipPlane; } set { m_FarClipPlane = value; } }
        public int cullingMask { get { return m_CullingMask; } set { m_CullingMask = value; } }

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main { get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera")); } }
        /// <summary>The enabled cameras on active objects.</summary>
        public static Camera[] allCameras { get { return FindObjectsOfType<Camera>(); } }
        public static int allCamerasCount { get { return allCameras.Length; } }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float tan = HalfHeight();
            return new Vector3((local.x / (local.z * tan * Aspect()) + 1f) * 0.5f * Screen.width,
                (local.y / (local.z * tan) + 1f) * 0.5f * Screen.height, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float tan = HalfHeight();
            var local = new Vector3((position.x / Mathf.Max(Screen.width, 1) * 2f - 1f) * position.z * tan * Aspect(),
                (position.y / Mathf.Max(Screen.height, 1) * 2f - 1f) * position.z * tan, position.z);
            return transform.position + transform.rotation * local;
        }

        /// <summary>From the near plane through the screen point.</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            Vector3 origin = ScreenToWorldPoint(new Vector3(position.x, position.y, m_NearClipPlane));
            return new Ray(origin, origin - transform.position);
        }

        private float HalfHeight() { return Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad); }

        private static float Aspect() { return (float)Mathf.Max(Screen.width, 1) / Mathf.Max(Screen.height, 1); }
    }
}
