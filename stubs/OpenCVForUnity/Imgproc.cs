// Stand-in for OpenCV for Unity's Imgproc: the called functions, with OpenCV's constants and 8-bit scales.
using System;
using System.Collections.Generic;

namespace OpenCVForUnity
{
    public static class Imgproc
    {
        public const int COLOR_RGB2GRAY = 7, COLOR_BGR2HSV = 40, COLOR_RGB2HSV = 41, COLOR_BGR2HSV_FULL = 66, COLOR_RGB2HSV_FULL = 67;
        public const int MORPH_RECT = 0, CV_SHAPE_RECT = 0, MORPH_CLOSE = 3;
        public const int THRESH_BINARY = 0, THRESH_BINARY_INV = 1;
        public const int RETR_EXTERNAL = 0, RETR_CCOMP = 2, CHAIN_APPROX_SIMPLE = 2;

        static byte Sat(double v) => v <= 0 ? (byte)0 : v >= 255 ? (byte)255 : (byte)Math.Round(v);

        // ---- colour conversion (OpenCV's fixed-point formulas, hsv_shift = 12) ----
        static readonly int[] sdiv = new int[256], hdiv180 = new int[256], hdiv256 = new int[256];
        static Imgproc()
        {
            for (int i = 1; i < 256; i++)
            {
                sdiv[i] = (int)Math.Round((255 << 12) / (double)i);
                hdiv180[i] = (int)Math.Round((180 << 12) / (6.0 * i));
                hdiv256[i] = (int)Math.Round((256 << 12) / (6.0 * i));
            }
        }

        public static void cvtColor(Mat src, Mat dst, int code)
        {
            bool gray = code == COLOR_RGB2GRAY, full = code == COLOR_BGR2HSV_FULL || code == COLOR_RGB2HSV_FULL;
            // Only these five codes are converted and any other throws NotSupportedException,
            // while OpenCV's cvtColor handles many more conversions.
            if (!gray && !full && code != COLOR_BGR2HSV && code != COLOR_RGB2HSV) throw new NotSupportedException("cvtColor code " + code);
            if (src.ch != 3 && src.ch != 4) throw new ArgumentException("cvtColor: the source needs 3 or 4 channels");
            int ri = code == COLOR_BGR2HSV || code == COLOR_BGR2HSV_FULL ? 2 : 0, bi = 2 - ri;
            int n = src.r * src.c, ch = src.ch, hr = full ? 256 : 180;
            int[] hdiv = full ? hdiv256 : hdiv180;
            byte[] s = src.Pack(), o = new byte[n * (gray ? 1 : 3)];
            for (int i = 0; i < n; i++)
            {
                int R = s[i * ch + ri], G = s[i * ch + 1], B = s[i * ch + bi];
                if (gray) { o[i] = (byte)((R * 4899 + G * 9617 + B * 1868 + (1 << 13)) >> 14); continue; }
                int v = Math.Max(R, Math.Max(G, B)), diff = v - Math.Min(R, Math.Min(G, B));
                int vr = v == R ? -1 : 0, vg = v == G ? -1 : 0;
                int sat = (diff * sdiv[v] + (1 << 11)) >> 12;
                int h = (vr & (G - B)) + (~vr & ((vg & (B - R + 2 * diff)) + (~vg & (R - G + 4 * diff))));
                h = (h * hdiv[diff] + (1 << 11)) >> 12;
                if (h < 0) h += hr;
                o[i * 3] = Sat(h); o[i * 3 + 1] = Sat(sat); o[i * 3 + 2] = (byte)v;
            }
            dst.Put(src.r, src.c, gray ? 1 : 3, o);
        }

        // For 8-bit data OpenCV floors thresh and rounds maxval; the returned value is the floored thresh.
        public static double threshold(Mat src, Mat dst, double thresh, double maxval, int type)
        {
            // Only the binary and inverted binary types are handled, so OpenCV's other types and
            // its Otsu and triangle flags throw here instead of being applied.
            if (type != THRESH_BINARY && type != THRESH_BINARY_INV) throw new NotSupportedException("threshold type " + type);
            double t = Math.Floor(thresh);
            byte mx = Sat(maxval), hi = type == THRESH_BINARY ? mx : (byte)0, lo = type == THRESH_BINARY ? (byte)0 : mx;
            byte[] s = src.Pack();
            for (int i = 0; i < s.Length; i++) s[i] = s[i] > t ? hi : lo;
            dst.Put(src.r, src.c, src.ch, s);
            return t;
        }

