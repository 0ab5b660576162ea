namespace quasanix.denovo {

using System;
using System.Runtime.InteropServices;
using quasanix.msparser;

/// <summary>
/// Managed owner of one native solution, filled by DenovoEngine.getSolution. A solution is a chain
/// of peaks; residue combination k lies between peak k and peak k + 1.
/// </summary>
public class DenovoSolution : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal DenovoSolution(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(DenovoSolution obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~DenovoSolution() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if(swigCMemOwn) {
          swigCMemOwn = false;
          denovoPINVOKE.delete_DenovoSolution(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public DenovoSolution() : this(denovoPINVOKE.new_DenovoSolution(), true) {
  }

  public int getScore() {
    int ret = denovoPINVOKE.DenovoSolution_getScore(swigCPtr);
    return ret;
  }

  /// <summary>
  /// The sequence tags of the solution; the query supplies the precursor mass they are placed in.
  /// The native side hands them over newline-separated.
  /// </summary>
  public VectorString getAllTags(DenovoQuery query) {
    string ret = denovoPINVOKE.DenovoSolution_getAllTags(swigCPtr, DenovoQuery.getCPtr(query));
    VectorString tags = new VectorString();
    foreach (string tag in ret.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries)) {
      tags.Add(tag);
    }
    return tags;
  }

  public int getNumberOfPeaks() {
    int ret = denovoPINVOKE.DenovoSolution_getNumberOfPeaks(swigCPtr);
    return ret;
  }

  /// <summary>
  /// The peaks merged into solution peak pkIndex, each as (peak index, ion series id).
  /// </summary>
  public VectorIntPair getPeakMergedVector(int pkIndex) {
    IntPtr cPtr = denovoPINVOKE.DenovoSolution_getPeakMergedVector(swigCPtr, pkIndex);
    VectorIntPair ret = (cPtr == IntPtr.Zero) ? null : new VectorIntPair(cPtr, true);
    if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public DenovoResidueCombinationVector getResidueCombinationVector(int resIndex) {
    IntPtr cPtr = denovoPINVOKE.DenovoSolution_getResidueCombinationVector(swigCPtr, resIndex);
    DenovoResidueCombinationVector ret = (cPtr == IntPtr.Zero) ? null : new DenovoResidueCombinationVector(cPtr, true);
    if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
