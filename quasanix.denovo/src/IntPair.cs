namespace quasanix.denovo {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Managed handle over one native pair of ints, as held by VectorIntPair. A pair taken from a
/// vector by reference does not own its memory; an owned copy frees it on Dispose.
/// </summary>
public class IntPair : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal IntPair(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(IntPair obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~IntPair() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if(swigCMemOwn) {
          swigCMemOwn = false;
          denovoPINVOKE.delete_IntPair(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public int first {
    get {
      int ret = denovoPINVOKE.IntPair_first_get(swigCPtr);
      return ret;
    } 
  }

  public int second {
    get {
      int ret = denovoPINVOKE.IntPair_second_get(swigCPtr);
      return ret;
    } 
  }

}

}
