/*
 * Wraps a native vector of residue combinations. size counts them, and getResidueCombination hands
 * back each one as a new DenovoResidueCombination owning its pointer. The vector itself is freed
 * only when this wrapper was created as its owner.
 */
namespace quasanix.denovo {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// The residue positions that fill one step of a solution, in sequence order.
/// </summary>
public class DenovoResidueCombinationVector : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal DenovoResidueCombinationVector(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(DenovoResidueCombinationVector obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~DenovoResidueCombinationVector() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        // The flag is cleared before the delete and the handle reset after it, so a second Dispose
        // deletes nothing. A non-owning wrapper only drops its handle.
        if(swigCMemOwn) {
          swigCMemOwn = false;
          denovoPINVOKE.delete_DenovoResidueCombinationVector(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public int size() {
    int ret = denovoPINVOKE.DenovoResidueCombinationVector_size(swigCPtr);
    return ret;
  }

  public DenovoResidueCombination getResidueCombination(int index) {
    IntPtr cPtr = denovoPINVOKE.DenovoResidueCombinationVector_getResidueCombination(swigCPtr, index);
    // Every call creates a separate owning wrapper, and each one frees its native side on Dispose
    // or finalization.
    DenovoResidueCombination ret = (cPtr == IntPtr.Zero) ? null : new DenovoResidueCombination(cPtr, true);
    if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