        public static void resize(Mat src, Mat dst, Size dsize)
        {
            int W = (int)dsize.width, H = (int)dsize.height, R = src.r, C = src.c, ch = src.ch;
            if (W <= 0 || H <= 0 || src.Empty) throw new ArgumentException("resize: empty source or size");
            byte[] s = src.Pack(), o = new byte[W * H * ch];
            int[] x0 = new int[W], x1 = new int[W];
            double[] wx = new double[W];
            for (int x = 0; x < W; x++) Coord(x, (double)C / W, C, out x0[x], out x1[x], out wx[x]);
            for (int y = 0; y < H; y++)
            {
                Coord(y, (double)R / H, R, out int y0, out int y1, out double wy);
                for (int x = 0; x < W; x++)
                    for (int k = 0; k < ch; k++)
                    {
                        double a = s[(y0 * C + x0[x]) * ch + k] * (1 - wx[x]) + s[(y0 * C + x1[x]) * ch + k] * wx[x];
                        double b = s[(y1 * C + x0[x]) * ch + k] * (1 - wx[x]) + s[(y1 * C + x1[x]) * ch + k] * wx[x];
                        o[(y * W + x) * ch + k] = Sat(a * (1 - wy) + b * wy);
                    }
            }
            dst.Put(H, W, ch, o);
        }

        // INTER_LINEAR sampling: pixel centres aligned, clamped at the edges.
        static void Coord(int d, double scale, int n, out int i0, out int i1, out double w)
        {
            double f = (d + 0.5) * scale - 0.5;
            i0 = (int)Math.Floor(f); w = f - i0;
            if (i0 < 0) { i0 = 0; w = 0; }
            if (i0 >= n - 1) { i0 = n - 1; w = 0; }
            i1 = Math.Min(i0 + 1, n - 1);
        }

        // ---- morphology ----
        public static Mat getStructuringElement(int shape, Size ksize) => getStructuringElement(shape, ksize, new Point(-1, -1));

        // shape 0 = rect, 1 = cross, 2 = ellipse (OpenCV's values and layouts).
        public static Mat getStructuringElement(int shape, Size ksize, Point anchor)
        {
            int w = (int)ksize.width, h = (int)ksize.height;
            int ax = anchor.x < 0 ? w / 2 : (int)anchor.x, ay = anchor.y < 0 ? h / 2 : (int)anchor.y;
            if (w * h == 1) shape = 0;
            int rr = h / 2, cc = w / 2;
            var o = new byte[w * h];
            for (int i = 0; i < h; i++)
            {
                int j1 = 0, j2 = w;
                if (shape == 1 && i != ay) { j1 = ax; j2 = ax + 1; }
                else if (shape == 2)
                {
                    int dy = i - rr;
                    if (Math.Abs(dy) > rr) { j1 = j2 = 0; }
                    else
                    {
                        int dx = (int)Math.Round(cc * Math.Sqrt((rr * rr - dy * dy) * (rr != 0 ? 1.0 / (rr * rr) : 0)));
                        j1 = Math.Max(cc - dx, 0); j2 = Math.Min(cc + dx + 1, w);
                    }
                }
                else if (shape != 0 && shape != 1) throw new NotSupportedException("structuring element shape " + shape);
                for (int j = j1; j < j2; j++) o[i * w + j] = 1;
            }
            var m = new Mat();
            m.Put(h, w, 1, o);
            return m;
        }

        public static void erode(Mat src, Mat dst, Mat kernel) => Morph(src, dst, kernel, null, 1, true);
        public static void erode(Mat src, Mat dst, Mat kernel, Point anchor, int iterations) => Morph(src, dst, kernel, anchor, iterations, true);
        public static void dilate(Mat src, Mat dst, Mat kernel) => Morph(src, dst, kernel, null, 1, false);

