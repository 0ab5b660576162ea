/*
 * Wraps a native log message pump object so managed code can forward log entries to it and, by
 * subclassing, receive them back. The public constructor creates and owns the native object. It
 * then connects delegates for whichever of the three virtual methods a subclass overrides, so
 * native calls to those methods reach the managed override. The internal constructor wraps an
 * existing pointer instead. Every call uses the same pointer and ownership flag, and Dispose, run
 * directly or from the finalizer, deletes the native object only when it is owned and then zeroes
 * the pointer.
 */
namespace quasanix.msquantlib {

using System;
using System.Runtime.InteropServices;

public class LogMessagePump : IDisposable {
  private HandleRef swigCPtr;
  /// <summary>
  /// True when this wrapper must delete the native object; Dispose clears it before deleting, so
  /// the delete runs at most once.
  /// </summary>
  protected bool swigCMemOwn;

  internal LogMessagePump(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    // HandleRef keeps this wrapper reachable while a platform call is using the pointer.
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(LogMessagePump obj) {
    // A null wrapper maps to a zero pointer, so callers can pass null through to native code.
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~LogMessagePump() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      // A zero pointer means the object is already disposed, so repeated calls do nothing; a
      // non-owning wrapper only forgets the pointer.
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          msquantlibPINVOKE.delete_LogMessagePump(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual void pumpLogMessage(int lSeverity, int lSource, int lMsgId, string text, string srcFileName, int srcFileLineNum, int lContextId) {
    msquantlibPINVOKE.LogMessagePump_pumpLogMessage__SWIG_0(swigCPtr, lSeverity, lSource, lMsgId, text, srcFileName, srcFileLineNum, lContextId);
    // An error raised on the native side is stored as pending and rethrown here as a managed
    // exception once the call returns.
    if (msquantlibPINVOKE.SWIGPendingException.Pending) throw msquantlibPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual void pumpLogMessage(int lSeverity, int lSource, int lMsgId, string text, string srcFileName, int srcFileLineNum) {
    msquantlibPINVOKE.LogMessagePump_pumpLogMessage__SWIG_1(swigCPtr, lSeverity, lSource, lMsgId, text, srcFileName, srcFileLineNum);
    if (msquantlibPINVOKE.SWIGPendingException.Pending) throw msquantlibPINVOKE.SWIGPendingException.Retrieve();
  }

  public virtual bool addLogMessagePumpToMDROMonitor(IntPtr pUnk) {
    bool ret = msquantlibPINVOKE.LogMessagePump_addLogMessagePumpToMDROMonitor(swigCPtr, new HandleRef(null, pUnk));
    return ret;
  }

  /// <summary>
  /// The this(...) call stores the new pointer before SwigDirectorConnect runs, which needs that
  /// pointer.
  /// </summary>
  public LogMessagePump() : this(msquantlibPINVOKE.new_LogMessagePump(), true) {
    SwigDirectorConnect();
  }

  private void SwigDirectorConnect() {
    // Each delegate left null is passed to native code as null; for a plain LogMessagePump all
    // three stay null.
    if (SwigDerivedClassHasMethod("pumpLogMessage", swigMethodTypes0))
      swigDelegate0 = new SwigDelegateLogMessagePump_0(SwigDirectorpumpLogMessage__SWIG_0);
    if (SwigDerivedClassHasMethod("pumpLogMessage", swigMethodTypes1))
      swigDelegate1 = new SwigDelegateLogMessagePump_1(SwigDirectorpumpLogMessage__SWIG_1);
    if (SwigDerivedClassHasMethod("addLogMessagePumpToMDROMonitor", swigMethodTypes2))
      swigDelegate2 = new SwigDelegateLogMessagePump_2(SwigDirectoraddLogMessagePumpToMDROMonitor);
    msquantlibPINVOKE.LogMessagePump_director_connect(swigCPtr, swigDelegate0, swigDelegate1, swigDelegate2);
  }

  private bool SwigDerivedClassHasMethod(string methodName, Type[] methodTypes) {
    System.Reflection.MethodInfo methodInfo = this.GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, methodTypes, null);
    // IsSubclassOf is false for LogMessagePump itself, so only a method declared in a derived
    // class counts as overridden.
    bool hasDerivedMethod = methodInfo.DeclaringType.IsSubclassOf(typeof(LogMessagePump));
    return hasDerivedMethod;
  }

  private void SwigDirectorpumpLogMessage__SWIG_0(int lSeverity, int lSource, int lMsgId, string text, string srcFileName, int srcFileLineNum, int lContextId) {
    // Virtual dispatch sends the native callback on to the subclass override.
    pumpLogMessage(lSeverity, lSource, lMsgId, text, srcFileName, srcFileLineNum, lContextId);
  }

  private void SwigDirectorpumpLogMessage__SWIG_1(int lSeverity, int lSource, int lMsgId, string text, string srcFileName, int srcFileLineNum) {
    pumpLogMessage(lSeverity, lSource, lMsgId, text, srcFileName, srcFileLineNum);
  }

  private bool SwigDirectoraddLogMessagePumpToMDROMonitor(IntPtr pUnk) {
    return addLogMessagePumpToMDROMonitor(pUnk);
  }

  public delegate void SwigDelegateLogMessagePump_0(int lSeverity, int lSource, int lMsgId, string text, string srcFileName, int srcFileLineNum, int lContextId);
  public delegate void SwigDelegateLogMessagePump_1(int lSeverity, int lSource, int lMsgId, string text, string srcFileName, int srcFileLineNum);
  public delegate bool SwigDelegateLogMessagePump_2(IntPtr pUnk);

  /// <summary>
  /// These fields hold the delegates handed to native code, so they stay reachable as long as this
  /// wrapper is.
  /// </summary>
  private SwigDelegateLogMessagePump_0 swigDelegate0;
  private SwigDelegateLogMessagePump_1 swigDelegate1;
  private SwigDelegateLogMessagePump_2 swigDelegate2;

  /// <summary>
  /// Exact parameter lists, so reflection can tell the two pumpLogMessage overloads apart.
  /// </summary>
  private static Type[] swigMethodTypes0 = new Type[] { typeof(int), typeof(int), typeof(int), typeof(string), typeof(string), typeof(int), typeof(int) };
  private static Type[] swigMethodTypes1 = new Type[] { typeof(int), typeof(int), typeof(int), typeof(string), typeof(string), typeof(int) };
  private static Type[] swigMethodTypes2 = new Type[] { typeof(IntPtr) };
}

}
