// Stand-in for OpenCV for Unity's Mat and value types: 8-bit matrices with 1, 3 or 4 channels.
using System;

namespace OpenCVForUnity
{
    public static class CvType
    {
        public const int CV_8UC4 = 24;

        internal static int Channels(int type)
        {
            // Any type that is not 8-bit throws NotSupportedException in this stub; OpenCV
            // supports the other depths (16-bit, 32-bit float and so on).
            if ((type & 7) != 0) throw new NotSupportedException("only 8-bit Mats: type " + type);
            return (type >> 3) + 1;
        }
    }

    public class Mat
    {
        // Data may be shared with another Mat (ROI): element (y, x, k) is at d[off + y * step + x * ch + k].
        internal byte[] d;
        internal int off, step, r, c, ch = 1;

        public Mat() { }
        public Mat(int rows, int cols, int type) { Create(rows, cols, CvType.Channels(type)); }
        public Mat(Size size, int type) : this((int)size.height, (int)size.width, type) { }
        public Mat(Size size, int type, Scalar s) : this(size, type) { for (int i = 0; i < d.Length; i++) d[i] = (byte)s.val[i % ch]; }

        public Mat(Mat m, Rect roi)
        {
            if (roi.x < 0 || roi.y < 0 || roi.width < 0 || roi.height < 0 || roi.x + roi.width > m.c || roi.y + roi.height > m.r)
                throw new ArgumentException("ROI " + roi + " is outside the " + m.c + "x" + m.r + " Mat");
            d = m.d; step = m.step; ch = m.ch; r = roi.height; c = roi.width;
            off = m.off + roi.y * step + roi.x * ch;
        }

        public int rows() => r;
        public int cols() => c;
        public int width() => c;
        public int height() => r;

        internal bool Empty => d == null || r * c == 0;

        // Like Mat::create: keeps the data (and a shared ROI) when size and channels already match.
        internal void Create(int rows, int cols, int channels)
        {
            if (d != null && r == rows && c == cols && ch == channels) return;
            d = new byte[rows * cols * channels];
            off = 0; step = cols * channels; r = rows; c = cols; ch = channels;
        }

        internal byte[] Pack()
        {
            var o = new byte[r * c * ch];
            for (int y = 0; y < r; y++) Buffer.BlockCopy(d, off + y * step, o, y * c * ch, c * ch);
            return o;
        }

        internal void Put(int rows, int cols, int channels, byte[] src)
        {
            Create(rows, cols, channels);
            for (int y = 0; y < r; y++) Buffer.BlockCopy(src, y * c * ch, d, off + y * step, c * ch);
        }

        public void copyTo(Mat dst)
        {
            if (dst == this) return;
            if (Empty) dst.release(); else dst.Put(r, c, ch, Pack());
        }

        // An empty mask copies everything; new destination memory starts at zero, as in OpenCV.
        public void copyTo(Mat dst, Mat mask)
        {
            if (mask == null || mask.Empty) { copyTo(dst); return; }
            if (mask.r != r || mask.c != c || (mask.ch != 1 && mask.ch != ch))
                throw new ArgumentException("copyTo: the mask must be 8UC1 (or have the source's channels) and the source's size");
            byte[] s = Pack(), m = mask.Pack();
            dst.Create(r, c, ch);
            for (int y = 0; y < r; y++)
                for (int x = 0; x < c; x++)
                    for (int k = 0; k < ch; k++)
                    {
                        int i = (y * c + x) * ch + k;
                        if (m[mask.ch == 1 ? y * c + x : i] != 0) dst.d[dst.off + y * dst.step + x * ch + k] = s[i];
                    }
        }

        public void release() { d = null; off = step = r = c = 0; }
    }

    public class MatOfPoint : Mat
    {
        internal Point[] p = new Point[0];
        public Point[] toArray() => (Point[])p.Clone();
    }

    public class MatOfPoint2f : Mat
    {
        internal Point[] p;
        /// <summary>
        /// This stub only keeps a copy of the points, and the Mat itself stays empty with 0 rows.
        /// OpenCV for Unity instead stores them as an n-by-1 two-channel float Mat.
        /// </summary>
        public MatOfPoint2f(params Point[] a) { p = (Point[])a.Clone(); }
    }

    public class MatOfRect : Mat
    {
        internal Rect[] rects = new Rect[0];
        public Rect[] toArray() => (Rect[])rects.Clone();
    }

    public class Point
    {
        public double x, y;
        public Point() { }
        public Point(double x, double y) { this.x = x; this.y = y; }
    }

    public class Size
    {
        public double width, height;
        public Size() { }
        public Size(double width, double height) { this.width = width; this.height = height; }
    }

    public class Scalar
    {
        public double[] val;
        public Scalar(double v0, double v1, double v2, double v3 = 0) { val = new[] { v0, v1, v2, v3 }; }
    }

    public class Rect
    {
        public int x, y, width, height;
        public Rect(int x, int y, int width, int height) { this.x = x; this.y = y; this.width = width; this.height = height; }
        public override string ToString() => "{" + x + ", " + y + ", " + width + "x" + height + "}";
    }
}
