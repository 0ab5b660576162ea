namespace quasanix.denovo {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Managed owner of one native query: a precursor m/z and charge with the fragment peaks added to
/// it. preparePeaks is called once every peak has been added, before the query is put to the
/// engine.
/// </summary>
public class DenovoQuery : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal DenovoQuery(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(DenovoQuery obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~DenovoQuery() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if(swigCMemOwn) {
          swigCMemOwn = false;
          denovoPINVOKE.delete_DenovoQuery(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public DenovoQuery(double mz, int charge, DenovoEngine engine) : this(denovoPINVOKE.new_DenovoQuery(mz, charge, DenovoEngine.getCPtr(engine)), true) {
  }

  /// <summary>
  /// index is the caller's own number for the peak; solutions name their peaks by it.
  /// </summary>
  public void addPeak(double mz, int charge, double area, int index) {
    denovoPINVOKE.DenovoQuery_addPeak(swigCPtr, mz, charge, area, index);
  }

  public void preparePeaks() {
    denovoPINVOKE.DenovoQuery_preparePeaks(swigCPtr);
  }

  public double getMoverZ() {
    double ret = denovoPINVOKE.DenovoQuery_getMoverZ(swigCPtr);
    return ret;
  }

  public int getCharge() {
    int ret = denovoPINVOKE.DenovoQuery_getCharge(swigCPtr);
    return ret;
  }

}

}