        // op: 0 erode, 1 dilate, 2 open, 3 close.
        public static void morphologyEx(Mat src, Mat dst, int op, Mat kernel)
        {
            switch (op)
            {
                case 0: erode(src, dst, kernel); break;
                case 1: dilate(src, dst, kernel); break;
                case 2: erode(src, dst, kernel); dilate(dst, dst, kernel); break;
                case 3: dilate(src, dst, kernel); erode(dst, dst, kernel); break;
                // Gradient, top-hat, black-hat and hit-or-miss, which OpenCV's morphologyEx also
                // offers, throw here.
                default: throw new NotSupportedException("morphologyEx op " + op);
            }
        }

        // Min (erode) or max (dilate) over the kernel's non-zero cells; pixels outside the image are ignored,
        // which is what OpenCV's default border value does. An empty kernel means 3x3.
        static void Morph(Mat src, Mat dst, Mat kernel, Point anchor, int iterations, bool isErode)
        {
            int kw = 3, kh = 3;
            byte[] kp = null;
            if (kernel != null && !kernel.Empty) { kw = kernel.c; kh = kernel.r; kp = kernel.Pack(); }
            int ax = anchor == null || anchor.x < 0 ? kw / 2 : (int)anchor.x, ay = anchor == null || anchor.y < 0 ? kh / 2 : (int)anchor.y;
            bool rect = kp == null || Array.TrueForAll(kp, v => v != 0);
            int R = src.r, C = src.c, ch = src.ch;
            byte[] a = src.Pack();
            for (int it = 0; it < iterations; it++)
            {
                if (rect)
                {
                    a = Pass(Pass(a, true, R, C, ch, ax, kw, isErode), false, R, C, ch, ay, kh, isErode);
                    continue;
                }
                var o = new byte[a.Length];
                for (int y = 0; y < R; y++)
                    for (int x = 0; x < C; x++)
                        for (int k = 0; k < ch; k++)
                        {
                            int m = isErode ? 255 : 0;
                            for (int i = 0; i < kh; i++)
                                for (int j = 0; j < kw; j++)
                                {
                                    int yy = y + i - ay, xx = x + j - ax;
                                    if (kp[i * kw + j] == 0 || yy < 0 || yy >= R || xx < 0 || xx >= C) continue;
                                    int v = a[(yy * C + xx) * ch + k];
                                    m = isErode ? Math.Min(m, v) : Math.Max(m, v);
                                }
                            o[(y * C + x) * ch + k] = (byte)m;
                        }
                a = o;
            }
            dst.Put(R, C, ch, a);
        }

        // One pass of a 1-D min/max window (length kl, anchor ka) along each row (rows = true) or each column.
        static byte[] Pass(byte[] a, bool rows, int R, int C, int ch, int ka, int kl, bool isErode)
        {
            var o = new byte[a.Length];
            int n = rows ? C : R, lines = rows ? R : C, stride = rows ? ch : C * ch, lineStep = rows ? C * ch : ch;
            for (int l = 0; l < lines; l++)
                for (int k = 0; k < ch; k++)
                {
                    int b = l * lineStep + k;
                    for (int p = 0; p < n; p++)
                    {
                        int lo = Math.Max(p - ka, 0), hi = Math.Min(p - ka + kl - 1, n - 1), m = isErode ? 255 : 0;
                        for (int q = lo; q <= hi; q++)
                        {
                            int v = a[b + q * stride];
                            m = isErode ? Math.Min(m, v) : Math.Max(m, v);
                        }
                        o[b + p * stride] = (byte)m;
                    }
                }
            return o;
        }

        // ---- contours: Suzuki-Abe border following, as OpenCV's findContours ----
        static readonly int[] DX = { 1, 1, 0, -1, -1, -1, 0, 1 }, DY = { 0, -1, -1, -1, 0, 1, 1, 1 };

