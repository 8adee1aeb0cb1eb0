// Stand-in for Unity's Camera: view settings and ray maths; Render draws nothing.
using System;
using System.Linq;

namespace UnityEngine
{
    public partial class Camera : Behaviour
    {
        /// <summary>The first enabled camera tagged "MainCamera", like Unity.</summary>
        public static Camera main
        {
            get { return FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera")); }
        }

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public int cullingMask { get; set; } = -1;
        public RenderTexture targetTexture { get; set; }

        /// <summary>Nothing is drawn in the stand-in.</summary>
        public void Render() { }

        /// <summary>A ray from the near plane through a screen point (pixels, origin bottom-left).</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            float w = targetTexture != null ? targetTexture.width : Screen.width;
            float h = targetTexture != null ? targetTexture.height : Screen.height;
            float nx = position.x / w * 2f - 1f, ny = position.y / h * 2f - 1f, aspect = w / h;
            var rot = transform.rotation;
            var pos = transform.position;
            if (orthographic)
            {
                var local = new Vector3(nx * orthographicSize * aspect, ny * orthographicSize, nearClipPlane);
                return new Ray(pos + rot * local, rot * Vector3.forward);
            }
            float t = (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);
            var dir = rot * new Vector3(nx * t * aspect, ny * t, 1f);
            return new Ray(pos + dir * nearClipPlane, dir);
        }
    }
}
