/*
 * Turns a document's pixels into a display bitmap, statistics and star measurements. GetImage,
 * GetStats, FindStars and TestBiasNoise fetch the matrix through GetCurrentMatrix and work on
 * Pixels, a one-plane array averaging the colour planes, so an RGB image is measured by its mean.
 * Region gives mean, variance, extremes and row-parity means for any clipped rectangle and serves
 * both the automatic stretch of GetImage and GetStats. FindStar measures one star against the
 * median background and noise of its own box. FindStars scans the image for local maxima above a
 * global threshold and passes each to FindStar, and TestBiasNoise estimates noise from differences
 * between neighbouring pixels.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using OllLowLevel;

namespace CSEngine
{
    /// <summary>Display, statistics, the star finder and the bias noise of a document.</summary>
    public unsafe partial class File
    {
        public Bitmap GetImage()
        {
            int min, max;
            // The minimum and maximum go to locals that are then dropped.
            return GetImage(&min, &max);
        }

        /// <summary>A bitmap stretched between the histogram's black and white points; hands back the data's minimum and maximum.</summary>
        public Bitmap GetImage(int* min, int* max)
        {
            MultiMatrix* m = GetCurrentMatrix();
            if (m == null)
                return null;
            int w = m->Plane0->Width, h = m->Plane0->Height;
            // Statistics come from the plane mean, so for RGB the same black and white points
            // apply to all three channels.
            float[] d = Pixels();
            double mean, variance, dmin, dmax, even, odd;
            Region(d, w, 0, 0, w, h, out mean, out variance, out dmin, out dmax, out even, out odd);
            *min = (int)dmin;
            *max = (int)dmax;
            // Low, Medium and High set the points from the mean and standard deviation, e.g. mean
            // 1000 and sigma 50 with Medium give black 900 and white 1250; User keeps the stored
            // Min and Max.
            double sigma = Math.Sqrt(variance), black = Histogram.Min, white = Histogram.Max;
            switch (Histogram.Type)
            {
                case Definitions.ScaleType.Low: black = mean - 3 * sigma; white = mean + 10 * sigma; break;
                case Definitions.ScaleType.Medium: black = mean - 2 * sigma; white = mean + 5 * sigma; break;
                case Definitions.ScaleType.High: black = mean - sigma; white = mean + 2 * sigma; break;
                case Definitions.ScaleType.Range: black = dmin; white = dmax; break;
            }
            // Computed points are clamped to the data range; User points may lie outside it.
            if (Histogram.Type != Definitions.ScaleType.User)
            {
                black = Math.Max(black, dmin);
                white = Math.Min(white, dmax);
            }
            // When ScaleMax exceeds ScaleMin, that range bounds both points for every type, User
            // included.
            if (Histogram.ScaleMax > Histogram.ScaleMin)
            {
                black = Math.Min(Math.Max(black, Histogram.ScaleMin), Histogram.ScaleMax);
                white = Math.Min(Math.Max(white, Histogram.ScaleMin), Histogram.ScaleMax);
            }
            // Writing the computed points back lets a later switch to User start from the last
            // automatic stretch.
            if (Histogram.Type != Definitions.ScaleType.User)
            {
                Histogram.Min = black;
                Histogram.Max = white;
            }
            // The floor of 1e-6 avoids a division by zero on a flat image where black equals
            // white.
            double range = Math.Max(white - black, 1e-6);
            Bitmap bmp = new Bitmap(w, h, PixelFormat.Format24bppRgb);
            BitmapData bd = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            for (int y = 0; y < h; y++)
            {
                byte* row = (byte*)bd.Scan0 + y * bd.Stride;
                for (int x = 0; x < w; x++)
                    for (int c = 0; c < 3; c++)
                    {
                        // Bitmap bytes are blue, green, red.
                        Matrix* plane = MatrixMemory.Plane(m, m->Planes > 1 ? 2 - c : 0);
                        // Example: with black 900 and white 1250 a pixel of 1075 maps to 127.5 and
                        // rounds to 128; values beyond the points clip to 0 or 255.
                        double v = (plane->Data[y * w + x] - black) / range * 255;
                        row[x * 3 + c] = (byte)Math.Max(0, Math.Min(255, Math.Round(v)));
                    }
            }
            bmp.UnlockBits(bd);
            return bmp;
        }

        /// <summary>The image as one plane (the mean of the planes of an RGB image).</summary>
        internal float[] Pixels()
        {
            MultiMatrix* m = GetCurrentMatrix();
            // The document must hold an image; each plane is added divided by the plane count, so
            // three planes give their mean.
            int n = m->Plane0->Width * m->Plane0->Height;
            float[] d = new float[n];
            for (int p = 0; p < m->Planes; p++)
            {
                float* s = MatrixMemory.Plane(m, p)->Data;
                for (int i = 0; i < n; i++) d[i] += s[i] / m->Planes;
            }
            return d;
        }

        /// <summary>Mean, variance, extremes and even-row and odd-row means of the area [x0, x1) by [y0, y1).</summary>
        static void Region(float[] d, int w, int x0, int y0, int x1, int y1, out double mean, out double variance, out double min, out double max, out double even, out double odd)
        {
            double sum = 0, sq = 0, sumEven = 0, sumOdd = 0;
            int n = 0, nEven = 0, nOdd = 0;
            min = double.MaxValue;
            max = double.MinValue;
            // The height comes from the array length, and the area is clipped to the image, so an
            // area reaching past an edge uses only its inside part.
            int h = d.Length / w;
            for (int y = Math.Max(0, y0); y < Math.Min(h, y1); y++)
                for (int x = Math.Max(0, x0); x < Math.Min(w, x1); x++)
                {
                    double v = d[y * w + x];
                    sum += v; sq += v * v; n++;
                    // Row parity is the image row index, not the row within the area.
                    if (y % 2 == 0) { sumEven += v; nEven++; } else { sumOdd += v; nOdd++; }
                    min = Math.Min(min, v);
                    max = Math.Max(max, v);
                }
            mean = n > 0 ? sum / n : 0;
            // Variance is the mean of squares less the squared mean, kept from dropping below 0
            // through rounding.
            variance = n > 0 ? Math.Max(0, sq / n - mean * mean) : 0;
            even = nEven > 0 ? sumEven / nEven : 0;
            odd = nOdd > 0 ? sumOdd / nOdd : 0;
            // An area wholly outside the image gives 0 for every result.
            if (n == 0) min = max = 0;
        }

        public Stats GetStats(int x, int y, int areaRadius, bool useROI, int roiX, int roiY, int roiSize, bool showStarAtCursor, int starBoxSize, int starSize)
        {
            MultiMatrix* m = GetCurrentMatrix();
            if (m == null)
                return null;
            int w = m->Plane0->Width, h = m->Plane0->Height;
            float[] d = Pixels();
            Stats s = new Stats();
            double variance, even, odd;
            // The cursor area is a square of side 2 * areaRadius + 1, e.g. 5 by 5 for radius 2,
            // clipped at the edges.
            Region(d, w, x - areaRadius, y - areaRadius, x + areaRadius + 1, y + areaRadius + 1, out s.Average, out variance, out s.Minimum, out s.Maximum, out even, out odd);
            s.StdDeviation = Math.Sqrt(variance);
            // Actual is set only when the cursor lies on the image.
            if (x >= 0 && y >= 0 && x < w && y < h)
                s.Actual = d[y * w + x];
            Region(d, w, 0, 0, w, h, out s.GlobalAverage, out s.GlobalVariance, out s.GlobalMin, out s.GlobalMax, out s.GlobalEvenAverage, out s.GlobalOddAverage);
            // The ROI is a square of side roiSize from its top-left corner.
            if (useROI)
                Region(d, w, roiX, roiY, roiX + roiSize, roiY + roiSize, out s.ROIAverage, out s.ROIVariance, out s.ROIMin, out s.ROIMax, out s.ROIEvenAverage, out s.ROIOddAverage);
            if (showStarAtCursor)
            {
                // The star's centroid is rounded to whole pixels; its HFD is copied as it is.
                Star star = FindStar(d, w, x, y, starBoxSize, starSize);
                if (star != null)
                {
                    s.X = (int)Math.Round(star.X);
                    s.Y = (int)Math.Round(star.Y);
                    s.HFD = star.HFD;
                }
            }
            return s;
        }

        static float Median(List<float> v)
        {
            v.Sort();
            // Sorts the list in place; an even count gives the upper of the two middle values,
            // e.g. 3 for 1, 2, 3, 4, and an empty list gives 0.
            return v.Count == 0 ? 0 : v[v.Count / 2];
        }

        /// <summary>Background (median) and noise (scaled median absolute deviation) of the values.</summary>
        static void Background(List<float> v, out float background, out float noise)
        {
            background = Median(v);
            List<float> dev = new List<float>(v.Count);
            foreach (float f in v) dev.Add(Math.Abs(f - background));
            // 1.4826 scales the median absolute deviation to the standard deviation of Gaussian
            // noise.
            noise = Median(dev) * 1.4826f;
        }

        /// <summary>
        /// The star finder of the statistics and the automatic alignment: the brightest pixel in the box
        /// around (cx, cy), if it stands five noise levels over the background, gives a star with its
        /// centroid, signal to noise ratio and half-flux diameter; null where there is none.
        /// </summary>
        internal static Star FindStar(float[] d, int w, int cx, int cy, int boxSize, int starSize)
        {
            // half is at least 2, so the box is at least 5 by 5 before clipping; the brightest
            // pixel, the first one on ties, is the peak.
            int h = d.Length / w, half = Math.Max(boxSize / 2, 2);
            List<float> box = new List<float>();
            int px = cx, py = cy;
            float peak = float.MinValue;
            for (int y = Math.Max(0, cy - half); y <= Math.Min(h - 1, cy + half); y++)
                for (int x = Math.Max(0, cx - half); x <= Math.Min(w - 1, cx + half); x++)
                {
                    box.Add(d[y * w + x]);
                    if (d[y * w + x] > peak) { peak = d[y * w + x]; px = x; py = y; }
                }
            float background, noise;
            Background(box, out background, out noise);
            // The noise floor of 1e-3 keeps a flat box from passing the test; a box wholly outside
            // the image has no pixels and gives null.
            if (box.Count == 0 || peak - background <= 5 * Math.Max(noise, 1e-3f))
                return null;
            // The centroid within the star's radius, taken again around each result so that the
            // window sits on the star.
            int radius = Math.Max(starSize, 3);
            float fx = px, fy = py;
            for (int pass = 0; pass < 3; pass++)
            {
                double sum = 0, sx = 0, sy = 0;
                for (int y = Math.Max(0, py - 2 * radius); y <= Math.Min(h - 1, py + 2 * radius); y++)
                    for (int x = Math.Max(0, px - 2 * radius); x <= Math.Min(w - 1, px + 2 * radius); x++)
                    {
                        double v = d[y * w + x] - background;
                        // Each pass sums the positive background-subtracted pixels within radius
                        // of the last estimate, searched in a window of 2 * radius around the
                        // peak.
                        if (v <= 0 || (x - fx) * (x - fx) + (y - fy) * (y - fy) > radius * radius) continue;
                        sum += v; sx += v * x; sy += v * y;
                    }
                fx = (float)(sx / sum);
                fy = (float)(sy / sum);
            }
            double flux = 0, moment = 0;
            for (int y = Math.Max(0, py - half); y <= Math.Min(h - 1, py + half); y++)
                for (int x = Math.Max(0, px - half); x <= Math.Min(w - 1, px + half); x++)
                {
                    double v = d[y * w + x] - background;
                    if (v <= 0) continue;
                    flux += v;
                    moment += v * Math.Sqrt((x - fx) * (x - fx) + (y - fy) * (y - fy));
                }
            // HFD is twice the flux-weighted mean distance from the centroid over the box's
            // positive pixels; e.g. all flux one pixel from the centre gives 2.
            float hfd = (float)(2 * moment / flux);
            // The signal to noise ratio is the peak height over the box noise.
            return new Star(fx, fy, (peak - background) / Math.Max(noise, 1e-3f), hfd, 1f, starSize, hfd);
        }

        /// <summary>Every star of the image: local maxima over five noise levels, each measured by FindStar.</summary>
        internal List<Star> FindStars(int boxSize, int starSize)
        {
            MultiMatrix* m = GetCurrentMatrix();
            int w = m->Plane0->Width, h = m->Plane0->Height;
            float[] d = Pixels();
            float background, noise;
            // A single background and noise for the whole image set the detection threshold;
            // FindStar then measures each candidate against its own box.
            Background(new List<float>(d), out background, out noise);
            List<Star> stars = new List<Star>();
            for (int y = 1; y < h - 1; y++)
                for (int x = 1; x < w - 1; x++)
                {
                    float v = d[y * w + x];
                    if (v - background <= 5 * Math.Max(noise, 1e-3f)) continue;
                    bool isMax = true;
                    for (int j = -1; j <= 1 && isMax; j++)
                        for (int i = -1; i <= 1 && isMax; i++)
                            if ((i != 0 || j != 0) && d[(y + j) * w + x + i] >= v) isMax = false;
                    // A candidate closer than boxSize / 2 (integer division) in both x and y to a
                    // star already found is skipped, e.g. closer than 4 pixels for a box of 9.
                    if (!isMax || stars.Exists(s => Math.Abs(s.X - x) < boxSize / 2 && Math.Abs(s.Y - y) < boxSize / 2)) continue;
                    Star star = FindStar(d, w, x, y, boxSize, starSize);
                    if (star != null)
                        stars.Add(star);
                }
            return stars;
        }

        /// <summary>The noise of a bias frame in ADU: the spread of neighbouring pixel differences over the square root of two.</summary>
        public float TestBiasNoise()
        {
            MultiMatrix* m = GetCurrentMatrix();
            int w = m->Plane0->Width;
            float[] d = Pixels();
            double sum = 0, sq = 0;
            int n = 0;
            for (int i = 0; i + 1 < d.Length; i++)
            {
                // Pairs across a row end are skipped, since the last pixel of one row and the
                // first of the next are not neighbours.
                if ((i + 1) % w == 0) continue;
                double v = d[i + 1] - d[i];
                sum += v; sq += v * v; n++;
            }
            double mean = sum / Math.Max(1, n);
            // The difference of two pixels with independent noise sigma has variance 2 sigma
            // squared, so halving it returns sigma; e.g. differences spread by 7.07 ADU give 5.
            // With no pair, as in a one-column image, the result is 0.
            return (float)Math.Sqrt(Math.Max(0, sq / Math.Max(1, n) - mean * mean) / 2);
        }
    }
}
