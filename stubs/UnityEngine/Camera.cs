// Stand-in for the engine's Camera: Camera.main and a plain perspective projection over its viewport rect; renders nothing.
using System;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public RenderTexture targetTexture { get; set; }

        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsOfType<Camera>()) if (c.enabled && c.CompareTag("MainCamera")) return c;
                return null;
            }
        }

        Rect PixelRect
        {
            get
            {
                float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
                return new Rect(rect.x * w, rect.y * h, rect.width * w, rect.height * h);
            }
        }
        float Aspect { get { var r = PixelRect; return r.height > 0 ? r.width / r.height : 1f; } }
        float Focal => 1f / MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            var v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            var z = MathF.Abs(v.z) < 1e-6f ? 1e-6f : v.z;
            return new Vector3((v.x * Focal / Aspect / z + 1f) * 0.5f, (v.y * Focal / z + 1f) * 0.5f, v.z);
        }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var vp = WorldToViewportPoint(p); var pr = PixelRect;
            return new Vector3(pr.x + vp.x * pr.width, pr.y + vp.y * pr.height, vp.z);
        }
        // From the near plane through the screen point.
        public Ray ScreenPointToRay(Vector3 sp)
        {
            var pr = PixelRect;
            float nx = (sp.x - pr.x) / pr.width * 2f - 1f, ny = (sp.y - pr.y) / pr.height * 2f - 1f, n = nearClipPlane;
            var near = new Vector3(nx * Aspect / Focal * n, ny / Focal * n, n);
            return new Ray(transform.position + transform.rotation * near, transform.rotation * near);
        }
    }

    public static class Screen
    {
        /// <summary>
        /// These are settable here and default to 1920 by 1080; in Unity they are read-only and
        /// report the actual window size.
        /// </summary>
        public static int width { get; set; } = 1920;
        public static int height { get; set; } = 1080;
    }
}
