// Stand-in for Unity's WebCamTexture and WebCamDevice: the camera shows the frame the host set (Host.SetWebCamFrame).
namespace UnityEngine
{
    public struct WebCamDevice
    {
        internal WebCamDevice(string name, bool front) { this.name = name; isFrontFacing = front; }
        public string name { get; }
        public bool isFrontFacing { get; }
    }

    public partial class WebCamTexture : Texture
    {
        /// <summary>One camera while the host provides a frame, none otherwise.</summary>
        public static WebCamDevice[] devices
        {
            get { return Host.WebCamPixels != null ? new[] { new WebCamDevice("Host camera", false) } : new WebCamDevice[0]; }
        }

        public WebCamTexture() { name = ""; }
        public WebCamTexture(int requestedWidth, int requestedHeight) : this() { }

        public bool isPlaying { get; private set; }
        public void Play() { isPlaying = true; }
        public void Stop() { isPlaying = false; }

        bool HasFrame { get { return isPlaying && Host.WebCamPixels != null; } }
        /// <summary>True on each frame while a camera frame is being delivered.</summary>
        public bool didUpdateThisFrame { get { return HasFrame; } }
        /// <summary>The host's frames come upright and unmirrored.</summary>
        public int videoRotationAngle { get { return 0; } }
        public bool videoVerticallyMirrored { get { return false; } }
        /// <summary>16x16 until frames arrive, like Unity.</summary>
        public override int width { get { return HasFrame ? Host.WebCamWidth : 16; } }
        public override int height { get { return HasFrame ? Host.WebCamHeight : 16; } }

        public Color GetPixel(int x, int y)
        {
            if (!HasFrame) return Color.clear;
            return Host.WebCamPixels[Wrap(y, Host.WebCamHeight) * Host.WebCamWidth + Wrap(x, Host.WebCamWidth)];
        }

        public Color32[] GetPixels32(Color32[] colors = null)
        {
            int n = width * height;
            if (colors == null || colors.Length != n) colors = new Color32[n];
            if (HasFrame) System.Array.Copy(Host.WebCamPixels, colors, n);
            else System.Array.Clear(colors, 0, n);
            return colors;
        }
    }
}
