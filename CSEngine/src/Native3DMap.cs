using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 96)]
public unsafe struct MultiMatrix
{
    /// <summary>One plane (mono) or three (RGB), all of the same size.</summary>
    public int Planes;
    public Matrix* Plane0;
    public Matrix* Plane1;
    public Matrix* Plane2;
};

[StructLayout(LayoutKind.Sequential, Size = 64)]
public unsafe struct Matrix
{
    public int Width;
    public int Height;
    /// <summary>Width * Height floats, row after row, in unmanaged memory.</summary>
    public float* Data;
};
