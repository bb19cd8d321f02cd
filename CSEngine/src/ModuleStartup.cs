/*
 * Holds the module's startup bookkeeping on Module1. Static flags and a startup state are set and
 * cleared by small helpers, one GCHandle slot keeps a managed object behind an untyped pointer,
 * and a helper frees or resets a native memory block. The exception types report load failures,
 * and the handler variant carries a second, nested exception. _ModuleUninitializer subscribes one
 * handler to both domain unload and process exit, and the sequential structs fix field layouts for
 * native interop.
 */
using System;
using System.Runtime.InteropServices;

namespace CrtImplementationDetails
{
    internal class Progress
    {
        internal enum State { Indeterminate, Normal, Paused, Error }
    }
}

[StructLayout(LayoutKind.Sequential)]
internal struct _s__ThrowInfo { internal uint attributes; internal int pmfnUnwind, pForwardCompat, pCatchableTypeArray; }

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct _EXCEPTION_POINTERS { internal void* ExceptionRecord; internal void* ContextRecord; }

/// <summary>An 8-byte record holding a GCHandle.</summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct NativeRecord8 { internal long Handle; }

/// <summary>
/// Sized to 8 bytes, the same as the NativeRecord8 it holds, so the wrapper adds nothing to the
/// layout.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
internal struct LanguageSupport { internal NativeRecord8 Message; }

[StructLayout(LayoutKind.Sequential)]
internal struct Centroid { internal float X, Y; }

[StructLayout(LayoutKind.Sequential)]
internal unsafe struct NativeBlock { internal void* Data; internal ulong Size; }

internal class ThisModule { }

internal class ModuleLoadException : Exception
{
    internal ModuleLoadException(string message) : base(message) { }
    internal ModuleLoadException(string message, Exception inner) : base(message, inner) { }
}

internal class ModuleLoadExceptionHandlerException : ModuleLoadException
{
    internal Exception NestedException;
    /// <summary>
    /// NestedException keeps a second failure next to the InnerException passed to the base
    /// constructor.
    /// </summary>
    internal ModuleLoadExceptionHandlerException(string message, Exception inner, Exception nested) : base(message, inner) { NestedException = nested; }
}

namespace ModuleUninitializer
{
    internal static class _ModuleUninitializer
    {
        /// <summary>
        /// Each call adds the handler to both events, and += does not remove duplicates, so calling
        /// AddHandler twice subscribes it twice.
        /// </summary>
        internal static void AddHandler(EventHandler handler)
        {
            AppDomain.CurrentDomain.DomainUnload += handler;
            AppDomain.CurrentDomain.ProcessExit += handler;
        }
    }
}

internal enum __enative_startup_state { __uninitialized, __initializing, __initialized }

internal unsafe partial class Module1
{
    internal static uint __native_dllmain_reason = uint.MaxValue;
    internal static __enative_startup_state __native_startup_state;
    internal static bool StartupCompleted, DefaultDomainInitialized, NativeInitialized, CRuntimeStarted;
    internal static int LoadCount;
    internal static ulong __exit_list_size;
    internal static delegate*<void>* __onexitbegin_m;
    internal static delegate*<void>* __onexitend_m;

    internal static bool IsDefaultDomainInitialized() { return DefaultDomainInitialized; }
    internal static bool IsNativeInitialized() { return NativeInitialized; }
    internal static void SetDefaultDomainInitialized() { DefaultDomainInitialized = true; }
    /// <summary>
    /// The argument is not read: the method only sets NativeInitialized and moves
    /// __native_startup_state to __initialized.
    /// </summary>
    internal static void InitializeNative(LanguageSupport* a) { NativeInitialized = true; __native_startup_state = __enative_startup_state.__initialized; }
    /// <summary>
    /// Only the two flags are reset; __native_startup_state, StartupCompleted and CRuntimeStarted
    /// keep their values.
    /// </summary>
    internal static void ClearInitialized() { DefaultDomainInitialized = false; NativeInitialized = false; }

    /// <summary>
    /// Each call allocates a new normal GCHandle that keeps value alive, so pair it with
    /// FreeValueHandle before the next call.
    /// </summary>
    internal static void AllocateValueHandle(object value) { ValueHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer(); }

    /// <summary>
    /// Returns null while no handle is held, for example after FreeValueHandle.
    /// </summary>
    internal static object GetValueHandleObject() { return ValueHandle == null ? null : GCHandle.FromIntPtr(new IntPtr(ValueHandle)).Target; }

    internal static void FreeValueHandle()
    {
        // Setting the pointer to null afterwards makes a second call do nothing and makes
        // GetValueHandleObject return null instead of reading a freed handle.
        if (ValueHandle != null) GCHandle.FromIntPtr(new IntPtr(ValueHandle)).Free();
        ValueHandle = null;
    }

    internal static void ResetNativeBlock(NativeBlock* a, bool release, ulong size)
    {
        // Data is passed to FreeHGlobal only when release is set, so it must come from
        // AllocHGlobal in that case. Either way the pointer is cleared and Size set, so
        // ResetNativeBlock(b, false, 0) drops the reference without freeing.
        if (release && a->Data != null) Marshal.FreeHGlobal(new IntPtr(a->Data));
        a->Data = null;
        a->Size = size;
    }

    internal static void _app_exit_callback() { }
    internal static void _exit_callback() { }
}
