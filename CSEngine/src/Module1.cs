/*
 * Declares the engine's public enumerations for exposure sequencing, frame kinds and scale modes,
 * plus a static module class. That class mixes native imports (C memory and float math, C++
 * exception helpers, Windows pointer encoding) with small helpers for matrices, stars and
 * quadruple matches, and with the load and unload plumbing of a mixed native module. Loading
 * stores a failure message in a GCHandle cell, counts the load in LoadCount and initializes; on
 * failure it undoes the count and throws ModuleLoadException with the stored message. Unloading
 * runs the exit callbacks through OnModuleUnload, gated by UnloadCounter and UnloadEntered. A
 * nesting counter, LockDepth, guards the setup of the at-exit tables.
 */
using CrtImplementationDetails;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

namespace CSEngine {
    /// <summary>
    /// Only holds the nested enumerations shared with callers; it has no fields or methods of its
    /// own.
    /// </summary>
    public class Definitions {
        /// <summary>
        /// Member values are set explicitly, so reordering the members does not change the numbers
        /// stored or compared elsewhere.
        /// </summary>
        public enum ExposureSequenceType : int {

            Single = 0,

            Loop = 1,

            Sequence = 2,
        }

        /// <summary>
        /// Light through Bias are fixed at 0 to 3; any code that compares these as plain ints
        /// depends on them staying put.
        /// </summary>
        public enum FrameType : int {

            Light = 0,

            Dark = 1,

            Flat = 2,

            Bias = 3,
        }

        /// <summary>
        /// Low through User are fixed at 0 to 4 as int values, independent of declaration order.
        /// </summary>
        public enum ScaleType : int {

            Low = 0,

            Medium = 1,

            High = 2,

            Range = 3,

            User = 4,
        }
    }
}

internal partial class Module1 {
    /// <summary>
    /// FixedAddressValueType pins each of these statics at one address for its lifetime, so native
    /// code may keep pointers to them. The progress-state fields return to Indeterminate through
    /// their matching Reset methods.
    /// </summary>
    [FixedAddressValueType]
    internal static Progress.State ProgressStateDg;

    /// <summary>
    /// Cleared only by ResetProgressActive in the code shown here.
    /// </summary>
    [FixedAddressValueType]
    internal static bool IsProgressActive;

    [FixedAddressValueType]
    internal static Progress.State ProgressStateDl;

    [FixedAddressValueType]
    internal static Progress.State ProgressStateDp;

    /// <summary>
    /// The first OnModuleUnload that passes the counter check swaps this to 1 with
    /// Interlocked.Exchange. Later calls then see 1 and skip the cleanup until ResetUnloadEntered
    /// sets it back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int UnloadEntered;

    /// <summary>
    /// OnModuleUnload does nothing while this is zero, and ResetUnloadCounter sets it to zero.
    /// </summary>
    [FixedAddressValueType]
    internal static int UnloadCounter;

    [FixedAddressValueType]
    internal static Progress.State ProgressStateDz;

    /// <summary>
    /// Capacity of the app-domain exit table in entries. It is set to 32 when 256 bytes are
    /// allocated, which is 32 function pointers of 8 bytes each in a 64-bit process.
    /// </summary>
    [FixedAddressValueType]
    internal static ulong __exit_list_size_app_domain;

    /// <summary>
    /// Holds an EncodePointer result, not a raw address, so it must pass through DecodePointer
    /// before use. When it equals the end pointer, the table is empty.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;

    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;

    /// <summary>
    /// Nesting depth of EnterLockScope and ExitLockScope. It is reset to 0 when a new lock object
    /// is created, and the object is freed when the depth drops back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int LockDepth;

    /// <summary>
    /// Raw GCHandle value, where null means none is stored. SetValueHandle clears it before
    /// allocating a new one.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void* ValueHandle;

