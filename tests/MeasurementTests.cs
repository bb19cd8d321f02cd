/*
 * Checks FileManager measurements on documents built from pixel functions: the stretch chosen by
 * each scale type, image and box statistics, a star's centroid and half-flux diameter, and bias
 * noise. Doc returns the new document's id, which the later calls take.
 */
using System;
using System.Drawing;
using CSEngine;
using Xunit;

namespace Tests
{
    public unsafe class MeasurementTests
    {
        readonly FileManager FM = new FileManager();

        int Doc(Func<int, int, float> pixel, int w = 64, int h = 64) { return FM.CreateDoc(Env.Image(w, h, pixel), false); }

        [Fact]
        public void TheStretchFollowsTheScaleType()
        {
            int id = Doc((x, y) => x * 100);
            int min, max;
            // Pixels are 100 times the column, so User scale 1000..2000 maps column 10 to 0,
            // column 20 to 255 and column 15 to mid-range.
            FM.SetHistogramParameters(id, 1000, 2000, 0, 65535, (int)Definitions.ScaleType.User);
            Bitmap user = FM.GetImage(id, &min, &max);
            // min and max report the data, 0 to 63 * 100 = 6300, not the scale points.
            Assert.Equal(0, min);
            Assert.Equal(6300, max);
            Assert.Equal(0, user.GetPixel(10, 0).R);
            Assert.Equal(255, user.GetPixel(20, 0).R);
            Assert.InRange(user.GetPixel(15, 0).R, 127, 128);

            FM.SetHistogramParameters(id, 0, 0, (int)Definitions.ScaleType.Range);
            Bitmap range = FM.GetImage(id);
            Assert.Equal(0, range.GetPixel(0, 0).R);
            Assert.Equal(255, range.GetPixel(63, 0).R);
            // With no scale range set, the points follow data below 0 and above 65535.
            id = Doc((x, y) => -500 + x * 1300);
            FM.SetHistogramParameters(id, 0, 0, (int)Definitions.ScaleType.Range);
            range = FM.GetImage(id);
            // The data spans -500 to -500 + 63 * 1300 = 81400; Min and Max are read after
            // GetImage.
            Assert.Equal(new[] { -500.0, 81400 }, new[] { FM.GetHistogramParameters(id).Min, FM.GetHistogramParameters(id).Max });
            Assert.InRange(range.GetPixel(32, 0).R, 120, 135);

            id = Doc((x, y) => 1000 + (x * 7 + y * 13) % 21 + (x == 5 && y == 5 ? 60000 : 0));
            double width = double.MaxValue;
            // Despite one bright pixel at (5, 5), Low, Medium and High must each give a strictly
            // narrower Min-to-Max window than the type before it.
            foreach (Definitions.ScaleType t in new[] { Definitions.ScaleType.Low, Definitions.ScaleType.Medium, Definitions.ScaleType.High })
            {
                FM.SetHistogramParameters(id, 0, 0, (int)t);
                FM.GetImage(id);
                HistogramParameters h = FM.GetHistogramParameters(id);
                Assert.True(h.Max - h.Min < width, t.ToString());
                width = h.Max - h.Min;
            }
        }

        [Fact]
        public void StatisticsOfAKnownImage()
        {
            int id = Doc((x, y) => y % 2 == 0 ? 100 : 200, 10, 10);
            // The 3 by 3 box around (5, 4) covers rows 3 to 5: six odd-row 200s and three even-row
            // 100s; the whole image has mean 150 and variance 50 squared, 2500.
            Stats s = FM.GetStats(id, 5, 4, 1, true, 0, 0, 4, false, 0, 0);
            Assert.Equal(100, s.Actual);
            Assert.Equal(150, s.GlobalAverage);
            Assert.Equal(100, s.GlobalEvenAverage);
            Assert.Equal(200, s.GlobalOddAverage);
            Assert.Equal(2500, s.GlobalVariance);
            Assert.Equal(200, s.GlobalMax);
            Assert.Equal(100, s.GlobalMin);
            Assert.Equal((200 * 6 + 100 * 3) / 9.0, s.Average, 6);
            Assert.Equal(150, s.ROIAverage);
            Assert.Equal(100, s.ROIEvenAverage);
        }

        [Fact]
        public void TheStarAtTheCursorHasItsCentroidAndHalfFluxDiameter()
        {
            int star = Doc((x, y) => Env.Stars(x, y, new float[,] { { 30.4f, 20.6f, 5000 } }));
            // A star at (30.4, 20.6) searched from (28, 22) gives centroid 30, 21; a flat image
            // gives HFD 0.
            Stats s = FM.GetStats(star, 28, 22, 2, false, 0, 0, 0, true, 20, 4);
            Assert.Equal(30, s.X);
            Assert.Equal(21, s.Y);
            Assert.InRange(s.HFD, 2.5, 5);

            Stats flat = FM.GetStats(Doc((x, y) => 100), 28, 22, 2, false, 0, 0, 0, true, 20, 4);
            Assert.Equal(0, flat.HFD);
        }

        [Fact]
        public void BiasNoiseGrowsWithReadNoise()
        {
            Random r = new Random(1);
            // Uniform values in ±0.5 times √12 have a standard deviation equal to noise, so about
            // 5 and 20 are expected; seed 1 makes the frames repeatable.
            Func<double, int> frame = noise => Doc((x, y) => (float)(500 + noise * (r.NextDouble() - 0.5) * Math.Sqrt(12)), 100, 100);
            float low = FM.GetFile(frame(5)).TestBiasNoise(), high = FM.GetFile(frame(20)).TestBiasNoise();
            Assert.InRange(low, 4, 6);
            Assert.InRange(high, 16, 24);
        }
    }
}