        // Contours are appended; like OpenCV the newest-found comes first on each level, and with RETR_CCOMP each
        // outer border is followed by its holes. The hierarchy Mat is not filled (the scripts never read it).
        public static void findContours(Mat image, List<MatOfPoint> contours, Mat hierarchy, int mode, int method)
        {
            if (image.ch != 1) throw new ArgumentException("findContours needs an 8UC1 image");
            // RETR_LIST and RETR_TREE, which OpenCV also accepts, throw here.
            if (mode != RETR_EXTERNAL && mode != RETR_CCOMP) throw new NotSupportedException("findContours mode " + mode);
            int W = image.c + 2, H = image.r + 2;
            var L = new int[W * H];
            byte[] s = image.Pack();
            for (int y = 0; y < image.r; y++)
                for (int x = 0; x < image.c; x++) L[(y + 1) * W + x + 1] = s[y * image.c + x] != 0 ? 1 : 0;
            var off = new int[16];
            for (int k = 0; k < 16; k++) off[k] = DX[k & 7] + DY[k & 7] * W;
            // Border 0 is the frame (a hole, number 1); border b has number b + 1.
            var hole = new List<bool> { true };
            var parent = new List<int> { -1 };
            var pts = new List<Point[]> { null };
            for (int y = 1; y < H - 1; y++)
            {
                int lnbd = 1;
                for (int x = 1; x < W - 1; x++)
                {
                    int i0 = y * W + x, f = L[i0];
                    if (f == 0) continue;
                    bool outer = f == 1 && L[i0 - 1] == 0, isHole = !outer && f >= 1 && L[i0 + 1] == 0;
                    if (outer || isHole)
                    {
                        if (isHole && f > 1) lnbd = f;
                        int pb = lnbd - 1;
                        parent.Add(outer == hole[pb] ? pb : parent[pb]);
                        hole.Add(isHole);
                        pts.Add(Trace(L, off, i0, x - 1, y - 1, isHole, hole.Count, method));
                    }
                    if (L[i0] != 1) lnbd = Math.Abs(L[i0]);
                }
            }
            var holes = new List<int>[hole.Count];
            for (int b = hole.Count - 1; b > 0; b--)
                if (hole[b] && parent[b] >= 0) (holes[parent[b]] = holes[parent[b]] ?? new List<int>()).Add(b);
            for (int b = hole.Count - 1; b > 0; b--)
            {
                if (hole[b] || (mode == RETR_EXTERNAL && parent[b] != 0)) continue;
                contours.Add(new MatOfPoint { p = pts[b] });
                if (mode == RETR_CCOMP && holes[b] != null)
                    foreach (int h in holes[b]) contours.Add(new MatOfPoint { p = pts[h] });
            }
        }

        static Point[] Trace(int[] L, int[] off, int i0, int x, int y, bool isHole, int nbd, int method)
        {
            var list = new List<Point>();
            int s = isHole ? 0 : 4, send = s, i1 = -1;
            do { s = (s - 1) & 7; if (L[i0 + off[s]] != 0) { i1 = i0 + off[s]; break; } } while (s != send);
            if (i1 < 0) { L[i0] = -nbd; list.Add(new Point(x, y)); return list.ToArray(); }
            int i3 = i0, prev = s ^ 4;
            while (true)
            {
                send = s;
                int i4;
                do i4 = i3 + off[++s]; while (L[i4] == 0);
                s &= 7;
                if ((uint)(s - 1) < (uint)send) L[i3] = -nbd;
                else if (L[i3] == 1) L[i3] = nbd;
                // Any method other than 1 (CHAIN_APPROX_NONE) keeps only the points where the
                // direction changes, as CHAIN_APPROX_SIMPLE does, so the Teh-Chin codes 3 and 4
                // give that same output here, while OpenCV approximates them further.
                if (s != prev || method == 1) { list.Add(new Point(x, y)); prev = s; }
                x += DX[s]; y += DY[s];
                if (i4 == i0 && i3 == i1) break;
                i3 = i4;
                s = (s + 4) & 7;
            }
            return list.ToArray();
        }

