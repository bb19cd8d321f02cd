using System;
using System.Collections.Generic;
using System.Drawing;
using OllLowLevel;
using static Utils.Utils;

namespace CSEngine
{
    /// <summary>The alignments: correlation, one star by hand, and automatic by star quadruples.</summary>
    public partial class MultiFileOperations
    {
        /// <summary>
        /// Cross-correlates a height by width window around the centres of the two images, sampled at the
        /// given scale, over the offsets within radius (in scaled pixels) around (x, y); writes the image's
        /// offset from the reference, relative to (x, y), to a fraction of a pixel.
        /// </summary>
        public unsafe void GetCorrelation(int height, int width, int mapHeight, int mapWidth, int x, int y, File reference, File image, float* dx, float* dy, float scale, int radius)
        {
            Matrix* r = reference.GetCurrentMatrix()->Plane0, m = image.GetCurrentMatrix()->Plane0;
            float step = 1f / scale;
            int nx = (int)(width * scale), ny = (int)(height * scale);
            float x0 = r->Width / 2f - width / 2f, y0 = r->Height / 2f - height / 2f;
            float[] a = new float[nx * ny];
            double meanA = 0;
            for (int j = 0; j < ny; j++)
                for (int i = 0; i < nx; i++)
                    meanA += a[j * nx + i] = MatrixMemory.Sample(r, x0 + i * step, y0 + j * step);
            meanA /= a.Length;
            int size = 2 * radius + 1;
            double[] score = new double[size * size];
            int best = 0;
            float[] b = new float[a.Length];
            for (int k = 0; k < score.Length; k++)
            {
                float ox = x + (k % size - radius) * step, oy = y + (k / size - radius) * step;
                double meanB = 0, ab = 0, bb = 0;
                for (int j = 0; j < ny; j++)
                    for (int i = 0; i < nx; i++)
                        meanB += b[j * nx + i] = MatrixMemory.Sample(m, x0 + ox + i * step, y0 + oy + j * step);
                meanB /= b.Length;
                for (int i = 0; i < a.Length; i++)
                {
                    ab += (a[i] - meanA) * (b[i] - meanB);
                    bb += (b[i] - meanB) * (b[i] - meanB);
                }
                score[k] = bb > 0 ? ab / Math.Sqrt(bb) : double.MinValue;
                if (score[k] > score[best]) best = k;
            }
            int bx = best % size, by = best / size;
            *dx = (float)((bx - radius + Vertex(score, best, 1, bx, size)) * step);
            *dy = (float)((by - radius + Vertex(score, best, size, by, size)) * step);
        }

        /// <summary>The sub-step position of a maximum: the vertex of the parabola through it and its neighbours.</summary>
        static double Vertex(double[] score, int k, int stride, int index, int size)
        {
            if (index == 0 || index == size - 1) return 0;
            double l = score[k - stride], c = score[k], r = score[k + stride], d = l - 2 * c + r;
            return d < 0 ? 0.5 * (l - r) / d : 0;
        }

        static PointF ToPoint(ValueType v)
        {
            return v is Point ? (PointF)(Point)v : (PointF)v;
        }

        /// <summary>Shifts each selected image so that the star at its Point1 lands on the reference's star.</summary>
        public unsafe bool AlignFiles1StarManual(int referenceFile, List<ImageAlignmentInfo> alignments)
        {
            if (FileIDs == null) return false;
            ImageAlignmentInfo refInfo = alignments.Find(a => a.IsReference) ?? alignments.Find(a => a.DocID == referenceFile);
            File reference = Manager.GetFile(referenceFile);
            if (refInfo == null || reference == null) return false;
            PointF target = StarAt(reference, ToPoint(refInfo.Point1));
            foreach (File img in Manager.Files)
            {
                if (!FileIDs.Contains(img.ID) || img.ID == referenceFile) continue;
                ImageAlignmentInfo info = alignments.Find(a => a.DocID == img.ID);
                if (info == null) return false;
                PointF star = StarAt(img, ToPoint(info.Point1));
                MultiMatrix* temp = Module1.CopyMultiMatrix(img.GetCurrentMatrix());
                Module1.ShiftMultiMatrix(temp, target.X - star.X, target.Y - star.Y);
                img.ReplaceImage(temp, false);
            }
            return true;
        }

        /// <summary>The centroid of the star near p, or p itself when no star is found there.</summary>
        static unsafe PointF StarAt(File f, PointF p)
        {
            Star star = File.FindStar(f.Pixels(), f.GetCurrentMatrix()->Plane0->Width, (int)Math.Round(p.X), (int)Math.Round(p.Y), 20, 3);
            return star == null ? p : new PointF(star.X, star.Y);
        }

        unsafe StarMap BuildStarMap(File f, int starSearchBoxSize, int starSearchStarSize, int mapSize)
        {
            StarMap map = new StarMap();
            map.BoxSize = starSearchBoxSize;
            map.StarSize = starSearchStarSize;
            map.MaxNumberStars = mapSize;
            map.ImageCenterX = f.GetCurrentMatrix()->Plane0->Width / 2.0;
            map.ImageCenterY = f.GetCurrentMatrix()->Plane0->Height / 2.0;
            map.Stars = f.FindStars(starSearchBoxSize, starSearchStarSize);
            map.SortByStarSNR();
            map.LimitStarMapSize(map.MaxNumberStars);
            map.NumberStars = map.Stars.Count;
            List<Star> s = map.Stars;
            for (int a = 0; a < s.Count; a++)
                for (int b = a + 1; b < s.Count; b++)
                    for (int c = b + 1; c < s.Count; c++)
                        for (int d = c + 1; d < s.Count; d++)
                        {
                            Quadruple q = new Quadruple(s[a], s[b], s[c], s[d]);
                            if (q.IsValid) map.Quadruples.Add(q);
                        }
            return map;
        }

