// Stand-in for OpenCV for Unity's Utils (texture <-> Mat with the vertical flip, StreamingAssets paths) and CascadeClassifier.
using System;
using System.IO;
using UnityEngine;

namespace OpenCVForUnity
{
    public static class Utils
    {
        // Unity pixel arrays start at the bottom row; Mat row 0 is the top row.
        public static void texture2DToMat(Texture2D texture2D, Mat mat)
        {
            if (mat.c != texture2D.width || mat.r != texture2D.height || mat.ch != 4)
                throw new ArgumentException("texture2DToMat: the Mat must be CV_8UC4 and the texture's size");
            PixelsToMat(texture2D.GetPixels32(), mat);
        }

        internal static void PixelsToMat(Color32[] px, Mat mat)
        {
            int w = mat.c, h = mat.r;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    Color32 p = px[(h - 1 - y) * w + x];
                    int i = mat.off + y * mat.step + x * 4;
                    mat.d[i] = p.r; mat.d[i + 1] = p.g; mat.d[i + 2] = p.b; mat.d[i + 3] = p.a;
                }
        }

        // 8UC4 is RGBA, 8UC3 RGB, 8UC1 grey; alpha is 255 when the Mat has none.
        public static void matToTexture2D(Mat mat, Texture2D texture2D, Color32[] bufferColors)
        {
            int w = mat.c, h = mat.r, ch = mat.ch;
            if (w != texture2D.width || h != texture2D.height)
                throw new ArgumentException("matToTexture2D: the Mat and the texture must have the same size");
            if (bufferColors == null || bufferColors.Length != w * h) bufferColors = new Color32[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    int i = mat.off + y * mat.step + x * ch;
                    byte r = mat.d[i], g = ch == 1 ? r : mat.d[i + 1], b = ch == 1 ? r : mat.d[i + 2];
                    bufferColors[(h - 1 - y) * w + x] = new Color32(r, g, b, ch == 4 ? mat.d[i + 3] : (byte)255);
                }
            texture2D.SetPixels32(bufferColors);
            texture2D.Apply();
        }

        // The file's path under StreamingAssets, or "" when it is not there.
        public static string getFilePath(string filepath, bool refresh = false)
        {
            string path = Path.Combine(Application.streamingAssetsPath, filepath);
            return File.Exists(path) ? path : "";
        }
    }

    // Loads the cascade file's text; detection itself is not modelled and finds nothing.
    public class CascadeClassifier
    {
        string xml;

        public bool load(string filename)
        {
            xml = !string.IsNullOrEmpty(filename) && File.Exists(filename) ? File.ReadAllText(filename) : null;
            if (xml != null && !xml.Contains("cascade")) xml = null;
            return !empty();
        }

        public bool empty() => xml == null;

        public void detectMultiScale(Mat image, MatOfRect objects, double scaleFactor, int minNeighbors, int flags, Size minSize, Size maxSize)
        {
            objects.rects = new Rect[0];
        }
    }
}
