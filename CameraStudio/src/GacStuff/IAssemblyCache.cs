using System.Runtime.InteropServices;

namespace GacStuff
{
    /// <summary>The fusion.dll assembly cache that CreateAssemblyCache hands out.</summary>
    [ComImport, Guid("E707DCDE-D1CD-11D2-BAB9-00C04F8ECEAE"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IAssemblyCache
    {
    }
}
