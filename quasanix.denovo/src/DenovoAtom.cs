/*
 * Wraps one native atom object behind a handle. The constructors record the pointer and whether
 * this wrapper owns it, and Dispose or the finalizer frees an owned object once. Each getter
 * passes the stored handle to a native call and returns the value as it comes back.
 */
namespace quasanix.denovo {

using System;
using System.Runtime.InteropServices;

public class DenovoAtom : IDisposable {
  private HandleRef swigCPtr;
  /// <summary>
  /// When true, Dispose must delete the native object; when false, something else is responsible
  /// for freeing it.
  /// </summary>
  protected bool swigCMemOwn;

  internal DenovoAtom(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(DenovoAtom obj) {
    // A null wrapper maps to a zero pointer, so a native call receives an empty handle instead of
    // this code throwing.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~DenovoAtom() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if(swigCMemOwn) {
          swigCMemOwn = false;
          denovoPINVOKE.delete_DenovoAtom(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public DenovoAtom() : this(denovoPINVOKE.new_DenovoAtom(), true) {
  }

  public int getMass() {
    int ret = denovoPINVOKE.DenovoAtom_getMass(swigCPtr);
    return ret;
  }

  public string getName() {
    string ret = denovoPINVOKE.DenovoAtom_getName(swigCPtr);
    return ret;
  }

  public int getIteratedMod() {
    int ret = denovoPINVOKE.DenovoAtom_getIteratedMod(swigCPtr);
    return ret;
  }

  public int getIteratedTerminusMod() {
    int ret = denovoPINVOKE.DenovoAtom_getIteratedTerminusMod(swigCPtr);
    return ret;
  }

  public int getNlIndex() {
    int ret = denovoPINVOKE.DenovoAtom_getNlIndex(swigCPtr);
    return ret;
  }

  public int getLetterCode() {
    int ret = denovoPINVOKE.DenovoAtom_getLetterCode(swigCPtr);
    return ret;
  }

}

}