    /// <summary>
    /// Turns a value produced by EncodePointer back into the usable pointer. The exit-table
    /// pointers are stored in encoded form.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    public static extern unsafe void* DecodePointer(void* Ptr);

    /// <summary>
    /// Returns an encoded form of a pointer that must go through DecodePointer before it is
    /// dereferenced.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* EncodePointer(void* Ptr);

    /// <summary>
    /// The single-precision math imports (floorf, sqrtf, powf, logf, ceilf, cosf) all bind by entry
    /// name to the C math library with the cdecl convention.
    /// </summary>
    [DllImport("libm.so.6", EntryPoint = "floorf", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern float floorf(float p0);

    [DllImport("libc", EntryPoint = "malloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* @new(ulong p0);

    /// <summary>
    /// The C++ exception-support imports from vcruntime140 cover size query, rethrow detection,
    /// object registration, filtering and throwing.
    /// </summary>
    [DllImport("vcruntime140.dll", EntryPoint = "__CxxQueryExceptionSize", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();

    [DllImport("vcruntime140.dll", EntryPoint = "__CxxDetectRethrow", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxDetectRethrow(void* p0);

    /// <summary>
    /// Raises a native C++ exception from an object pointer and its throw-info descriptor.
    /// </summary>
    [DllImport("vcruntime140.dll", EntryPoint = "_CxxThrowException", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    [DllImport("libm.so.6", EntryPoint = "sqrtf", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern float sqrtf(float p0);

    [DllImport("vcruntime140.dll", EntryPoint = "__CxxUnregisterExceptionObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

    [DllImport("libc", EntryPoint = "free", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void delete(void* p0);

    /// <summary>
    /// Returns processor time in C runtime clock ticks.
    /// </summary>
    [DllImport("libc", EntryPoint = "clock", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int clock();

    [DllImport("vcruntime140.dll", EntryPoint = "__CxxExceptionFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    [DllImport("libc", EntryPoint = "free", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DeleteArray(void* p0);

    /// <summary>
    /// Blocks the calling thread for the given number of milliseconds.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "Sleep", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);

    [DllImport("vcruntime140.dll", EntryPoint = "__CxxRegisterExceptionObject", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

    [DllImport("libm.so.6", EntryPoint = "powf", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern float powf(float p0, float p1);

    [DllImport("libc", EntryPoint = "malloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* NewArray(ulong p0);

    [DllImport("libc", EntryPoint = "memmove", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* memmove(void* p0, void* p1, ulong p2);

    /// <summary>
    /// These imports bind to standard-library helpers that throw length-error, out-of-range and
    /// bad-alloc exceptions, so calls to them do not return normally.
    /// </summary>
    [DllImport("msvcp140.dll", EntryPoint = "?_Xlength_error@std@@YAXPEBD@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ThrowLengthError(sbyte* p0);

    [DllImport("msvcp140.dll", EntryPoint = "?_Xout_of_range@std@@YAXPEBD@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void ThrowOutOfRange(sbyte* p0);

    [DllImport("msvcp140.dll", EntryPoint = "?_Xbad_alloc@std@@YAXXZ", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void ThrowBadAlloc();

    /// <summary>
    /// Maps an error code to a message string owned by the runtime library.
    /// </summary>
    [DllImport("msvcp140.dll", EntryPoint = "?_Syserror_map@std@@YAPEBDH@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe sbyte* MapSystemError(int p0);

    [DllImport("msvcp140.dll", EntryPoint = "?_Winerror_map@std@@YAHH@Z", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe sbyte* MapWindowsError(int p0);

    [DllImport("libm.so.6", EntryPoint = "logf", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern float logf(float p0);

    [DllImport("libm.so.6", EntryPoint = "ceilf", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern float ceilf(float p0);

    [DllImport("libc", EntryPoint = "malloc", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* malloc(ulong p0);

    [DllImport("libm.so.6", EntryPoint = "cosf", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern float cosf(float p0);

    [DllImport("libc", EntryPoint = "free", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void free(void* p0);

    /// <summary>
    /// No DllImport is attached, so this is resolved as unmanaged code rather than by name from an
    /// external library.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern unsafe void* _getFiberPtrId();

    [DllImport("msvcrt.dll", EntryPoint = "_amsg_exit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _amsg_exit(int p0);

    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
    internal static extern void __security_init_cookie();

    [DllImport("msvcrt.dll", EntryPoint = "terminate", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();

    /// <summary>
    /// Runs C runtime cleanup without ending the process. ExitCallbackCleanup calls it only when
    /// CRuntimeStarted is set.
    /// </summary>
    [DllImport("msvcrt.dll", EntryPoint = "_cexit", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void _cexit();

    [SuppressUnmanagedCodeSecurity]
    [DllImport("vcruntime140.dll", EntryPoint = "__FrameUnwindFilter", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    /// <summary>
    /// Works as a deleting destructor. The inner planes are always freed, and bit 0 of flags also
    /// releases the MultiMatrix block itself. For example, flags 1 frees both while flags 0 frees
    /// only the planes. The same pointer is returned either way, so it must not be dereferenced
    /// after bit 0 was passed.
    /// </summary>
    internal unsafe static void* ReleaseMultiMatrix(MultiMatrix* a, uint flags)
    {
        FreeMultiMatrixPlanes(a);
        if ((flags & 1u) != 0u)
        {
            // The single-pointer delete binds to free.
            delete(a);
        }
        return a;
    }

    /// <summary>
    /// This two-pointer overload has an empty body. Releasing memory goes through the
    /// single-pointer delete.
    /// </summary>
    internal unsafe static void delete(void* A_0, void* A_1)
    {
    }

    /// <summary>
    /// Sorts stars by descending SNR. Comparing SNR 5 with SNR 8 returns 1, so the SNR 8 star sorts
    /// first.
    /// </summary>
    internal static int CompareStarSnr(CSEngine.Star s1, CSEngine.Star s2)
    {
        if (s1.SNR < s2.SNR)
        {
            return 1;
        }
        if (s1.SNR == s2.SNR)
        {
            return 0;
        }
        return -1;
    }

    /// <summary>
    /// Sorts matches by ascending Error. Comparing Error 0.2 with Error 0.5 returns -1, so the
    /// smaller error sorts first.
    /// </summary>
    internal static int CompareQuadrupleError(CSEngine.QuadrupleMatch q1, CSEngine.QuadrupleMatch q2)
    {
        if (q1.Error < q2.Error)
        {
            return -1;
        }
        if (q1.Error == q2.Error)
        {
            return 0;
        }
        return 1;
    }

    /// <summary>
    /// Follows the same pattern as ReleaseMultiMatrix. FreeCentroidInternals has an empty body, so
    /// only bit 0 of flags changes anything, by freeing the Centroid block.
    /// </summary>
    internal unsafe static void* ReleaseCentroid(Centroid* a, uint flags)
    {
        FreeCentroidInternals(a);
        if ((flags & 1u) != 0u)
        {
            delete(a);
        }
        return a;
    }

    /// <summary>
    /// Forwards to ResetNativeBlock with true and zero.
    /// </summary>
    internal unsafe static void DisposeStdBuffer(NativeBlock* a)
    {
        ResetNativeBlock(a, true, 0uL);
    }

    /// <summary>
    /// The body is empty, so calling it has no effect.
    /// </summary>
    internal unsafe static void FreeCentroidInternals(Centroid* a)
    {
    }

    /// <summary>
    /// Raises _X to an integer power by squaring, using one multiplication per bit of the exponent.
    /// For 2 to the power 5: num is 101 in binary, so result becomes 2, then _X becomes 4 and then
    /// 16, and result ends as 2 times 16, which is 32. An exponent of 0 returns 1.
    /// </summary>
    internal static float PowFloat(float _X, int _Y)
    {
        uint num;
        if (_Y >= 0)
        {
            num = (uint)_Y;
        }
        else
        {
            // For int.MinValue the negation wraps, but the cast to uint still yields 2147483648,
            // the correct magnitude.
            num = (uint)(-_Y);
        }
        float result = 1f;
        while (true)
        {
            if ((num & 1u) != 0u)
            {
                result *= _X;
            }
            // Breaking before squaring skips a square whose result would never be used.
            num >>= 1;
            if (num == 0u)
            {
                break;
            }
            _X *= _X;
        }
        if (_Y < 0)
        {
            // A negative exponent takes the reciprocal in double and then narrows it: 2 to the
            // power -2 gives 1 divided by 4, which is 0.25.
            return (float)(1d / result);
        }
        return result;
    }

    internal unsafe static float ComputeMatrixScale(Matrix* a)
    {
        // The mean is computed once and passed to MatrixStdDeviation, so the result is the
        // standard deviation about that mean.
        return MatrixStdDeviation(a, MatrixMean(a));
    }

    internal unsafe static void ExpandMatrixMargins(Matrix* a, int left, int right, int top, int bottom)
    {
        // GrowMatrix receives the four margins as given, then MoveMatrixContent receives each
        // margin negated.
        GrowMatrix(a, left, right, top, bottom);
        MoveMatrixContent(a, -left, -right, -top, -bottom);
    }

    internal unsafe static Matrix* CropMatrix(Matrix* a, int x, int y, int width, int height)
    {
        // Passes false as the final flag of CopyMatrixArea.
        return CopyMatrixArea(a, x, y, width, height, false);
    }

    internal unsafe static void ResetMatrix(Matrix* a)
    {
        ClearMatrix(a);
    }

    internal unsafe static Matrix* ResizeMatrix(Matrix* a, int width, int height)
    {
        // ResampleMatrix takes the width and height first and the matrix last, unlike this
        // wrapper.
        return ResampleMatrix(width, height, a);
    }

    internal unsafe static void ScaleMatrix(Matrix* a, float percentage)
    {
        ScaleMatrixByPercentage(a, percentage, false);
    }

    /// <summary>
    /// Cubic convolution kernel with parameter -0.5. It is symmetric through the absolute value and
    /// zero beyond a distance of 2. Example weights: x=0 gives 1, x=1 gives 0, x=1.5 gives 5.625
    /// minus 1.6875 minus 6 plus 2, which is -0.0625, and x=2 gives 0.
    /// </summary>
    internal static float CubicKernelWeight(float x)
    {
        float num = x;
        if (x < 0f)
        {
            num = 0f - x;
        }
        if (num > 2f)
        {
            return 0f;
        }
        // On the inner interval the formula is 1.5|x|³ minus 2.5|x|² plus 1. On the outer interval
        // it is -0.5|x|³ plus 2.5|x|² minus 4|x| plus 2, so both pieces meet at 0 when |x| is 1.
        if (num <= 1f)
        {
            return (float)(num * 1.5 * num * num - num * 2.5 * num + 1.0);
        }
        return (float)(num * 2.5 * num - num * 0.5 * num * num - num * 4.0 + 2.0);
    }

    internal unsafe static MultiMatrix* CropMultiMatrix(MultiMatrix* a, int x, int y, int width, int height)
    {
        // Passes false as the final flag of CopyMultiMatrixArea.
        return CopyMultiMatrixArea(a, x, y, width, height, false);
    }

    /// <summary>
    /// Only the Windows DLL reasons process detach (0) and process attach (1) count as valid. Any
    /// other value, including uint.MaxValue, returns true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsDllMainReasonInvalid()
    {
        if (__native_dllmain_reason == uint.MaxValue)
        {
            return true;
        }
        return __native_dllmain_reason != 1 && __native_dllmain_reason != 0;
    }

    /// <summary>
    /// Carries both the exception that stopped the load and the one raised while cleaning up after
    /// it; nestedException may be null.
    /// </summary>
    internal static void ThrowNestedLoadFailure(Exception innerException, Exception nestedException)
    {
        throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    /// <summary>
    /// Both overloads always throw and never return normally.
    /// </summary>
    internal static void ThrowModuleLoadFailure(string errorMessage)
    {
        throw new ModuleLoadException(errorMessage);
    }

    internal static void ThrowModuleLoadFailure(string errorMessage, Exception innerException)
    {
        throw new ModuleLoadException(errorMessage, innerException);
    }

    internal static void RegisterUninitializer(EventHandler handler)
    {
        ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// The cookie is ignored, and the method always returns 0.
    /// </summary>
    [SecuritySafeCritical]
    internal unsafe static int KeepAliveCookie(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsStartupPending()
    {
        // True if the default domain check passes while StartupCompleted is still false. It is
        // also true if the native check passes while NativeInitialized is false and the native
        // startup state is still uninitialized.
        return (IsDefaultDomainInitialized() && !StartupCompleted) || (IsNativeInitialized() && !NativeInitialized && __native_startup_state == __enative_startup_state.__uninitialized);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasInitializedFlag()
    {
        return DefaultDomainInitialized;
    }

    internal static void ResetUnloadCounter()
    {
        UnloadCounter = 0;
    }

    internal static void ResetUnloadEntered()
    {
        UnloadEntered = 0;
    }

    internal static void ResetProgressActive()
    {
        IsProgressActive = false;
    }

    /// <summary>
    /// All four progress-state resets use Indeterminate as the idle value.
    /// </summary>
    internal static void ResetProgressStateDg()
    {
        ProgressStateDg = Progress.State.Indeterminate;
    }

    internal static void ResetProgressStateDp()
    {
        ProgressStateDp = Progress.State.Indeterminate;
    }

    internal static void ResetProgressStateDz()
    {
        ProgressStateDz = Progress.State.Indeterminate;
    }

    internal static void ResetProgressStateDl()
    {
        ProgressStateDl = Progress.State.Indeterminate;
    }

    [SecurityCritical]
    internal unsafe static void InitializeAppDomainLoad(LanguageSupport* a)
    {
        // The message is stored before the step runs, so a later GetHandleMessage after a failure
        // reports this stage.
        SetHandleMessage((NativeRecord8*)a, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        SetDefaultDomainInitialized();
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void RegisterUnloadEvents(LanguageSupport* a)
    {
        // The message is set before the registration, so a failure while registering reports this
        // text. OnModuleUnload becomes the handler.
        SetHandleMessage((NativeRecord8*)a, "The C++ module failed to load during registration for the unload events.\n");
        RegisterUninitializer(new EventHandler(OnModuleUnload));
    }

    [SecurityCritical]
    internal static void RunAppExitCallback()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// The steps run in a fixed order: exit callbacks, then clearing StartupCompleted, then C
    /// runtime cleanup only if it was started. NativeInitialized is cleared in every case, and the
    /// cookie is unused.
    /// </summary>
    [SecurityCritical]
    internal unsafe static int ExitCallbackCleanup(void* cookie)
    {
        _exit_callback();
        StartupCompleted = false;
        if (CRuntimeStarted)
        {
            _cexit();
            // The startup state is set back to uninitialized and CRuntimeStarted is cleared, so a
            // second call does not run _cexit again.
            __native_startup_state = __enative_startup_state.__uninitialized;
            CRuntimeStarted = false;
        }
        NativeInitialized = false;
        return 0;
    }

    [PrePrepareMethod]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    internal static void OnModuleUnload(object source, EventArgs arguments)
    {
        // Runs the cleanup only when UnloadCounter is nonzero and this is the first entry since
        // UnloadEntered was last cleared.
        if (UnloadCounter != 0 && Interlocked.Exchange(ref UnloadEntered, 1) == 0)
        {
            // The decrement is taken before the callbacks run. With LoadCount 2 it drops to 1 and
            // ClearInitialized is skipped; with LoadCount 1 it drops to 0 and ClearInitialized
            // runs.
            bool flag = Interlocked.Decrement(ref LoadCount) == 0;
            RunAppExitCallback();
            if (flag)
            {
                ClearInitialized();
            }
        }
    }

    /// <summary>
    /// Undoes the load count taken by LoadNativeModule and runs the exit callbacks. Any exception
    /// raised during this cleanup becomes a ModuleLoadExceptionHandlerException that also carries
    /// the original exception.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void FinalizeLoadFailure(LanguageSupport* a, Exception innerException)
    {
        try
        {
            bool flag = Interlocked.Decrement(ref LoadCount) == 0;
            RunAppExitCallback();
            if (flag)
            {
                ClearInitialized();
            }
        }
        catch (Exception nestedException)
        {
            ThrowNestedLoadFailure(innerException, nestedException);
        }
        catch
        {
            ThrowNestedLoadFailure(innerException, null);
        }
    }

    [SecurityCritical]
    internal unsafe static LanguageSupport* AllocateLanguageHandle(LanguageSupport* a)
    {
        // The handle cell must be allocated before SetHandleMessage or GetHandleMessage can use
        // it.
        AllocateHandleCell((NativeRecord8*)a);
        return a;
    }

    [SecurityCritical]
    internal unsafe static void FreeLanguageHandle(LanguageSupport* a)
    {
        FreeHandleCell((NativeRecord8*)a);
    }

    /// <summary>
    /// Stores a default failure message, counts the load, then calls InitializeNative. On any
    /// failure it undoes the count, but only if the count was taken, and then throws
    /// ModuleLoadException with the most recently stored message.
    /// </summary>
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    internal unsafe static void LoadNativeModule(LanguageSupport* a)
    {
        bool flag = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            SetHandleMessage((NativeRecord8*)a, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            // The increment and flag=true sit in a finally block inside a constrained region, so
            // an asynchronous abort cannot land between them. The catch blocks then see flag
            // exactly when LoadCount was raised.
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref LoadCount);
                flag = true;
            }
            InitializeNative(a);
        }
        catch (Exception result)
        {
            if (flag)
            {
                FinalizeLoadFailure(a, result);
            }
            // The message is read back from the handle, so a more specific message stored during
            // InitializeNative replaces the default one.
            ThrowModuleLoadFailure(GetHandleMessage((NativeRecord8*)a), result);
        }
        catch
        {
            if (flag)
            {
                FinalizeLoadFailure(a, null);
            }
            ThrowModuleLoadFailure(GetHandleMessage((NativeRecord8*)a), null);
        }
    }

    /// <summary>
    /// Allocates a GCHandle with a null target and writes its value as a 64-bit integer into the
    /// first 8 bytes of the record. SetHandleMessage, GetHandleMessage and FreeHandleCell read
    /// those same 8 bytes back.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal unsafe static NativeRecord8* AllocateHandleCell(NativeRecord8* a)
    {
        IntPtr value = (IntPtr)GCHandle.Alloc(null);
        *(long*)a = (long)value.ToPointer();
        return a;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void FreeHandleCell(NativeRecord8* a)
    {
        // The handle is rebuilt from the stored value and freed, and the cell is zeroed afterward.
        IntPtr value = new IntPtr(*(long*)a);
        GCHandle gCHandle = (GCHandle)value;
        gCHandle.Free();
        *(long*)a = 0L;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static NativeRecord8* SetHandleMessage(NativeRecord8* a, string t)
    {
        // Retargets the existing handle to the string without allocating a new handle.
        IntPtr value = new IntPtr(*(long*)a);
        GCHandle gCHandle = (GCHandle)value;
        gCHandle.Target = t;
        return a;
    }

    [SecuritySafeCritical]
    internal unsafe static string GetHandleMessage(NativeRecord8* a)
    {
        IntPtr value = new IntPtr(*(long*)a);
        GCHandle gCHandle = (GCHandle)value;
        // Casts the target to string. Only SetHandleMessage assigns a target, and it always stores
        // a string.
        return (string)gCHandle.Target;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static ValueType GetValueHandleTarget()
    {
        // Returns null when no handle is stored; otherwise it rebuilds the handle from the raw
        // pointer.
        if (ValueHandle != null)
        {
            IntPtr value = new IntPtr(ValueHandle);
            return (ValueType)GCHandle.FromIntPtr(value);
        }
        return null;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void SetValueHandle(object value)
    {
        // The stored handle value is cleared before AllocateValueHandle runs.
        ValueHandle = null;
        AllocateValueHandle(value);
    }

    [SecuritySafeCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool HasValueHandle()
    {
        return GetValueHandleObject() != null;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void EnterLockScope()
    {
        // The first entry creates the lock object and restarts the depth at zero. For example,
        // enter, enter, exit, exit gives depths 1, 2, 1 and 0, and the object is freed on the last
        // exit.
        if (!HasValueHandle())
        {
            SetValueHandle(new object());
            LockDepth = 0;
        }
        LockDepth++;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ExitLockScope()
    {
        // The object is released only when the depth reaches exactly zero.
        LockDepth--;
        if (LockDepth == 0)
        {
            FreeValueHandle();
        }
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void EnterMonitor()
    {
        // Uses the shared object as the monitor, so each call must be paired with ExitMonitor on
        // the same thread.
        Monitor.Enter(GetValueHandleObject());
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ExitMonitor()
    {
        Monitor.Exit(GetValueHandleObject());
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryEnterMonitor()
    {
        // Returns false without locking when no lock object exists.
        bool result = false;
        if (HasValueHandle())
        {
            EnterMonitor();
            result = true;
        }
        return result;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool TryExitMonitor()
    {
        // Returns false without calling Monitor.Exit when no lock object exists.
        bool result = false;
        if (HasValueHandle())
        {
            ExitMonitor();
            result = true;
        }
        return result;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool AcquireLockDepth()
    {
        // Enters a scope and then reports whether the lock object exists. ReleaseLockDepth is its
        // counterpart.
        EnterLockScope();
        return HasValueHandle();
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void ReleaseLockDepth()
    {
        ExitLockScope();
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static int _initatexit_m()
    {
        // Allocates 256 bytes, which holds 32 eight-byte entries, and stores the begin pointer in
        // encoded form. Begin equal to end marks an empty table. Returns 1 after setting up the
        // table, otherwise 0.
        int num = 0;
        if (AcquireLockDepth())
        {
            IntPtr ptr = Marshal.AllocHGlobal(256);
            __onexitbegin_m = (delegate*<void>*)EncodePointer(ptr.ToPointer());
            __onexitend_m = __onexitbegin_m;
            __exit_list_size = 32uL;
            num = 1;
        }
        return num;
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static int _initatexit_app_domain()
    {
        // The table setup matches _initatexit_m, but this method returns 1 whether or not the
        // setup ran.
        if (AcquireLockDepth())
        {
            IntPtr ptr = Marshal.AllocHGlobal(256);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(ptr.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32uL;
        }
        return 1;
    }

    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        // Gets the handle of the module that defines ThisModule.
        return typeof(ThisModule).Module.ModuleHandle;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
    {
        // Treats the pointer value as a metadata token and keeps only its low 32 bits through the
        // int cast. It then resolves that token to a method in this module and returns the
        // method's native entry point.
        return (delegate*<void*>)GetThisModuleHandle().ResolveMethodHandle((int)(nint)methodToken).GetFunctionPointer().ToPointer();
    }
}
