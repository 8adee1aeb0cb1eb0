// Stand-in for OpenCV for Unity's Core: flip, split and inRange on 8-bit Mats.
using System;
using System.Collections.Generic;

namespace OpenCVForUnity
{
    public static class Core
    {
        // flipCode 0: upside down; > 0: left-right; < 0: both.
        public static void flip(Mat src, Mat dst, int flipCode)
        {
            int R = src.r, C = src.c, ch = src.ch;
            byte[] s = src.Pack(), o = new byte[s.Length];
            for (int y = 0; y < R; y++)
                for (int x = 0; x < C; x++)
                {
                    int sy = flipCode <= 0 ? R - 1 - y : y, sx = flipCode != 0 ? C - 1 - x : x;
                    Buffer.BlockCopy(s, (sy * C + sx) * ch, o, (y * C + x) * ch, ch);
                }
            dst.Put(R, C, ch, o);
        }

        // Like the Java/C# wrapper, the list is cleared and refilled with one 8UC1 Mat per channel.
        public static void split(Mat m, List<Mat> mv)
        {
            mv.Clear();
            byte[] s = m.Pack();
            int n = m.r * m.c;
            for (int k = 0; k < m.ch; k++)
            {
                var o = new byte[n];
                for (int i = 0; i < n; i++) o[i] = s[i * m.ch + k];
                var p = new Mat();
                p.Put(m.r, m.c, 1, o);
                mv.Add(p);
            }
        }

        // dst (8UC1) is 255 where every channel lies within [lowerb, upperb], else 0.
        public static void inRange(Mat src, Scalar lowerb, Scalar upperb, Mat dst)
        {
            int n = src.r * src.c, ch = src.ch;
            byte[] s = src.Pack(), o = new byte[n];
            for (int i = 0; i < n; i++)
            {
                bool ok = true;
                for (int k = 0; k < ch && ok; k++)
                {
                    int v = s[i * ch + k];
                    ok = v >= lowerb.val[k] && v <= upperb.val[k];
                }
                o[i] = ok ? (byte)255 : (byte)0;
            }
            dst.Put(src.r, src.c, 1, o);
        }
    }
}
