/*
 * Static helpers over the engine's matrices, reached through plane pointers. Each plane is a
 * row-major run of Width * Height floats. The helpers sum pixels, scale values in place, resample
 * planes, blend a luminance plane into an RGB image and release memory through MatrixMemory and
 * Module1.
 */
using System;
using OllLowLevel;

namespace Utils
{
    /// <summary>Helpers on the matrices that FileManager uses.</summary>
    public static unsafe class Utils
    {
        public static float getPixelSum(MultiMatrix* m)
        {
            // Accumulates in double across every plane and converts to float only at the end,
            // which limits rounding on large images.
            double sum = 0;
            for (int p = 0; p < m->Planes; p++)
            {
                Matrix* a = MatrixMemory.Plane(m, p);
                for (int i = 0; i < a->Width * a->Height; i++) sum += a->Data[i];
            }
            return (float)sum;
        }

        public static int getWidth(MultiMatrix* m) { return m->Plane0->Width; }

        public static int getHeight(MultiMatrix* m) { return m->Plane0->Height; }

        public static Matrix* Get(MultiMatrix* m, int plane) { return MatrixMemory.Plane(m, plane); }

        /// <summary>A new copy of a.</summary>
        public static Matrix* matrix(Matrix* a) { return Module1.CopyMatrixArea(a, 0, 0, a->Width, a->Height, false); }

        public static void matrix_transform_scalar(Matrix* a, float scalar)
        {
            // Scales in place, touching every pixel of the plane once.
            for (int i = 0; i < a->Width * a->Height; i++) a->Data[i] *= scalar;
        }

        public static void matrix_transform_scalar(MultiMatrix* m, float scalar)
        {
            for (int p = 0; p < m->Planes; p++) matrix_transform_scalar(MatrixMemory.Plane(m, p), scalar);
        }

        /// <summary>Resamples every plane to the width and height grown by the given differences.</summary>
        public static void Scale(MultiMatrix* m, int left, int right, int top, int bottom)
        {
            for (int p = 0; p < m->Planes; p++)
            {
                Matrix* a = MatrixMemory.Plane(m, p);
                // The new size is the old size plus the differences, so negative values shrink the
                // plane. For example, width 100 with left 10 and right 10 resamples to 120.
                // Replace puts the result into the existing plane.
                MatrixMemory.Replace(a, Module1.ResampleMatrix(a->Width + left + right, a->Height + top + bottom, a));
            }
        }

        /// <summary>Replaces the luminance of an RGB image (scaled to 0..1 of 65535) by lum, by the given fraction.</summary>
        public static void set_lum(MultiMatrix* rgb, Matrix* lum, float fraction)
        {
            // Uses the smaller pixel count so neither buffer is read past its end. Pixels are
            // matched by index, so images of different widths do not line up by position.
            int n = Math.Min(rgb->Plane0->Width * rgb->Plane0->Height, lum->Width * lum->Height);
            for (int i = 0; i < n; i++)
            {
                // l is the mean of the three channels on a 0..1 scale. Pixels with l <= 0 are
                // skipped to avoid dividing by zero. For example, channels of 32767.5 give l =
                // 0.5; with lum 1 and fraction 0.5 the target is 0.75, the factor 1.5, and each
                // channel becomes 49151.25.
                float l = (rgb->Plane0->Data[i] + rgb->Plane1->Data[i] + rgb->Plane2->Data[i]) / 3f / 65535f;
                if (l <= 0) continue;
                float factor = ((1 - fraction) * l + fraction * lum->Data[i]) / l;
                rgb->Plane0->Data[i] *= factor;
                rgb->Plane1->Data[i] *= factor;
                rgb->Plane2->Data[i] *= factor;
            }
        }

        public static void matrix_free(Matrix* a) { MatrixMemory.FreeMatrix(a); }

        public static void delete(void* p) { Module1.delete(p); }
    }
}
