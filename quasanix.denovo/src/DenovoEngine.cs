/*
 * Wraps a native engine object whose state lives entirely on the native side. The public
 * constructor creates that object and takes ownership of it. Every setter and getter forwards the
 * one stored handle to a matching native call. Query and solution wrappers are passed as their own
 * native handles. Dispose or the finalizer deletes an owned engine once and then zeroes the
 * handle. Two calls check after returning whether the native side recorded an exception, and
 * rethrow it here.
 */
namespace quasanix.denovo {

using System;
using System.Runtime.InteropServices;

public class DenovoEngine : IDisposable {
  private HandleRef swigCPtr;
  protected bool swigCMemOwn;

  internal DenovoEngine(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(DenovoEngine obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~DenovoEngine() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if(swigCMemOwn) {
          // The flag is cleared before the delete, so a later Dispose, including the finalizer's,
          // cannot free the same object twice.
          swigCMemOwn = false;
          denovoPINVOKE.delete_DenovoEngine(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      // This runs even when the handle was already zero, so an engine disposed explicitly is never
      // finalized afterwards.
      GC.SuppressFinalize(this);
    }
  }

  public DenovoEngine() : this(denovoPINVOKE.new_DenovoEngine(), true) {
  }

  public bool setSearchParams(int mass_type, double peptideTol, TOL_UNITS peptideTolUnits, double ionTol, TOL_UNITS ionTolUnits, string masses, string fixedMods, string varMods, string instrument, string enzyme, ENZYME_APPLY_TYPE enzymeApplyType, int pfa) {
    // The three enum arguments cross as their integer values, and the returned bool comes straight
    // from the native call.
    bool ret = denovoPINVOKE.DenovoEngine_setSearchParams(swigCPtr, mass_type, peptideTol, (int)peptideTolUnits, ionTol, (int)ionTolUnits, masses, fixedMods, varMods, instrument, enzyme, (int)enzymeApplyType, pfa);
    return ret;
  }

  public bool isEnzyme() {
    bool ret = denovoPINVOKE.DenovoEngine_isEnzyme(swigCPtr);
    return ret;
  }

  public int getMassType() {
    int ret = denovoPINVOKE.DenovoEngine_getMassType(swigCPtr);
    return ret;
  }

  public double getPeptideTolerance() {
    double ret = denovoPINVOKE.DenovoEngine_getPeptideTolerance(swigCPtr);
    return ret;
  }

  public TOL_UNITS getPeptideToleranceUnits() {
    TOL_UNITS ret = (TOL_UNITS)denovoPINVOKE.DenovoEngine_getPeptideToleranceUnits(swigCPtr);
    return ret;
  }

  public double getIonTolerance() {
    double ret = denovoPINVOKE.DenovoEngine_getIonTolerance(swigCPtr);
    return ret;
  }

  public TOL_UNITS getIonToleranceUnits() {
    TOL_UNITS ret = (TOL_UNITS)denovoPINVOKE.DenovoEngine_getIonToleranceUnits(swigCPtr);
    return ret;
  }

  public string getInstrument() {
    string ret = denovoPINVOKE.DenovoEngine_getInstrument(swigCPtr);
    return ret;
  }

  public double getParentMass() {
    double ret = denovoPINVOKE.DenovoEngine_getParentMass(swigCPtr);
    return ret;
  }

  public string getSeriesName(int series) {
    string ret = denovoPINVOKE.DenovoEngine_getSeriesName(swigCPtr, series);
    return ret;
  }

  public void putQuery(DenovoQuery q) {
    // A null query becomes a zero pointer through getCPtr rather than an exception on this side.
    denovoPINVOKE.DenovoEngine_putQuery(swigCPtr, DenovoQuery.getCPtr(q));
  }

  public int getProgress() {
    int ret = denovoPINVOKE.DenovoEngine_getProgress(swigCPtr);
    return ret;
  }

  public bool isFinished() {
    bool ret = denovoPINVOKE.DenovoEngine_isFinished(swigCPtr);
    return ret;
  }

  public int getNumberOfSolutions() {
    int ret = denovoPINVOKE.DenovoEngine_getNumberOfSolutions(swigCPtr);
    return ret;
  }

  public bool getSolution(int index, DenovoSolution solution) {
    // The caller supplies the solution wrapper, and its handle is passed along with the index; the
    // native bool is returned unchanged.
    bool ret = denovoPINVOKE.DenovoEngine_getSolution(swigCPtr, index, DenovoSolution.getCPtr(solution));
    return ret;
  }

  public int getLastError() {
    int ret = denovoPINVOKE.DenovoEngine_getLastError(swigCPtr);
    return ret;
  }

  public string getLastErrorString() {
    string ret = denovoPINVOKE.DenovoEngine_getLastErrorString(swigCPtr);
    return ret;
  }

  public string getCIMPrimer() {
    string ret = denovoPINVOKE.DenovoEngine_getCIMPrimer(swigCPtr);
    return ret;
  }

  public string getCIMResponse(string name, string payload) {
    string ret = denovoPINVOKE.DenovoEngine_getCIMResponse(swigCPtr, name, payload);
    // The native side records an exception instead of throwing across the boundary. Checking
    // Pending after the call turns it into a managed exception, and the returned string is then
    // discarded.
    if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public bool putCIM(string buffer) {
    bool ret = denovoPINVOKE.DenovoEngine_putCIM(swigCPtr, buffer);
    if (denovoPINVOKE.SWIGPendingException.Pending) throw denovoPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

}

}
