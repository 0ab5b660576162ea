namespace quasanix.msquantlib {

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Wraps a native project that quantitates raw files against one search result file, either on
/// its own or as a subproject added to a QuantlibMasterProject.
/// </summary>
public class QuantlibQuantitationProject : QuantlibProject {
  private HandleRef swigCPtr;

  internal QuantlibQuantitationProject(IntPtr cPtr, bool cMemoryOwn) : base(msquantlibPINVOKE.QuantlibQuantitationProject_SWIGUpcast(cPtr), cMemoryOwn) {
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(QuantlibQuantitationProject obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~QuantlibQuantitationProject() {
    Dispose();
  }

  public override void Dispose() {
    lock(this) {
      if (swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          msquantlibPINVOKE.delete_QuantlibQuantitationProject(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
      base.Dispose();
    }
  }

  public QuantlibQuantitationProject(QuantlibManager manager, QuantlibProject.PRJ_TYPE projectType) : this(msquantlibPINVOKE.new_QuantlibQuantitationProject(QuantlibManager.getCPtr(manager), (int)projectType), true) {
    if (msquantlibPINVOKE.SWIGPendingException.Pending) throw msquantlibPINVOKE.SWIGPendingException.Retrieve();
  }

  /// <summary>
  /// format is the raw file's data source format and sampleNumber the 1-based sample within it.
  /// </summary>
  public bool addRawFile(string filename, int format, int sampleNumber) {
    bool ret = msquantlibPINVOKE.QuantlibQuantitationProject_addRawFile(swigCPtr, filename, format, sampleNumber);
    if (msquantlibPINVOKE.SWIGPendingException.Pending) throw msquantlibPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public bool setSearchResultsFile(string filename) {
    bool ret = msquantlibPINVOKE.QuantlibQuantitationProject_setSearchResultsFile(swigCPtr, filename);
    if (msquantlibPINVOKE.SWIGPendingException.Pending) throw msquantlibPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  public bool setMdroProcessingOptions(string optFile) {
    bool ret = msquantlibPINVOKE.QuantlibQuantitationProject_setMdroProcessingOptions(swigCPtr, optFile);
    if (msquantlibPINVOKE.SWIGPendingException.Pending) throw msquantlibPINVOKE.SWIGPendingException.Retrieve();
    return ret;
  }

  /// <summary>
  /// pUnk is the COM IUnknown of the raw-data engine's peak lists collection.
  /// </summary>
  public bool setPeakListsMetaDataCollection(IntPtr pUnk) {
    bool ret = msquantlibPINVOKE.QuantlibQuantitationProject_setPeakListsMetaDataCollection(swigCPtr, new HandleRef(null, pUnk));
    return ret;
  }

}

}