        /// <summary>
        /// Matches the star map of each selected image against the reference's and rotates and shifts the
        /// image by the best match, the one that most other matches agree with, taken in order of error.
        /// False when an image cannot be matched.
        /// </summary>
        public unsafe bool AlignFilesAutoStar(int referenceFile, int starSearchBoxSize, int starSearchStarSize, int unused, int mapSize)
        {
            if (FileIDs == null) return false;
            File reference = Manager.GetFile(referenceFile);
            if (reference == null) return false;
            StarMap refMap = BuildStarMap(reference, starSearchBoxSize, starSearchStarSize, mapSize);
            int compID = 0;
            foreach (File img in Manager.Files)
            {
                if (!FileIDs.Contains(img.ID) || img.ID == referenceFile) continue;
                StarMapMatch match = new StarMapMatch(refMap, BuildStarMap(img, starSearchBoxSize, starSearchStarSize, mapSize), compID++);
                if (!match.Match()) return false;
                match.RemoveLargeOffsets(Math.Max(Module1.MultiMatrixWidth(img.GetCurrentMatrix()), Module1.MultiMatrixHeight(img.GetCurrentMatrix())));
                match.SortByError();
                QuadrupleMatch best = null;
                int bestVotes = 0;
                foreach (QuadrupleMatch q in match.QuadrupleMatches)
                {
                    int votes = match.QuadrupleMatches.FindAll(o => Math.Abs(o.OffsetX - q.OffsetX) < 2 && Math.Abs(o.OffsetY - q.OffsetY) < 2 && Math.Abs(o.Rotation - q.Rotation) < 0.01).Count;
                    if (votes > bestVotes) { best = q; bestVotes = votes; }
                }
                if (best == null) return false;
                match.GlobalMatch = best;
                MultiMatrix* m = img.GetCurrentMatrix();
                MultiMatrix* temp = Module1.CopyMultiMatrix(m);
                for (int p = 0; p < m->Planes; p++)
                {
                    Matrix* src = MatrixMemory.Plane(m, p), dst = MatrixMemory.Plane(temp, p);
                    for (int y = 0; y < dst->Height; y++)
                        for (int x = 0; x < dst->Width; x++)
                        {
                            // The image point that lands on (x, y): the match maps p to R(rotation) p + offset.
                            double sx = 0, sy = 0;
                            Quadruple.RotateCoordinates(-best.Rotation, x - best.OffsetX, y - best.OffsetY, match.Compare.ImageCenterX, match.Compare.ImageCenterY, ref sx, ref sy);
                            dst->Data[y * dst->Width + x] = MatrixMemory.Sample(src, (float)sx, (float)sy);
                        }
                }
                img.ReplaceImage(temp, false);
            }
            return true;
        }
    }

    public unsafe partial class FileManager
    {
        /// <summary>A new RGB document from the first planes of three documents; autoLevel brings each channel to their common mean.</summary>
        public int CombineRGB(int redID, int greenID, int blueID, bool autoLevel)
        {
            int[] ids = { redID, greenID, blueID };
            MultiMatrix*[] src = new MultiMatrix*[3];
            for (int p = 0; p < 3; p++)
            {
                File f = GetFile(ids[p]);
                if (f == null) return -1;
                src[p] = f.GetCurrentMatrix();
            }
            int w = Math.Min(getWidth(src[0]), Math.Min(getWidth(src[1]), getWidth(src[2])));
            int h = Math.Min(getHeight(src[0]), Math.Min(getHeight(src[1]), getHeight(src[2])));
            MultiMatrix* rgb = MatrixMemory.NewMultiMatrix(3, w, h);
            double[] mean = new double[3];
            for (int p = 0; p < 3; p++)
            {
                Matrix* s = src[p]->Plane0, d = MatrixMemory.Plane(rgb, p);
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                        mean[p] += d->Data[y * w + x] = s->Data[y * s->Width + x];
                mean[p] /= w * h;
            }
            if (autoLevel)
                for (int p = 0; p < 3; p++)
                    if (mean[p] != 0) matrix_transform_scalar(MatrixMemory.Plane(rgb, p), (float)((mean[0] + mean[1] + mean[2]) / 3 / mean[p]));
            int id = CreateDoc(rgb, false);
            GetFile(id).FileName = "RGB";
            return id;
        }

        /// <summary>
        /// A new document from an interlaced frame: the odd rows brought to the even rows' level, or with
        /// interpolate the odd rows rebuilt from their neighbours.
        /// </summary>
        public int DeInterlace(int id, bool interpolate)
        {
            File f = GetFile(id);
            if (f == null) return -1;
            MultiMatrix* m = Module1.CopyMultiMatrix(f.GetCurrentMatrix());
            for (int p = 0; p < m->Planes; p++)
            {
                Matrix* a = MatrixMemory.Plane(m, p);
                int w = a->Width, h = a->Height;
                double even = 0, odd = 0;
                for (int y = 0; y < h; y++)
                    for (int x = 0; x < w; x++)
                        if (y % 2 == 0) even += a->Data[y * w + x]; else odd += a->Data[y * w + x];
                even /= w * ((h + 1) / 2);
                odd /= Math.Max(1, w * (h / 2));
                for (int y = 1; y < h; y += 2)
                    for (int x = 0; x < w; x++)
                    {
                        float* v = a->Data + y * w + x;
                        if (interpolate)
                            *v = y + 1 < h ? (v[-w] + v[w]) / 2 : v[-w];
                        else
                            *v += (float)(even - odd);
                    }
            }
            int result = CreateDoc(m, false);
            GetFile(result).FileName = f.FileName;
            return result;
        }
    }
}
