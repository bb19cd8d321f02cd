using System;
using OllLowLevel;

namespace OllLowLevel
{
    /// <summary>Allocation of the matrices: structs and pixels in unmanaged memory (Module1.@new and delete).</summary>
    public static unsafe class MatrixMemory
    {
        public static Matrix* NewMatrix(int width, int height)
        {
            Matrix* m = (Matrix*)Module1.@new((ulong)sizeof(Matrix));
            m->Width = width;
            m->Height = height;
            m->Data = (float*)Module1.@new((ulong)Math.Max(1, width * height) * sizeof(float));
            for (int i = 0; i < width * height; i++) m->Data[i] = 0;
            return m;
        }

        public static MultiMatrix* NewMultiMatrix(int planes, int width, int height)
        {
            MultiMatrix* m = (MultiMatrix*)Module1.@new((ulong)sizeof(MultiMatrix));
            m->Planes = planes;
            m->Plane0 = NewMatrix(width, height);
            m->Plane1 = planes > 1 ? NewMatrix(width, height) : null;
            m->Plane2 = planes > 2 ? NewMatrix(width, height) : null;
            return m;
        }

        public static Matrix* Plane(MultiMatrix* m, int i)
        {
            return i == 0 ? m->Plane0 : i == 1 ? m->Plane1 : m->Plane2;
        }

        /// <summary>Frees a matrix's pixels; the struct itself is freed with delete.</summary>
        public static void FreeMatrix(Matrix* m)
        {
            if (m->Data != null) Module1.delete(m->Data);
            m->Data = null;
        }

        /// <summary>Gives a the size and pixels of c, freeing a's old pixels and c's struct.</summary>
        public static void Replace(Matrix* a, Matrix* c)
        {
            FreeMatrix(a);
            *a = *c;
            Module1.delete(c);
        }

        /// <summary>Bilinear sample; 0 outside the matrix.</summary>
        public static float Sample(Matrix* m, float x, float y)
        {
            int x0 = (int)Math.Floor(x), y0 = (int)Math.Floor(y);
            float fx = x - x0, fy = y - y0, sum = 0;
            for (int j = 0; j < 2; j++)
                for (int i = 0; i < 2; i++)
                {
                    int px = x0 + i, py = y0 + j;
                    if (px < 0 || py < 0 || px >= m->Width || py >= m->Height) continue;
                    sum += m->Data[py * m->Width + px] * (i == 0 ? 1 - fx : fx) * (j == 0 ? 1 - fy : fy);
                }
            return sum;
        }
    }
}

internal unsafe partial class Module1
{
    internal static int MultiMatrixHeight(MultiMatrix* m) { return m->Plane0->Height; }

    internal static int MultiMatrixWidth(MultiMatrix* m) { return m->Plane0->Width; }

    /// <summary>Adds a pedestal to every pixel.</summary>
    internal static void AddPedestal(MultiMatrix* m, int pedestal)
    {
        for (int p = 0; p < m->Planes; p++)
        {
            Matrix* a = MatrixMemory.Plane(m, p);
            for (int i = 0; i < a->Width * a->Height; i++) a->Data[i] += pedestal;
        }
    }

    /// <summary>Combines b into a over their common area; a one-plane b works on every plane of a.</summary>
    static void Combine(MultiMatrix* a, MultiMatrix* b, Func<float, float, float> op)
    {
        for (int p = 0; p < a->Planes; p++)
        {
            Matrix* x = MatrixMemory.Plane(a, p), y = MatrixMemory.Plane(b, Math.Min(p, b->Planes - 1));
            int w = Math.Min(x->Width, y->Width), h = Math.Min(x->Height, y->Height);
            for (int r = 0; r < h; r++)
                for (int c = 0; c < w; c++)
                    x->Data[r * x->Width + c] = op(x->Data[r * x->Width + c], y->Data[r * y->Width + c]);
        }
    }

    internal static void AddMultiMatrix(MultiMatrix* a, MultiMatrix* b) { Combine(a, b, (x, y) => x + y); }

    internal static void SubtractMultiMatrix(MultiMatrix* a, MultiMatrix* b) { Combine(a, b, (x, y) => x - y); }

    /// <summary>Flat-field division: a divided by b normalised to its mean, so that a keeps its level.</summary>
    internal static void DivideMultiMatrix(MultiMatrix* a, MultiMatrix* b)
    {
        double sum = 0;
        int n = 0;
        for (int p = 0; p < b->Planes; p++)
        {
            Matrix* y = MatrixMemory.Plane(b, p);
            for (int i = 0; i < y->Width * y->Height; i++, n++) sum += y->Data[i];
        }
        float mean = (float)(sum / Math.Max(1, n));
        Combine(a, b, (x, y) => y == 0 ? x : x * mean / y);
    }

    internal static MultiMatrix* CopyMultiMatrix(MultiMatrix* m) { return CopyMultiMatrixArea(m, 0, 0, MultiMatrixWidth(m), MultiMatrixHeight(m), false); }

