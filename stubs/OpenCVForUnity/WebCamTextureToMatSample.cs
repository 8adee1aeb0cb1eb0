// Stand-in for OpenCV for Unity's WebCamTextureToMatSample (the project's copy with a public rgbaMat).
using OpenCVForUnity;
using UnityEngine;

namespace OpenCVForUnitySample
{
    // Plays the webcam, keeps the newest frame in rgbaMat (RGBA, row 0 at the top) and shows it on this object.
    public class WebCamTextureToMatSample : MonoBehaviour
    {
        public Mat rgbaMat;
        WebCamTexture webCamTexture;
        Texture2D texture;
        Color32[] colors;

        void Start()
        {
            webCamTexture = new WebCamTexture(640, 480);
            webCamTexture.Play();
        }

        void Update()
        {
            if (webCamTexture == null || !webCamTexture.isPlaying || !webCamTexture.didUpdateThisFrame) return;
            int w = webCamTexture.width, h = webCamTexture.height;
            if (rgbaMat == null || rgbaMat.cols() != w || rgbaMat.rows() != h)
            {
                rgbaMat = new Mat(h, w, CvType.CV_8UC4);
                colors = new Color32[w * h];
                texture = new Texture2D(w, h, TextureFormat.RGBA32, false);
                var rend = GetComponent<Renderer>();
                if (rend != null) rend.material.mainTexture = texture;
                transform.localScale = new Vector3(w, h, 1);
            }
            Utils.PixelsToMat(webCamTexture.GetPixels32(), rgbaMat);
            Utils.matToTexture2D(rgbaMat, texture, colors);
        }

        void OnDisable()
        {
            if (webCamTexture != null) webCamTexture.Stop();
        }
    }
}
