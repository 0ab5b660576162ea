/*
 * Declares a COM interface, based only on IUnknown, with two runtime-supplied calls taking a flags
 * integer and a commit flag.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace stmobjapi
{
	[ComImport]
	[Guid("DCD7F102-FB29-448D-80D9-94B0530307FE")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface IByteStreamSignal
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void BeginStreamOp([In] int lFlags);
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void EndStreamOp([In] bool bCommit);
	}
}
