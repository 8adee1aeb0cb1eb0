// Stand-in only (the engine's part): the webcam frame the host (tests, start example) shows through WebCamTexture.
using System;
using System.IO;

namespace UnityEngine
{
    public static partial class Host
    {
        /// <summary>Frame pixels in Unity's order (row 0 at the bottom), or null when there is no camera.</summary>
        public static Color32[] WebCamPixels;
        public static int WebCamWidth, WebCamHeight;

        static readonly bool webCamResetHooked = HookWebCamReset();
        static bool HookWebCamReset()
        {
            OnReset += () => { WebCamPixels = null; WebCamWidth = WebCamHeight = 0; RenderTexture.active = null; };
            return true;
        }

        /// <summary>Sets the camera frame; px is bottom-up like Texture2D.GetPixels32. Null removes the camera.</summary>
        public static void SetWebCamFrame(Color32[] px, int w, int h)
        {
            if (px != null && px.Length != w * h) throw new ArgumentException("px must hold w*h pixels");
            WebCamPixels = px; WebCamWidth = px == null ? 0 : w; WebCamHeight = px == null ? 0 : h;
        }
    }
}
