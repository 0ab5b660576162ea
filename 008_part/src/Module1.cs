/*
 * Holds the module-wide state and helper routines that tie this C++ module's native code to
 * managed objects and to the module's load and unload cycle. Most helpers work on the first eight
 * bytes of a native block: some store or compare a pointer there, some free what it points to, and
 * others keep a GCHandle there so a native structure can refer to a managed Sample, Batch, string
 * or data provider. Loading goes through azn, which saves a stage message in such a handle, counts
 * the module in adt and turns a failure into b.ModuleLoadException carrying that message; azj and
 * azh undo this work on unload. The exit-callback lists are built by _initatexit_m and
 * _initatexit_app_domain, which first take a reference on the lock counted in aeg.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

internal partial class Module1 {
    /// <summary>
    /// FixedAddressValueType gives each of these statics one fixed address for the app domain's
    /// lifetime, so native code may keep a pointer to it; ayv sets this one back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static b.Progress.State acz;
    /// <summary>
    /// Set back to false by ayu.
    /// </summary>
    [FixedAddressValueType]
    internal static bool adb;
    /// <summary>
    /// Set back to 0 by ayy.
    /// </summary>
    [FixedAddressValueType]
    internal static b.Progress.State adf;
    /// <summary>
    /// Set back to 0 by ayw.
    /// </summary>
    [FixedAddressValueType]
    internal static b.Progress.State adi;
    /// <summary>
    /// Guards azj: the first unload call swaps it from 0 to 1, and later calls see 1 and skip the
    /// shutdown work; ayt sets it back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int adl;
    /// <summary>
    /// azj does no shutdown work while this is 0; ays sets it back to 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int adn;
    /// <summary>
    /// Set back to 0 by ayx.
    /// </summary>
    [FixedAddressValueType]
    internal static b.Progress.State adq;
    /// <summary>
    /// Capacity of the app-domain exit list, counted in entries; _initatexit_app_domain sets it to
    /// 32, which is its 256-byte block divided by 8 bytes per function pointer.
    /// </summary>
    [FixedAddressValueType]
    internal static ulong __exit_list_size_app_domain;
    /// <summary>
    /// Start of the app-domain exit list, stored as the value EncodePointer returned, so any reader
    /// must pass it through DecodePointer to get the real address.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;
    /// <summary>
    /// Next free slot of that list; it starts equal to the start pointer, which means the list is
    /// empty.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;
    /// <summary>
    /// Count of callers holding a reference on the lock object: azz raises it, and baa lowers it
    /// and calls azx when it reaches 0.
    /// </summary>
    [FixedAddressValueType]
    internal static int aeg;
    /// <summary>
    /// Raw GCHandle value or null; azt wraps it for callers, and azu clears it before it hands a
    /// new object to azv.
    /// </summary>
    [FixedAddressValueType]
    internal static unsafe void* aeh;



    /// <summary>
    /// Windows pointer-encoding pair: EncodePointer produces the stored form of the exit-list
    /// pointers, and DecodePointer turns a stored value back into the address it came from.
    /// </summary>
    [DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* DecodePointer(void* Ptr);

    [DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SuppressUnmanagedCodeSecurity]
    public static extern unsafe void* EncodePointer(void* Ptr);

    /// <summary>
    /// Native entry point, declared here so managed code can call it; the body is native.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern uint wmainCRTStartup();




    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void baj(std._Container_base0* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void bak(std._Container_base0* p0, std._Container_base0* p1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std._Locinfo* bal(std._Locinfo* p0, int p1, sbyte* p2);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void bam(std._Locinfo* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe sbyte* ban(std._Locinfo* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.locale.id* bao(std.locale.id* p0, ulong p1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern unsafe bool bap(std.ios_base* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int baq(std.ios_base* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe long bar(std.ios_base* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe long bar(std.ios_base* p0, long p1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe sbyte* bas(std.cr* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void bat(std.cs* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void bau(std.ct* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void bav(std.ct* p0, int p1, [MarshalAs(UnmanagedType.U1)] bool p2);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.cs* baw(std.ct* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void bax(std.cu* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.cu* bay(std.cu* p0, double p1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.cu* baz(std.cu* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe ushort bba(std.cs* p0, [MarshalAs(UnmanagedType.U2)] char p1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* bbb(std.cs* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* bbc(std.cs* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* bbd(std.cs* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* bbe(std.cs* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* bbf(std.cs* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void bbg(std.cs* p0, char* p1, char* p2, char* p3);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe char* bbh(std.cs* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void bbi(std.cs* p0, char* p1, char* p2);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void bbi(std.cs* p0, char* p1, char* p2, char* p3);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U2)]
    internal static extern unsafe char bbj(std.ct* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.ct* bbk(std.ct* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.cu* bbl(std.cu* p0, std.cs* p1, [MarshalAs(UnmanagedType.U1)] bool p2, int p3);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.cs* bbm(std.cs* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.cu* bbn(std.ct* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void bbo(std.cu* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe long bbp(std.cs* p0, char* p1, long p2);

    /// <summary>
    /// Native allocator that asn through ass call; they check its result for null before they
    /// return it.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* @new(ulong p0);

    /// <summary>
    /// Takes a pointer argument and returns a pointer, as the Win32 LocalFree signature does.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* LocalFree(void* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern int __CxxQueryExceptionSize();

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxDetectRethrow(void* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe WIDE_CHAR_PAL.LogEvent* bbq(WIDE_CHAR_PAL.LogEvent* p0, WIDE_CHAR_PAL.LogEvent.log_level_e p1, WIDE_CHAR_PAL.MsgText* p2);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe WIDE_CHAR_PAL.AssertFailure* bbr(WIDE_CHAR_PAL.AssertFailure* p0, char* p1, int p2, sbyte* p3);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.bq* bbs(std.bq* p0, std.br* p1, std.locale* p2);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.br* bbt(std.br* p0, std.bq* p1, std.locale* p2);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.br* bbu(WIDE_CHAR_PAL.StrCodeCvtError* p0, std.br* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe WIDE_CHAR_PAL.ProgressTracker* bbv(WIDE_CHAR_PAL.ProgressTracker* p0, WIDE_CHAR_PAL.cd* p1, uint p2, short p3);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void bbw(WIDE_CHAR_PAL.ProgressTracker* p0, uint p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe long bbx(std.br* p0, int p1, std.locale* p2);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe WIDE_CHAR_PAL.MsgText* bby(WIDE_CHAR_PAL.MsgText* p0, uint p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe WIDE_CHAR_PAL.MsgText* bbz(WIDE_CHAR_PAL.MsgText* p0, std.br* p1, int p2);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe WIDE_CHAR_PAL.MsgText* bca(WIDE_CHAR_PAL.MsgText* p0, ulong p1, int p2, int p3, [MarshalAs(UnmanagedType.U1)] bool p4);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe WIDE_CHAR_PAL.MsgText* bca(WIDE_CHAR_PAL.MsgText* p0, uint p1, int p2, int p3, [MarshalAs(UnmanagedType.U1)] bool p4);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe WIDE_CHAR_PAL.MsgText* bca(WIDE_CHAR_PAL.MsgText* p0, int p1, int p2, int p3, [MarshalAs(UnmanagedType.U1)] bool p4);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe WIDE_CHAR_PAL.MsgText* bmy(WIDE_CHAR_PAL.MsgText* p0, int p1, int p2, int p3, [MarshalAs(UnmanagedType.U1)] bool p4);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe WIDE_CHAR_PAL.MsgText* bcb(WIDE_CHAR_PAL.MsgText* p0, double p1, int p2, sbyte p3, int p4, [MarshalAs(UnmanagedType.U1)] bool p5);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe WIDE_CHAR_PAL.AppError* bcc(WIDE_CHAR_PAL.AppError* p0, int p1, WIDE_CHAR_PAL.MsgText* p2, int p3, sbyte* p4);




    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void DeleteCriticalSection(_RTL_CRITICAL_SECTION* p0);

    /// <summary>
    /// Raises a native C++ exception from an object pointer and its throw descriptor.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* bmx(void* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _com_issue_error(int p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void delete(void* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void bcd(void* p0);

    /// <summary>
    /// Win32 conversion from UTF-16 text to a multibyte code page; it returns the number of bytes
    /// written, or needed when the output size is 0, and 0 on failure.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int WideCharToMultiByte(uint p0, uint p1, char* p2, int p3, sbyte* p4, int p5, sbyte* p6, int* p7);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void free(void* p0);

    /// <summary>
    /// Parses a wide-character string as a decimal int.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int _wtoi(char* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* bce(ulong p0);

    /// <summary>
    /// Copies p2 bytes from p1 to p0 and stays correct when the two ranges overlap.
    /// </summary>
    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* memmove(void* p0, void* p1, ulong p2);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.locale* bcf();

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.locale._Locimp* bcg([MarshalAs(UnmanagedType.U1)] bool p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.locale._Locimp* bch([MarshalAs(UnmanagedType.U1)] bool p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.locale._Locimp* bci(std._Locinfo* p0, int p1, std.locale._Locimp* p2, std.locale* p3);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static extern bool bcj();

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void bck(sbyte* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void bcl(int p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void bcm(int p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void bcn(sbyte* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe std.exception* bco(std.exception* p0, std.exception* p1);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void bcp(sbyte* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void bcq();

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe void* _getFiberPtrId();

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _amsg_exit(int p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void __security_init_cookie();

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void Sleep(uint p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void _cexit();

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    [DllImport("", CallingConvention = CallingConvention.Cdecl, EntryPoint = "", ExactSpelling = false, SetLastError = true)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    internal static extern void terminate();
    /// <summary>
    /// Forwards the index unchanged to the interface, so the range check and any exception belong
    /// to the IRawXYData implementation.
    /// </summary>
    internal static double IRawXYData_GetYValue(Solrovan.Data.CommonInterfaces.IRawXYData tic, int index)
    {
        return tic.GetYValue(index);
    }

    /// <summary>
    /// Two-argument overload of delete with an empty body: unlike the one-argument extern delete,
    /// it neither reads nor frees the storage at ptr or place.
    /// </summary>
    internal static unsafe void delete(void* ptr, void* place)
    {
        return;
    }

    /// <summary>
    /// Passes the address of aft to _atexit_m, so aft joins the exit list that _atexit_m maintains.
    /// </summary>
    internal static unsafe void afs()
    {
        _atexit_m((delegate*<void>)(&aft));
        return;
    }

    /// <summary>
    /// Reads the first eight bytes of t as an unsigned value; a zero slot means there is nothing to
    /// hand on, and any other value goes to agl unchanged.
    /// </summary>
    internal static unsafe void agn(WIDE_CHAR_PAL.SharedRefCounter* t)
    {
        ulong num;
        num = (ulong)*(long*)t;
        if (num != 0)
        {
            agl(num);
        }
        return;
    }

    /// <summary>
    /// Sets wh one past us; for example, us of 5 makes wh 6.
    /// </summary>
    internal static void agr()
    {
        wh = us + 1;
        return;
    }

    /// <summary>
    /// Copies us into sy without changing it.
    /// </summary>
    internal static void ags()
    {
        sy = us;
        return;
    }

    /// <summary>
    /// Reads one UTF-16 char at the address in yj and stores it in tc; yj must point to readable
    /// memory.
    /// </summary>
    internal static unsafe void agt()
    {
        tc = *(char*)yj;
        return;
    }

    /// <summary>
    /// Ignores t and always returns 2.
    /// </summary>
    internal static unsafe ushort ain(mdroeng.AnalystDSIntf* t)
    {
        return 2;
    }

    /// <summary>
    /// Calls ajr on t for its effects, then returns style value 3 whatever ajr did.
    /// </summary>
    internal static unsafe mdroeng.tic_style_e aji(mdroeng.AnalystDSIntf* t)
    {
        ajr(t);
        return (mdroeng.tic_style_e)3;
    }

    /// <summary>
    /// Runs aoh on t first; bit 0 of flags then decides whether the memory is also freed. For flags
    /// 0 only aoh runs, and for flags 1 or 3 delete follows. t is returned in both cases.
    /// </summary>
    internal static unsafe void* aju(std.co* t, uint flags)
    {
        aoh(t);
        if ((flags & 1) != 0)
        {
            delete(t);
        }
        return t;
    }

    /// <summary>
    /// Builds new chromatogram settings with fixed arguments on each call, then reads the base peak
    /// mass for the given cycle from that chromatogram's Info; cycle is passed through unchanged.
    /// </summary>
    internal static unsafe double ajv(mdroeng.AnalystDSIntf* t, Solrovan.Data.DataAccess.SampleData.MSExperiment msexperiment, int cycle)
    {
        Solrovan.Data.DataAccess.SampleData.BasePeakChromatogramSettings a = new Solrovan.Data.DataAccess.SampleData.BasePeakChromatogramSettings(0.1, 0.0, null, null);
        return msexperiment.GetBasePeakChromatogram(a).Info.GetBasePeakMass(cycle);
    }

    /// <summary>
    /// The address check makes self-assignment do nothing; without it, amw would clear t, which is
    /// also _Right, before amu copied from it, and the copy would come out empty.
    /// </summary>
    internal static unsafe std.bq* akh(std.bq* t, std.bq* _Right)
    {
        if (t != _Right)
        {
            amw(t, true, 0);
            amu(t, _Right);
        }
        return t;
    }

    /// <summary>
    /// Runs the same amw(t, true, 0) step that akh uses before it copies.
    /// </summary>
    internal static unsafe void aki(std.bq* t)
    {
        amw(t, true, 0);
        return;
    }

    /// <summary>
    /// Same guarded clear-then-copy as akh, using ana to clear and amx to copy; if t and _Right are
    /// the same block, neither step runs.
    /// </summary>
    internal static unsafe std.br* akk(std.br* t, std.br* _Right)
    {
        if (t != _Right)
        {
            ana(t, true, 0);
            amx(t, _Right);
        }
        return t;
    }

    /// <summary>
    /// Runs the same ana(t, true, 0) step that akk uses before it copies.
    /// </summary>
    internal static unsafe void akl(std.br* t)
    {
        ana(t, true, 0);
        return;
    }

    /// <summary>
    /// On distinct objects, passes start 0 and the largest ulong count to amy; nothing is cleared
    /// first, unlike akk.
    /// </summary>
    internal static unsafe std.br* bms(std.br* t, std.br* _Right)
    {
        if (t != _Right)
        {
            amy(t, _Right, 0, ulong.MaxValue);
        }
        return t;
    }

    /// <summary>
    /// Forwards t to ane.
    /// </summary>
    internal static unsafe void ako(std.cy* t)
    {
        ane(t);
        return;
    }

    /// <summary>
    /// Treats the first eight bytes of t as a pointer and passes it to bcd.
    /// </summary>
    internal static unsafe void ald(msclr.interop.details.dm* t)
    {
        bcd((void*)*(long*)t);
        return;
    }

    /// <summary>
    /// Allocates a normal GCHandle with no target and stores its IntPtr value in the first eight
    /// bytes of t. alg, alh and ali cast that slot back into a GCHandle, so this must run first,
    /// and the handle stays allocated until alf frees it.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe dn* ale(dn* t)
    {
        IntPtr intPtr;
        GCHandle gCHandle;
        gCHandle = GCHandle.Alloc(null);
        intPtr = (IntPtr)gCHandle;
        *(long*)t = (long)intPtr.ToPointer();
        return t;
    }

    /// <summary>
    /// Frees the handle stored at t and then writes 0 into the slot, so a zero slot marks a
    /// released handle.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void alf(dn* t)
    {
        IntPtr intPtr;
        GCHandle gCHandle;
        intPtr = new IntPtr(*(long*)t);
        gCHandle = (GCHandle)intPtr;
        gCHandle.Free();
        *(long*)t = 0;
        return;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe dn* alg(dn* @object, Solrovan.Data.AnalystDataProvider.AnalystWiffDataProvider t)
    {
        IntPtr intPtr;
        GCHandle gCHandle;
        intPtr = new IntPtr(*(long*)@object);
        gCHandle = (GCHandle)intPtr;
        gCHandle.Target = t;
        return @object;
    }

    /// <summary>
    /// Reads the handle's Target and casts it; a handle with no target gives null, and a target of
    /// another type makes the cast throw InvalidCastException.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe Solrovan.Data.AnalystDataProvider.AnalystWiffDataProvider alh(dn* t)
    {
        IntPtr intPtr;
        GCHandle gCHandle;
        intPtr = new IntPtr(*(long*)t);
        gCHandle = (GCHandle)intPtr;
        return (Solrovan.Data.AnalystDataProvider.AnalystWiffDataProvider)gCHandle.Target;
    }

    /// <summary>
    /// Same read-and-cast of the handle target as alh.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe Solrovan.Data.AnalystDataProvider.AnalystWiffDataProvider ali(dn* t)
    {
        IntPtr intPtr;
        GCHandle gCHandle;
        intPtr = new IntPtr(*(long*)t);
        gCHandle = (GCHandle)intPtr;
        return (Solrovan.Data.AnalystDataProvider.AnalystWiffDataProvider)gCHandle.Target;
    }

    /// <summary>
    /// Same allocation step as ale, for slots that will hold a Sample.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe dp* alj(dp* t)
    {
        IntPtr intPtr;
        GCHandle gCHandle;
        gCHandle = GCHandle.Alloc(null);
        intPtr = (IntPtr)gCHandle;
        *(long*)t = (long)intPtr.ToPointer();
        return t;
    }

    /// <summary>
    /// Same free-then-zero step as alf, for the Sample slot.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void alk(dp* t)
    {
        IntPtr intPtr;
        GCHandle gCHandle;
        intPtr = new IntPtr(*(long*)t);
        gCHandle = (GCHandle)intPtr;
        gCHandle.Free();
        *(long*)t = 0;
        return;
    }

    /// <summary>
    /// Points the existing handle at the Sample; no handle is allocated, and the slot value stays
    /// the same.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe dp* all(dp* @object, Solrovan.Data.DataAccess.SampleData.Sample t)
    {
        IntPtr intPtr;
        GCHandle gCHandle;
        intPtr = new IntPtr(*(long*)@object);
        gCHandle = (GCHandle)intPtr;
        gCHandle.Target = t;
        return @object;
    }

    /// <summary>
    /// Returns the Sample the handle targets, null if none, and throws InvalidCastException if the
    /// target is another type.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe Solrovan.Data.DataAccess.SampleData.Sample alm(dp* t)
    {
        IntPtr intPtr;
        GCHandle gCHandle;
        intPtr = new IntPtr(*(long*)t);
        gCHandle = (GCHandle)intPtr;
        return (Solrovan.Data.DataAccess.SampleData.Sample)gCHandle.Target;
    }

    /// <summary>
    /// Same allocation step as ale, for slots that will hold a Batch.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe dq* aln(dq* t)
    {
        IntPtr intPtr;
        GCHandle gCHandle;
        gCHandle = GCHandle.Alloc(null);
        intPtr = (IntPtr)gCHandle;
        *(long*)t = (long)intPtr.ToPointer();
        return t;
    }

    /// <summary>
    /// Frees the Batch handle and zeroes its slot.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void alo(dq* t)
    {
        IntPtr intPtr;
        GCHandle gCHandle;
        intPtr = new IntPtr(*(long*)t);
        gCHandle = (GCHandle)intPtr;
        gCHandle.Free();
        *(long*)t = 0;
        return;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe dq* alp(dq* @object, Solrovan.Data.DataAccess.SampleData.Batch t)
    {
        IntPtr intPtr;
        GCHandle gCHandle;
        intPtr = new IntPtr(*(long*)@object);
        gCHandle = (GCHandle)intPtr;
        gCHandle.Target = t;
        return @object;
    }

    /// <summary>
    /// Returns the Batch the handle targets, or null if the target is empty.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe Solrovan.Data.DataAccess.SampleData.Batch alq(dq* t)
    {
        IntPtr intPtr;
        GCHandle gCHandle;
        intPtr = new IntPtr(*(long*)t);
        gCHandle = (GCHandle)intPtr;
        return (Solrovan.Data.DataAccess.SampleData.Batch)gCHandle.Target;
    }

    /// <summary>
    /// Same allocation step as ale, for slots that will hold a MassSpectrometerSample.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe dr* alr(dr* t)
    {
        IntPtr intPtr;
        GCHandle gCHandle;
        gCHandle = GCHandle.Alloc(null);
        intPtr = (IntPtr)gCHandle;
        *(long*)t = (long)intPtr.ToPointer();
        return t;
    }

    /// <summary>
    /// Frees the MassSpectrometerSample handle and zeroes its slot.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void als(dr* t)
    {
        IntPtr intPtr;
        GCHandle gCHandle;
        intPtr = new IntPtr(*(long*)t);
        gCHandle = (GCHandle)intPtr;
        gCHandle.Free();
        *(long*)t = 0;
        return;
    }

    /// <summary>
    /// Points the existing handle at the MassSpectrometerSample without allocating.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe dr* alt(dr* @object, Solrovan.Data.DataAccess.SampleData.MassSpectrometerSample t)
    {
        IntPtr intPtr;
        GCHandle gCHandle;
        intPtr = new IntPtr(*(long*)@object);
        gCHandle = (GCHandle)intPtr;
        gCHandle.Target = t;
        return @object;
    }

    /// <summary>
    /// Returns the MassSpectrometerSample the handle targets, or null.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe Solrovan.Data.DataAccess.SampleData.MassSpectrometerSample alu(dr* t)
    {
        IntPtr intPtr;
        GCHandle gCHandle;
        intPtr = new IntPtr(*(long*)t);
        gCHandle = (GCHandle)intPtr;
        return (Solrovan.Data.DataAccess.SampleData.MassSpectrometerSample)gCHandle.Target;
    }

    /// <summary>
    /// Forwards t to anz.
    /// </summary>
    internal static unsafe void amb(std.cp* t)
    {
        anz(t);
        return;
    }

    /// <summary>
    /// Runs aoh on t without freeing t itself; aus is the variant that also frees it.
    /// </summary>
    internal static unsafe void ame(std.co* t)
    {
        aoh(t);
        return;
    }

    /// <summary>
    /// Forwards t to aok.
    /// </summary>
    internal static unsafe void amh(std.ek* t)
    {
        aok(t);
        return;
    }

    /// <summary>
    /// Frees the block whose address sits in the first eight bytes of t; the slot is left holding
    /// the old address. The six methods below do the same for other types.
    /// </summary>
    internal static unsafe void aml(std.el* t)
    {
        delete((void*)*(long*)t);
        return;
    }

    internal static unsafe void amo(std.em* t)
    {
        delete((void*)*(long*)t);
        return;
    }

    internal static unsafe void amp(std.en* t)
    {
        delete((void*)*(long*)t);
        return;
    }

    internal static unsafe void amq(std.eo* t)
    {
        delete((void*)*(long*)t);
        return;
    }

    internal static unsafe void amr(std.ep* t)
    {
        delete((void*)*(long*)t);
        return;
    }

    internal static unsafe void ams(std.eq* t)
    {
        delete((void*)*(long*)t);
        return;
    }

    internal static unsafe void amt(std.er* t)
    {
        delete((void*)*(long*)t);
        return;
    }

    /// <summary>
    /// Two values compare equal when their first eight bytes match; for example, two blocks that
    /// both hold the same node address give true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool anx(std.bm* t, std.bm* _Right)
    {
        return (byte)((*(long*)t == *(long*)_Right) ? 1 : 0) != 0;
    }

    /// <summary>
    /// t is not used; only the node is freed.
    /// </summary>
    internal static unsafe void aot(std.ez* t, std.gj* _Pnode)
    {
        delete(_Pnode);
        return;
    }

    /// <summary>
    /// Maps mode bits to a new flag set. Bit 1 chooses a base of 0 (set) or 4 (clear); 2 is added
    /// when bit 2 is clear, 8 is kept, and bit 4 maps to 16. For example, mode 1 gives 2, mode 3
    /// gives 0, and mode 12 gives 4, then 6, then 14, then 30.
    /// </summary>
    internal static unsafe int aov(std.db* t, int _Mode)
    {
        int num = 0;
        int i;
        if ((_Mode & 1) != 0)
        {
            i = num;
        }
        else
        {
            i = 4;
        }
        num = i;
        if ((_Mode & 2) == 0)
        {
            num |= 2;
        }
        if ((_Mode & 8) != 0)
        {
            num |= 8;
        }
        if ((_Mode & 4) != 0)
        {
            num |= 16;
        }
        return num;
    }

    /// <summary>
    /// t is not used; only the node is freed.
    /// </summary>
    internal static unsafe void aoy(std.fc* t, std.fb* _Pnode)
    {
        delete(_Pnode);
        return;
    }

    /// <summary>
    /// Stores the element address in the first eight bytes of t; the container argument is not
    /// read. The iterator builders that follow work the same way.
    /// </summary>
    internal static unsafe std.ap* apb(std.ap* t, mdroeng.PrecursorScanIdStack.stack_entry_t* _Parg, std._Container_base0* _Pvector)
    {
        *(long*)t = (long)_Parg;
        return t;
    }

    internal static unsafe std.fl* apf(std.fl* t, std.fi* _Pnode, std.fk* _Plist)
    {
        *(long*)t = (long)_Pnode;
        return t;
    }

    internal static unsafe std.bh* apg(std.bh* t, char* _Parg, std._Container_base0* _Pstring)
    {
        *(long*)t = (long)_Parg;
        return t;
    }

    /// <summary>
    /// t is not used; only the node is freed.
    /// </summary>
    internal static unsafe void apl(std.fr* t, std.fq* _Pnode)
    {
        delete(_Pnode);
        return;
    }

    /// <summary>
    /// t is not used; only the node is freed.
    /// </summary>
    internal static unsafe void apr(std.fy* t, std.gm* _Pnode)
    {
        delete(_Pnode);
        return;
    }

    /// <summary>
    /// t is not used; only the node is freed.
    /// </summary>
    internal static unsafe void apu(std.gc* t, std.gb* _Pnode)
    {
        delete(_Pnode);
        return;
    }

    internal static unsafe std.ge* apv(std.ge* t, std.gb* _Pnode, std.gd* _Plist)
    {
        *(long*)t = (long)_Pnode;
        return t;
    }

    internal static unsafe std.bf* apy(std.bf* t, WIDE_CHAR_PAL.bv* _Parg, std._Container_base0* _Pvector)
    {
        *(long*)t = (long)_Parg;
        return t;
    }

    internal static unsafe std.fv* aqi(std.fv* t, std.fq* _Pnode, std.fu* _Plist)
    {
        *(long*)t = (long)_Pnode;
        return t;
    }

    internal static unsafe std.gi* aql(std.gi* t, std.fn* _Pnode, std.gh* _Plist)
    {
        *(long*)t = (long)_Pnode;
        return t;
    }

    /// <summary>
    /// Empty body: nothing at ptr is read or freed.
    /// </summary>
    internal static unsafe void ask(std.kf* ptr)
    {
        return;
    }

    internal static unsafe std.fb* asn(ulong _Count, std.fb* hint)
    {
        void* result = null;
        if (_Count == 0)
        {
            return (std.fb*)result;
        }
        if (256204778801521550L >= _Count)
        {
            result = @new(_Count * 72);
            if (result != null)
            {
                return (std.fb*)result;
            }
        }
        bcq();
        return null;
    }

    /// <summary>
    /// Same pattern with 56-byte elements; 329406144173384850 × 56 is the largest product below
    /// 2^64, and a count of 2 requests 112 bytes.
    /// </summary>
    internal static unsafe std.fi* aso(ulong _Count, std.fi* hint)
    {
        void* result = null;
        if (_Count == 0)
        {
            return (std.fi*)result;
        }
        if (329406144173384850L >= _Count)
        {
            result = @new(_Count * 56);
            if (result != null)
            {
                return (std.fi*)result;
            }
        }
        bcq();
        return null;
    }

    /// <summary>
    /// Same pattern with 64-byte elements; the bound is 2^58 − 1, so the largest request is 2^64 −
    /// 64 bytes.
    /// </summary>
    internal static unsafe std.fn* asp(ulong _Count, std.fn* hint)
    {
        void* result = null;
        if (_Count == 0)
        {
            return (std.fn*)result;
        }
        if (288230376151711743L >= _Count)
        {
            result = @new(_Count * 64);
            if (result != null)
            {
                return (std.fn*)result;
            }
        }
        bcq();
        return null;
    }

    /// <summary>
    /// Same pattern with 48-byte elements; 384307168202282325 × 48 stays below 2^64, and a count of
    /// 4 requests 192 bytes.
    /// </summary>
    internal static unsafe std.fq* asq(ulong _Count, std.fq* hint)
    {
        void* result = null;
        if (_Count == 0)
        {
            return (std.fq*)result;
        }
        if (384307168202282325L >= _Count)
        {
            result = @new(_Count * 48);
            if (result != null)
            {
                return (std.fq*)result;
            }
        }
        bcq();
        return null;
    }

    /// <summary>
    /// Same 72-byte bound and element size as asn, for a different node type.
    /// </summary>
    internal static unsafe std.gm* asr(ulong _Count, std.gm* hint)
    {
        void* result = null;
        if (_Count == 0)
        {
            return (std.gm*)result;
        }
        if (256204778801521550L >= _Count)
        {
            result = @new(_Count * 72);
            if (result != null)
            {
                return (std.gm*)result;
            }
        }
        bcq();
        return null;
    }

    /// <summary>
    /// Same 64-byte pattern as asp.
    /// </summary>
    internal static unsafe std.gb* ass(ulong _Count, std.gb* hint)
    {
        void* result = null;
        if (_Count == 0)
        {
            return (std.gb*)result;
        }
        if (288230376151711743L >= _Count)
        {
            result = @new(_Count * 64);
            if (result != null)
            {
                return (std.gb*)result;
            }
        }
        bcq();
        return null;
    }

    /// <summary>
    /// A null pointer is ignored; otherwise avv runs on the object before its memory is freed, an
    /// order needed because delete leaves ptr invalid. aur, aus and avb follow the same order.
    /// </summary>
    internal static unsafe void auq(std.ed* ptr)
    {
        if (ptr != null)
        {
            avv(ptr);
            delete(ptr);
        }
        return;
    }

    internal static unsafe void aur(std.eg* ptr)
    {
        if (ptr != null)
        {
            avx(ptr);
            delete(ptr);
        }
        return;
    }

    internal static unsafe void aus(std.co* ptr)
    {
        if (ptr != null)
        {
            aoh(ptr);
            delete(ptr);
        }
        return;
    }

    /// <summary>
    /// Frees ptr without a null check and without running any other routine first.
    /// </summary>
    internal static unsafe void auw(mdroeng.ds_peak_t* ptr)
    {
        delete(ptr);
        return;
    }

    internal static unsafe void avb(std.eb* ptr)
    {
        if (ptr != null)
        {
            avw(ptr);
            delete(ptr);
        }
        return;
    }

    /// <summary>
    /// Swaps the two stored pointers through a temporary; the pointed-to peaks are not moved.
    /// </summary>
    internal static unsafe void avn(mdroeng.ds_peak_t** _Left, mdroeng.ds_peak_t** _Right)
    {
        mdroeng.ds_peak_t* value = *_Left;
        *_Left = *_Right;
        *_Right = value;
        return;
    }

    /// <summary>
    /// Builds a default tag value only to choose the overload of aws that takes one, and returns
    /// that overload's result.
    /// </summary>
    internal static unsafe mdroeng.ds_scan_t* avy(std.bb _First, std.bb _Last, mdroeng.ds_scan_t* _Dest, std.gf* _Al)
    {
        std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
        return aws(_First, _Last, _Dest, _Al, tag);
    }

    /// <summary>
    /// Same overload choice for axd.
    /// </summary>
    internal static unsafe WIDE_CHAR_PAL.cq* awy(std.be _First, std.be _Last, WIDE_CHAR_PAL.cq* _Dest, std.fs* _Al)
    {
        std._Nonscalar_ptr_iterator_tag tag = default(std._Nonscalar_ptr_iterator_tag);
        return axd(_First, _Last, _Dest, _Al, tag);
    }

    /// <summary>
    /// Sets abv one past abl.
    /// </summary>
    internal static void axl()
    {
        abv = abl + 1;
        return;
    }

    /// <summary>
    /// Copies abl into aaz.
    /// </summary>
    internal static void axm()
    {
        aaz = abl;
        return;
    }

    /// <summary>
    /// Reads one UTF-16 char at the address in acg and stores it in abb.
    /// </summary>
    internal static unsafe void axn()
    {
        abb = *(char*)acg;
        return;
    }

    /// <summary>
    /// Loads each named assembly in the listed order and discards the results; Assembly.Load throws
    /// if a name cannot be resolved, which stops the loads after it.
    /// </summary>
    internal static void axq()
    {
        Assembly.Load("Solrovan.Data.AnalystDataProvider");
        Assembly.Load("Solrovan.Data.CommonInterfaces");
        Assembly.Load("Solrovan.Data");
        Assembly.Load("Solrovan.Data.WiffReader");
        Assembly.Load("Solrovan.Muni");
        Assembly.Load("Solrovan.InternalRawXYProcessing");
        Assembly.Load("Solrovan.Compression");
        Assembly.Load("Solrovan.ProjectUtilities");
        Assembly.Load("Solrovan.RawXYProcessing");
        Assembly.Load("Solrovan.StructuredStorage");
        Assembly.Load("Solrovan.Utility");
        return;
    }

    /// <summary>
    /// Returns true when __native_dllmain_reason is uint.MaxValue, and otherwise only when the
    /// reason is neither 0 nor 1. For example, reason 1 gives false and reason 2 gives true.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ayf()
    {
        int num;
        if (__native_dllmain_reason == uint.MaxValue)
        {
            num = 0;
        }
        else
        {
            num = 1;
        }
        if ((byte)num == 0)
        {
            return true;
        }
        return (byte)((__native_dllmain_reason != 1 && __native_dllmain_reason != 0) ? 1 : 0) != 0;
    }

    /// <summary>
    /// Always throws; both exceptions are kept in the new b.ModuleLoadExceptionHandlerException so
    /// neither is lost.
    /// </summary>
    internal static void ayg(Exception innerException, Exception nestedException)
    {
        throw new b.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }

    /// <summary>
    /// Always throws b.ModuleLoadException with the message and no inner exception.
    /// </summary>
    internal static void ayh(string errorMessage)
    {
        throw new b.ModuleLoadException(errorMessage);
    }

    /// <summary>
    /// Always throws b.ModuleLoadException, keeping innerException as the cause.
    /// </summary>
    internal static void ayh(string errorMessage, Exception innerException)
    {
        throw new b.ModuleLoadException(errorMessage, innerException);
    }

    /// <summary>
    /// Adds the handler to b.ModuleUninitializer; aze uses it to register azj.
    /// </summary>
    internal static void ayi(EventHandler handler)
    {
        b.ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    /// <summary>
    /// Ignores cookie; the KeepAlive call on a boxed constant has no lasting effect, and 0 is
    /// always returned.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe int aym(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    /// <summary>
    /// True when ayn() holds and adp is false, or when ayo() holds, ads is false and the native
    /// startup state is still __uninitialized.
    /// </summary>
    [SecuritySafeCritical]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ayp()
    {
        int num;
        if ((ayn() && !adp) || (ayo() && !ads && __native_startup_state == __enative_startup_state.__uninitialized))
        {
            num = 1;
        }
        else
        {
            num = 0;
        }
        return (byte)num != 0;
    }

    /// <summary>
    /// Returns the adr flag unchanged.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ayq()
    {
        return adr;
    }

    /// <summary>
    /// These seven methods each set one field back to its zero value.
    /// </summary>
    internal static void ays()
    {
        adn = 0;
        return;
    }

    internal static void ayt()
    {
        adl = 0;
        return;
    }

    internal static void ayu()
    {
        adb = false;
        return;
    }

    internal static void ayv()
    {
        acz = 0;
        return;
    }

    internal static void ayw()
    {
        adi = 0;
        return;
    }

    internal static void ayx()
    {
        adq = 0;
        return;
    }

    internal static void ayy()
    {
        adf = 0;
        return;
    }

    /// <summary>
    /// Stores the stage message in the handle at t before ayr runs, so azr can later read this text
    /// for the failure report.
    /// </summary>
    [SecurityCritical]
    internal static unsafe void aza(b.LanguageSupport* t)
    {
        azq((kp*)t, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        ayr();
        return;
    }

    /// <summary>
    /// Stores the stage message first, then registers azj as an unload handler through ayi.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void aze(b.LanguageSupport* t)
    {
        azq((kp*)t, "The C++ module failed to load during registration for the unload events.\n");
        ayi(azj);
        return;
    }

    /// <summary>
    /// Runs _app_exit_callback; both azj and azk call it after they lower adt.
    /// </summary>
    [SecurityCritical]
    internal static void azg()
    {
        _app_exit_callback();
        return;
    }

    /// <summary>
    /// Runs _exit_callback first and clears adp. If adw is set, it calls _cexit, returns the native
    /// startup state to __uninitialized and clears adw, so a later startup check sees an
    /// uninitialized module. It clears ads last and returns 0 whatever the cookie holds.
    /// </summary>
    [SecurityCritical]
    internal static unsafe int azh(void* cookie)
    {
        _exit_callback();
        adp = false;
        if (adw)
        {
            _cexit();
            __native_startup_state = __enative_startup_state.__uninitialized;
            adw = false;
        }
        ads = false;
        return 0;
    }

    /// <summary>
    /// Unload handler that works only when adn is nonzero, and only on the first call, through the
    /// exchange on adl. It lowers adt, runs azg in every case, and runs azi only when that
    /// decrement reached 0. For example, with adt at 2 the first handler leaves it at 1 and skips
    /// azi.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [PrePrepareMethod]
    [SecurityCritical]
    internal static void azj(object source, EventArgs arguments)
    {
        if (adn != 0 && Interlocked.Exchange(ref adl, 1) == 0)
        {
            bool flag;
            flag = Interlocked.Decrement(ref adt) == 0;
            azg();
            if (flag)
            {
                azi();
            }
        }
        return;
    }

    /// <summary>
    /// Undo path for a failed load: it lowers adt, runs azg, and runs azi when adt reaches 0. An
    /// exception raised during this cleanup is rethrown through ayg together with the original
    /// exception.
    /// </summary>
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    internal static unsafe void azk(b.LanguageSupport* t, Exception innerException)
    {
        bool flag;
        try
        {
            flag = Interlocked.Decrement(ref adt) == 0;
            azg();
            if (flag)
            {
                azi();
            }
        }
        catch (Exception nestedException)
        {
            ayg(innerException, nestedException);
        }
        catch
        {
            ayg(innerException, (Exception)null);
        }
        return;
    }

    /// <summary>
    /// Gives t a fresh empty GCHandle through azo; azm is its release counterpart.
    /// </summary>
    [SecurityCritical]
    internal static unsafe b.LanguageSupport* azl(b.LanguageSupport* t)
    {
        azo((kp*)t);
        return t;
    }

    /// <summary>
    /// Frees the handle at t through azp and zeroes the slot.
    /// </summary>
    [SecurityCritical]
    internal static unsafe void azm(b.LanguageSupport* t)
    {
        azp((kp*)t);
        return;
    }

    /// <summary>
    /// The increment of adt sits in a finally block under a constrained region, so it completes
    /// even if the thread is aborted there, and flag records that it happened. On failure, azk is
    /// called to undo the count only when flag is set; the exception is then rethrown as
    /// b.ModuleLoadException with whatever stage text azr reads from t.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void azn(b.LanguageSupport* t)
    {
        bool flag;
        flag = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            azq((kp*)t, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref adt);
                flag = true;
            }
            azf(t);
        }
        catch (Exception innerException)
        {
            if (flag)
            {
                azk(t, innerException);
            }
            ayh(azr((kp*)t), innerException);
        }
        catch
        {
            if (flag)
            {
                azk(t, (Exception)null);
            }
            ayh(azr((kp*)t), (Exception)null);
        }
        return;
    }

    /// <summary>
    /// Allocates an empty GCHandle and stores its value in the first eight bytes of t, the slot
    /// that azq, azr and azp later use.
    /// </summary>
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static unsafe kp* azo(kp* t)
    {
        IntPtr intPtr;
        GCHandle gCHandle;
        gCHandle = GCHandle.Alloc(null);
        intPtr = (IntPtr)gCHandle;
        *(long*)t = (long)intPtr.ToPointer();
        return t;
    }

    /// <summary>
    /// Frees the handle at t and writes 0 into the slot.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void azp(kp* t)
    {
        IntPtr intPtr;
        GCHandle gCHandle;
        intPtr = new IntPtr(*(long*)t);
        gCHandle = (GCHandle)intPtr;
        gCHandle.Free();
        *(long*)t = 0;
        return;
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe kp* azq(kp* @object, string t)
    {
        IntPtr intPtr;
        GCHandle gCHandle;
        intPtr = new IntPtr(*(long*)@object);
        gCHandle = (GCHandle)intPtr;
        gCHandle.Target = t;
        return @object;
    }

    /// <summary>
    /// Returns the current target as a string; the target must be a string or null, or the cast
    /// throws.
    /// </summary>
    [SecuritySafeCritical]
    internal static unsafe string azr(kp* t)
    {
        IntPtr intPtr;
        GCHandle gCHandle;
        intPtr = new IntPtr(*(long*)t);
        gCHandle = (GCHandle)intPtr;
        return (string)gCHandle.Target;
    }

    /// <summary>
    /// Returns the handle rebuilt from aeh, boxed because the return type is ValueType, or null
    /// when aeh is null.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe ValueType azt()
    {
        if (aeh != null)
        {
            IntPtr intPtr;
            intPtr = new IntPtr(aeh);
            return GCHandle.FromIntPtr(intPtr);
        }
        return null;
    }

    /// <summary>
    /// Clears aeh before it passes value to azv.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void azu(object value)
    {
        aeh = null;
        azv(value);
        return;
    }

    /// <summary>
    /// True only when azw returns a non-null object.
    /// </summary>
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    [SecuritySafeCritical]
    internal static bool azy()
    {
        int num;
        if (azw() == null)
        {
            num = 0;
        }
        else
        {
            num = 1;
        }
        return (byte)num != 0;
    }

    /// <summary>
    /// Creates the lock object through azu on first use and sets aeg to 0 first, then counts this
    /// caller. For example, the first call leaves aeg at 1 and a second call leaves it at 2.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void azz()
    {
        if (!azy())
        {
            azu(new object());
            aeg = 0;
        }
        aeg = aeg + 1;
        return;
    }

    /// <summary>
    /// Lowers the count and calls azx only when it reaches 0; for example, going from 2 to 1 does
    /// nothing, and going from 1 to 0 runs azx.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void baa()
    {
        aeg += -1;
        if (aeg == 0)
        {
            azx();
        }
        return;
    }

    /// <summary>
    /// Enters the monitor on azw's object; each call must be matched by bac on the same thread.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void bab()
    {
        Monitor.Enter(azw());
        return;
    }

    /// <summary>
    /// Exits the monitor on azw's object; Monitor.Exit throws SynchronizationLockException if the
    /// calling thread does not hold the lock.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void bac()
    {
        Monitor.Exit(azw());
        return;
    }

    /// <summary>
    /// Takes the lock only when the lock object exists, and returns whether it did; a true result
    /// should be balanced by bae.
    /// </summary>
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    [SecurityCritical]
    internal static bool bad()
    {
        bool result = false;
        if (azy())
        {
            bab();
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Releases the lock only when the lock object exists, and reports whether it did.
    /// </summary>
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    [SecurityCritical]
    internal static bool bae()
    {
        bool result = false;
        if (azy())
        {
            bac();
            result = true;
        }
        return result;
    }

    /// <summary>
    /// Adds a reference through azz, which creates the object if needed, and then reports whether
    /// the object exists.
    /// </summary>
    [DebuggerStepThrough]
    [return: MarshalAs(UnmanagedType.U1)]
    [SecurityCritical]
    internal static bool baf()
    {
        azz();
        return azy();
    }

    /// <summary>
    /// Drops one reference through baa.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static void bag()
    {
        baa();
        return;
    }

    /// <summary>
    /// Builds the process exit list only when baf succeeds: 256 bytes are allocated, their address
    /// is stored in encoded form, the end pointer is set equal to the start, and the capacity is
    /// set to 32 slots of 8 bytes. It returns 1 only on that path and 0 otherwise.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe int _initatexit_m()
    {
        bool flag;
        int result;
        flag = true;
        result = 0;
        if (baf() == flag)
        {
            aee = (delegate*<void>*)EncodePointer(Marshal.AllocHGlobal(256).ToPointer());
            aef = aee;
            aed = 32;
            result = 1;
        }
        return result;
    }

    /// <summary>
    /// Same 256-byte, 32-slot setup for the app-domain list, except that 1 is returned even when
    /// baf fails and nothing is allocated.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe int _initatexit_app_domain()
    {
        bool flag;
        flag = true;
        if (baf() == flag)
        {
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(Marshal.AllocHGlobal(256).ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32;
        }
        return 1;
    }

    /// <summary>
    /// Handle of the module that defines b.ThisModule; bai resolves its tokens against this module.
    /// </summary>
    [DebuggerStepThrough]
    internal static ModuleHandle bah()
    {
        return typeof(b.ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// The incoming value is a metadata method token, not a callable address. It is narrowed
    /// through long to int, resolved against this module, and replaced by the method's real entry
    /// address.
    /// </summary>
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe delegate*<void*> bai(delegate*<void*> methodToken)
    {
        IntPtr intPtr;
        ModuleHandle moduleHandle;
        RuntimeMethodHandle runtimeMethodHandle;
        moduleHandle = bah();
        runtimeMethodHandle = moduleHandle.ResolveMethodHandle((int)(long)methodToken);
        intPtr = runtimeMethodHandle.GetFunctionPointer();
        return (delegate* <void*>)intPtr.ToPointer();
    }
}
