using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 96)]
public struct MultiMatrix
{

    long _unused;
};

[StructLayout(LayoutKind.Sequential, Size = 64)]
public struct Matrix
{
    long _unused;

};
