/*
 * Declares a COM interface, based only on IUnknown, whose method bodies the runtime supplies as
 * calls into the COM object.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace stmobjapi
{
	[ComImport]
	[Guid("B34EBBDA-6B31-4FE8-9C38-8581B37F8357")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IByteStreamIO
	{
		/// <summary>
		/// The array is passed by reference in both directions, so the callee may replace it; the
		/// meaning of the returned int is not shown here.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		int ReadBytes([In][Out] ref System.Array ppsaBytes);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void WriteBytes([In] ref System.Array ppsaBytes);
	}
}
