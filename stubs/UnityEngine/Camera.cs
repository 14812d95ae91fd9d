// Stand-in for the Unity engine: Camera (orthographic screen and world conversions) and Screen
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Screen
    {
        /// <summary>
        /// Unity reports the display size through read-only values; here these are fixed, writable
        /// fields.
        /// </summary>
        public static int width = 1080;
        public static int height = 1920;
    }

    public class Camera : Behaviour
    {
        internal static List<Camera> all = new List<Camera>();
        private const float near = 0.3f;

        public float orthographicSize = 5f;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);

        public Camera()
        {
            all.Add(this);
        }

        public static Camera main
        {
            get
            {
                all.RemoveAll(c => c.destroyed);
                return all.Find(c => c.enabled && c.tag == "MainCamera" && c.go.activeInHierarchy);
            }
        }

        public float aspect { get { return Screen.width / (float)Screen.height; } }

        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            // The projection is always orthographic here, unlike a Unity perspective camera.
            float vx = (p.x / Screen.width * 2f - 1f) * orthographicSize * aspect;
            float vy = (p.y / Screen.height * 2f - 1f) * orthographicSize;
            return transform.position + transform.rotation * new Vector3(vx, vy, p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 w)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (w - transform.position);
            return new Vector3((v.x / (orthographicSize * aspect) + 1f) * 0.5f * Screen.width, (v.y / orthographicSize + 1f) * 0.5f * Screen.height, v.z);
        }

        public Ray ScreenPointToRay(Vector3 p)
        {
            return new Ray(ScreenToWorldPoint(new Vector3(p.x, p.y, near)), transform.forward);
        }
    }
}
