/*
 * Tests alignment and combination in Engine on 200 by 200 star fields: correlation, one star by
 * hand, automatic star matching, the no-op algorithm, RGB and LRGB combining and deinterlacing.
 * Every field derives from one seeded list of 14 stars, so star i can be located at its reference
 * position in both documents and the centroids compared. Each test gets a new Engine after
 * Env.Reset, and Dispose calls Clean on it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using CSEngine;
using Xunit;
using File = CSEngine.File;

namespace Tests
{
    public unsafe class MultiImageTests : IDisposable
    {
        readonly Engine EG;

        public MultiImageTests()
        {
            Env.Reset();
            EG = new Engine();
        }

        public void Dispose() { EG.Clean(); }

        static readonly float[,] Field = MakeField();

        /// <summary>
        /// Seed 7 fixes positions in 30..170 on both axes, a 30-pixel margin, and brightness rising
        /// by 300 per star from 1000 to 4900.
        /// </summary>
        static float[,] MakeField()
        {
            Random r = new Random(7);
            float[,] stars = new float[14, 3];
            for (int i = 0; i < 14; i++)
            {
                stars[i, 0] = 30 + (float)r.NextDouble() * 140;
                stars[i, 1] = 30 + (float)r.NextDouble() * 140;
                stars[i, 2] = 1000 + i * 300;
            }
            return stars;
        }

        /// <summary>The star field rotated by the angle about the centre (100, 100), then shifted.</summary>
        int FieldDoc(double angle, float dx, float dy, int count = 14)
        {
            // Subtracts the centre, rotates, then adds the centre back plus the shift; a count
            // below 14 keeps only the first stars.
            float[,] moved = new float[count, 3];
            for (int i = 0; i < count; i++)
            {
                double x = Field[i, 0] - 100, y = Field[i, 1] - 100;
                moved[i, 0] = (float)(Math.Cos(angle) * x - Math.Sin(angle) * y + 100 + dx);
                moved[i, 1] = (float)(Math.Sin(angle) * x + Math.Cos(angle) * y + 100 + dy);
                moved[i, 2] = Field[i, 2];
            }
            return EG.FileMan.CreateDoc(Env.Image(200, 200, (x, y) => Env.Stars(x, y, moved)), false);
        }

        /// <summary>Stars of the aligned image stand where the reference's do, to a fraction of a pixel.</summary>
        void AssertStarsOnTheReference(int reference, int image)
        {
            File r = EG.FileMan.GetFile(reference), f = EG.FileMan.GetFile(image);
            // Checks every third star (0, 3, 6, 9, 12), each located by FindStar near its
            // reference position in both images.
            for (int i = 0; i < 14; i += 3)
            {
                Star a = File.FindStar(r.Pixels(), 200, (int)Field[i, 0], (int)Field[i, 1], 8, 3);
                Star b = File.FindStar(f.Pixels(), 200, (int)Field[i, 0], (int)Field[i, 1], 8, 3);
                Assert.InRange(b.X - a.X, -0.25, 0.25);
                Assert.InRange(b.Y - a.Y, -0.25, 0.25);
            }
        }

        [Fact]
        public void CorrelationRecoversAShift()
        {
            // A shift of (6.4, -3.7) pixels must be undone to within a quarter pixel.
            int reference = FieldDoc(0, 0, 0), image = FieldDoc(0, 6.4f, -3.7f);
            Assert.True(EG.AlignImages(new List<int> { reference, image }, reference));
            AssertStarsOnTheReference(reference, image);
        }

        [Fact]
        public void OneStarByHand()
        {
            int reference = FieldDoc(0, 0, 0), image = FieldDoc(0, -5.5f, 8.2f);
            // The hand-given points differ from the true shift of (-5.5, 8.2) by up to half a
            // pixel, more than the quarter-pixel tolerance.
            List<ImageAlignmentInfo> info = new List<ImageAlignmentInfo>
            {
                new ImageAlignmentInfo { DocID = reference, IsReference = true, Point1 = new Point((int)Field[0, 0], (int)Field[0, 1]) },
                new ImageAlignmentInfo { DocID = image, Point1 = new PointF(Field[0, 0] - 5, Field[0, 1] + 8) },
            };
            Assert.True(EG.AlignImages(new List<int> { reference, image }, reference, info));
            AssertStarsOnTheReference(reference, image);
            // With only the reference's entry, AlignImages returns false.
            Assert.False(EG.AlignImages(new List<int> { reference, image }, reference, info.GetRange(0, 1)));
        }

        [Fact]
        public void AutomaticAlignmentRecoversAShiftAndARotation()
        {
            int reference = FieldDoc(0, 0, 0), image = FieldDoc(0.03, 4, -3);
            Assert.True(EG.AlignImagesAutoStar(new List<int> { reference, image }, reference, 20, 3, 10));
            AssertStarsOnTheReference(reference, image);

            // With a single star, automatic alignment returns false.
            int empty = FieldDoc(0, 0, 0, 1);
            Assert.False(EG.AlignImagesAutoStar(new List<int> { reference, empty }, reference, 20, 3, 10));

            // RemoveLargeOffsets(200) drops the match whose OffsetX is 300, leaving the list
            // empty.
            StarMapMatch one = new StarMapMatch(null, null, 0);
            one.QuadrupleMatches.Add(new QuadrupleMatch { OffsetX = 300 });
            one.RemoveLargeOffsets(200);
            Assert.Empty(one.QuadrupleMatches);
        }

        [Fact]
        public void NoAlgorithmAndNoSelection()
        {
            int reference = FieldDoc(0, 0, 0), image = FieldDoc(0, 3, 3);
            // NoAlg reports success yet leaves pixel (50, 50) of the shifted image unchanged; a
            // null id list makes AlignImages return false.
            float before = Env.Pixel(EG.FileMan.GetFile(image), 50, 50);
            MultiFileOperations mfo = new MultiFileOperations(EG.FileMan) { FileIDs = new List<int> { reference, image } };
            Assert.True(mfo.AlignFiles(AlignAlgorithm.NoAlg, reference));
            Assert.Equal(before, Env.Pixel(EG.FileMan.GetFile(image), 50, 50));
            Assert.False(EG.AlignImages(null, reference));
        }

        [Fact]
        public void RgbAndLrgbCombine()
        {
            int r = EG.FileMan.CreateDoc(Env.Image(8, 8, (x, y) => 100), false);
            int g = EG.FileMan.CreateDoc(Env.Image(8, 8, (x, y) => 200), false);
            int b = EG.FileMan.CreateDoc(Env.Image(8, 8, (x, y) => 300), false);
            // Planes of 100, 200 and 300 land in channels 0, 1 and 2; with the flag set, channel 0
            // equals 200, their mean.
            File rgb = EG.FileMan.GetFile(EG.FileMan.CombineRGB(r, g, b, false));
            Assert.Equal(new[] { 100f, 200f, 300f }, new[] { Env.Pixel(rgb, 1, 1, 0), Env.Pixel(rgb, 1, 1, 1), Env.Pixel(rgb, 1, 1, 2) });
            File level = EG.FileMan.GetFile(EG.FileMan.CombineRGB(r, g, b, true));
            Assert.Equal(200f, Env.Pixel(level, 1, 1, 0), 3);

            int lum = EG.FileMan.CreateDoc(Env.Image(4, 4, (x, y) => x < 2 ? 1000 : 30000), false);
            // The 4 by 4 luminance, bright on its right half, spans the 8 by 8 planes: the sum
            // stays 64 * 600 = 38400 and the right edge ends brighter.
            File lrgb = EG.FileMan.GetFile(EG.FileMan.CombineLRGB(r, g, b, false, lum, 100));
            Assert.Equal("LRGB", lrgb.FileName);
            Assert.Equal(64 * 600f, Utils.Utils.getPixelSum(lrgb.GetCurrentMatrix()), 0);
            Assert.True(Env.Pixel(lrgb, 7, 0) > Env.Pixel(lrgb, 0, 0));
            // An enlarged luminance keeps its value up to the edges.
            lum = EG.FileMan.CreateDoc(Env.Image(3, 3, (x, y) => 10000), false);
            lrgb = EG.FileMan.GetFile(EG.FileMan.CombineLRGB(r, g, b, false, lum, 100));
            Assert.Equal(Env.Pixel(lrgb, 3, 3), Env.Pixel(lrgb, 0, 0), 3);
        }

        [Fact]
        public void DeinterlaceEvensOutTheFields()
        {
            // Even rows hold 100 + x and odd rows 140 + x; both results read 103 at an odd row
            // while the source keeps 143.
            int id = EG.FileMan.CreateDoc(Env.Image(6, 6, (x, y) => y % 2 == 0 ? 100 + x : 140 + x), false);
            File even = EG.FileMan.GetFile(EG.DeInterlace(id, false));
            Assert.Equal(103f, Env.Pixel(even, 3, 1));
            File rebuilt = EG.FileMan.GetFile(EG.DeInterlace(id, true));
            Assert.Equal(103f, Env.Pixel(rebuilt, 3, 3));
            Assert.Equal(143f, Env.Pixel(EG.FileMan.GetFile(id), 3, 3));
        }
    }
}