    /// <summary>Shifts every plane by a sub-pixel offset (bilinear); uncovered pixels become 0.</summary>
    internal static void ShiftMultiMatrix(MultiMatrix* m, float dx, float dy)
    {
        for (int p = 0; p < m->Planes; p++)
        {
            Matrix* a = MatrixMemory.Plane(m, p);
            Matrix* c = CopyMatrixArea(a, 0, 0, a->Width, a->Height, false);
            for (int y = 0; y < a->Height; y++)
                for (int x = 0; x < a->Width; x++)
                    a->Data[y * a->Width + x] = MatrixMemory.Sample(c, x - dx, y - dy);
            MatrixMemory.FreeMatrix(c);
            delete(c);
        }
    }

    /// <summary>Frees the planes of a MultiMatrix (the struct itself is freed with delete).</summary>
    internal static void FreeMultiMatrixPlanes(MultiMatrix* m)
    {
        for (int p = 0; p < 3; p++)
        {
            Matrix* a = MatrixMemory.Plane(m, p);
            if (a == null) continue;
            MatrixMemory.FreeMatrix(a);
            delete(a);
        }
        m->Plane0 = m->Plane1 = m->Plane2 = null;
        m->Planes = 0;
    }

    internal static MultiMatrix* CopyMultiMatrixArea(MultiMatrix* m, int x, int y, int width, int height, bool unused)
    {
        MultiMatrix* c = (MultiMatrix*)@new((ulong)sizeof(MultiMatrix));
        c->Planes = m->Planes;
        c->Plane0 = CopyMatrixArea(m->Plane0, x, y, width, height, unused);
        c->Plane1 = m->Planes > 1 ? CopyMatrixArea(m->Plane1, x, y, width, height, unused) : null;
        c->Plane2 = m->Planes > 2 ? CopyMatrixArea(m->Plane2, x, y, width, height, unused) : null;
        return c;
    }

    /// <summary>A new matrix holding the given area of a (0 where it lies outside a).</summary>
    internal static Matrix* CopyMatrixArea(Matrix* a, int x, int y, int width, int height, bool unused)
    {
        Matrix* c = MatrixMemory.NewMatrix(width, height);
        for (int r = 0; r < height; r++)
            for (int col = 0; col < width; col++)
                if (r + y >= 0 && r + y < a->Height && col + x >= 0 && col + x < a->Width)
                    c->Data[r * width + col] = a->Data[(r + y) * a->Width + col + x];
        return c;
    }

    /// <summary>A new matrix: a resampled to width by height.</summary>
    internal static Matrix* ResampleMatrix(int width, int height, Matrix* a)
    {
        Matrix* c = MatrixMemory.NewMatrix(width, height);
        float sx = (float)a->Width / width, sy = (float)a->Height / height;
        for (int y = 0; y < height; y++)
            for (int x = 0; x < width; x++)
                c->Data[y * width + x] = MatrixMemory.Sample(a, Math.Max(0, Math.Min((x + 0.5f) * sx - 0.5f, a->Width - 1)), Math.Max(0, Math.Min((y + 0.5f) * sy - 0.5f, a->Height - 1)));
        return c;
    }

    /// <summary>Scales every value by a percentage.</summary>
    internal static void ScaleMatrixByPercentage(Matrix* a, float percentage, bool unused)
    {
        for (int i = 0; i < a->Width * a->Height; i++) a->Data[i] *= percentage / 100f;
    }

    internal static void ClearMatrix(Matrix* a)
    {
        for (int i = 0; i < a->Width * a->Height; i++) a->Data[i] = 0;
    }

    /// <summary>Grows the matrix by the margins, the content staying at the top left.</summary>
    internal static void GrowMatrix(Matrix* a, int left, int right, int top, int bottom)
    {
        MatrixMemory.Replace(a, CopyMatrixArea(a, 0, 0, a->Width + left + right, a->Height + top + bottom, false));
    }

    /// <summary>Moves the margins: the content moves left by left and up by top (negative values move it right and down).</summary>
    internal static void MoveMatrixContent(Matrix* a, int left, int right, int top, int bottom)
    {
        MatrixMemory.Replace(a, CopyMatrixArea(a, left, top, a->Width, a->Height, false));
    }

    /// <summary>The mean of a.</summary>
    internal static float MatrixMean(Matrix* a)
    {
        double sum = 0;
        for (int i = 0; i < a->Width * a->Height; i++) sum += a->Data[i];
        return (float)(sum / Math.Max(1, a->Width * a->Height));
    }

    /// <summary>The spread of a around the given mean (its standard deviation).</summary>
    internal static float MatrixStdDeviation(Matrix* a, float mean)
    {
        double sum = 0;
        for (int i = 0; i < a->Width * a->Height; i++) sum += (a->Data[i] - mean) * (a->Data[i] - mean);
        return (float)Math.Sqrt(sum / Math.Max(1, a->Width * a->Height));
    }
}

namespace CSEngine
{
    public enum PixelMathOperation { None, Add, Substract, Divide }

    public enum AlignAlgorithm { NoAlg, simpleStacker }
}
