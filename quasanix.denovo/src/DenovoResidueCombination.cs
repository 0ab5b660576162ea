/*
 * Wraps a native residue combination behind a HandleRef. size gives the atom count, and getAtom
 * returns each atom as a new DenovoAtom that owns its pointer.
 */
namespace quasanix.denovo {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// One residue position of a solution: the atoms (residues) that fit it equally.
/// </summary>
public class DenovoResidueCombination : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal DenovoResidueCombination(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(DenovoResidueCombination obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~DenovoResidueCombination() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if(swigCMemOwn) {
          swigCMemOwn = false;
          denovoPINVOKE.delete_DenovoResidueCombination(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public int size() {
    int ret = denovoPINVOKE.DenovoResidueCombination_size(swigCPtr);
    return ret;
  }

  public DenovoAtom getAtom(int index) {
    IntPtr cPtr = denovoPINVOKE.DenovoResidueCombination_getAtom(swigCPtr, index);
    // A null native pointer becomes null. Otherwise the atom wrapper is created as owner, so
    // disposing it frees that native atom.
    DenovoAtom ret = (cPtr == IntPtr.Zero) ? null : new DenovoAtom(cPtr, true);
    // The native call reports failure as a pending exception, which is checked after the wrapper
    // is built and thrown here.
    if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
