/*
 * Declares the native fusion entry point that returns an assembly cache interface.
 */
using System;
using System.Runtime.InteropServices;

namespace GacStuff
{
    class GacApi
    {
        [DllImport("fusion.dll")]
        internal static extern IntPtr CreateAssemblyCache(out IAssemblyCache ppAsmCache, int reserved);
    }

}