        // Shoelace formula, absolute value (OpenCV's default oriented = false).
        public static double contourArea(Mat contour)
        {
            // Only a MatOfPoint is read, so any other Mat throws InvalidCastException, while
            // OpenCV also takes float point sets.
            Point[] p = ((MatOfPoint)contour).p;
            double a = 0;
            for (int i = 0, j = p.Length - 1; i < p.Length; j = i++) a += p[j].x * p[i].y - p[i].x * p[j].y;
            return Math.Abs(a) * 0.5;
        }

        // ---- drawing ----
        public static void drawContours(Mat image, List<MatOfPoint> contours, int contourIdx, Scalar color, int thickness)
        {
            byte[] col = Color(image, color);
            for (int n = 0; n < contours.Count; n++)
            {
                if (contourIdx >= 0 && n != contourIdx) continue;
                Point[] p = contours[n].p;
                if (thickness < 0) FillPoly(image, p, col);
                for (int i = 0; i < p.Length; i++) Line(image, p[i], p[(i + 1) % p.Length], col, Math.Max(thickness, 1));
            }
        }

        public static void rectangle(Mat img, Point pt1, Point pt2, Scalar color, int thickness)
        {
            byte[] col = Color(img, color);
            var q = new[] { pt1, new Point(pt2.x, pt1.y), pt2, new Point(pt1.x, pt2.y) };
            if (thickness < 0) FillPoly(img, q, col);
            for (int i = 0; i < 4; i++) Line(img, q[i], q[(i + 1) % 4], col, Math.Max(thickness, 1));
        }

        static byte[] Color(Mat m, Scalar s)
        {
            var c = new byte[m.ch];
            for (int k = 0; k < m.ch && k < 4; k++) c[k] = Sat(s.val[k]);
            return c;
        }

        static void Set(Mat m, int x, int y, byte[] col)
        {
            if (x < 0 || y < 0 || x >= m.c || y >= m.r) return;
            Buffer.BlockCopy(col, 0, m.d, m.off + y * m.step + x * m.ch, m.ch);
        }

        // Bresenham line; each point is stamped as a square of side 'thick'.
        static void Line(Mat m, Point a, Point b, byte[] col, int thick)
        {
            int x0 = (int)a.x, y0 = (int)a.y, x1 = (int)b.x, y1 = (int)b.y;
            int dx = Math.Abs(x1 - x0), dy = -Math.Abs(y1 - y0), sx = x0 < x1 ? 1 : -1, sy = y0 < y1 ? 1 : -1, e = dx + dy;
            // Each step stamps a square, so the ends and diagonal sides of a thick line differ
            // from OpenCV's, whose thick lines have round ends.
            int h0 = -(thick - 1) / 2, h1 = h0 + thick - 1;
            while (true)
            {
                for (int v = h0; v <= h1; v++)
                    for (int u = h0; u <= h1; u++) Set(m, x0 + u, y0 + v, col);
                if (x0 == x1 && y0 == y1) break;
                int e2 = 2 * e;
                if (e2 >= dy) { e += dy; x0 += sx; }
                if (e2 <= dx) { e += dx; y0 += sy; }
            }
        }

        // Scanline fill of the polygon's inside (the outline itself is drawn by the caller).
        static void FillPoly(Mat m, Point[] p, byte[] col)
        {
            if (p.Length < 3) return;
            double minY = double.MaxValue, maxY = double.MinValue;
            foreach (var q in p) { minY = Math.Min(minY, q.y); maxY = Math.Max(maxY, q.y); }
            var xs = new List<double>();
            for (int y = Math.Max((int)Math.Ceiling(minY), 0); y <= Math.Min((int)maxY, m.r - 1); y++)
            {
                xs.Clear();
                for (int i = 0, j = p.Length - 1; i < p.Length; j = i++)
                {
                    Point a = p[j], b = p[i];
                    if ((a.y <= y && b.y > y) || (b.y <= y && a.y > y)) xs.Add(a.x + (y - a.y) * (b.x - a.x) / (b.y - a.y));
                }
                xs.Sort();
                for (int k = 0; k + 1 < xs.Count; k += 2)
                    for (int x = Math.Max((int)Math.Ceiling(xs[k]), 0); x <= Math.Min((int)Math.Floor(xs[k + 1]), m.c - 1); x++) Set(m, x, y, col);
            }
        }
    }
}
