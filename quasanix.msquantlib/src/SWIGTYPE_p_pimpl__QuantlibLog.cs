namespace quasanix.msquantlib {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Opaque handle to the library's internal logger; managed code only passes it back.
/// </summary>
public class SWIGTYPE_p_pimpl__QuantlibLog {
  private HandleRef swigCPtr;

  internal SWIGTYPE_p_pimpl__QuantlibLog(IntPtr cPtr, bool futureUse) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  protected SWIGTYPE_p_pimpl__QuantlibLog() {
    swigCPtr = new HandleRef(null, IntPtr.Zero);
  }

  internal static HandleRef getCPtr(SWIGTYPE_p_pimpl__QuantlibLog obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }
}

}
