/*
 * Wraps a native object that answers option queries of five kinds: integer, unsigned integer,
 * double, boolean and string, each keyed by its own enum. Each getter passes the enum as an int to
 * native code. A subclass that overrides a getter is connected at construction through a delegate,
 * so a native request for an option returns the managed value, with the int cast back to the enum.
 * Ownership, disposal and the rule that null maps to a zero pointer work as in LogMessagePump.
 */
namespace quasanix.msquantlib {

using System;
using System.Runtime.InteropServices;

public class MascotResultOptions : IDisposable {
  private HandleRef swigCPtr;
  /// <summary>
  /// True when this wrapper must delete the native object; Dispose clears it before deleting.
  /// </summary>
  protected bool swigCMemOwn;

  internal MascotResultOptions(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  internal static HandleRef getCPtr(MascotResultOptions obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  ~MascotResultOptions() {
    Dispose();
  }

  public virtual void Dispose() {
    lock(this) {
      // A zero pointer means the object is already disposed, so a second call only suppresses
      // finalization again.
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          swigCMemOwn = false;
          msquantlibPINVOKE.delete_MascotResultOptions(swigCPtr);
        }
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      GC.SuppressFinalize(this);
    }
  }

  public virtual int getIntValue(IntOptions_e option) {
    // The enum is passed as its int value, so an alias such as REPORTNUMBERHITS sends the same 2
    // as Report.
    int ret = msquantlibPINVOKE.MascotResultOptions_getIntValue(swigCPtr, (int)option);
    return ret;
  }

  public virtual uint getUnsignedIntValue(UnsignedIntOptions_e option) {
    uint ret = msquantlibPINVOKE.MascotResultOptions_getUnsignedIntValue(swigCPtr, (int)option);
    return ret;
  }

  public virtual double getDoubleValue(DoubleOptions_e option) {
    double ret = msquantlibPINVOKE.MascotResultOptions_getDoubleValue(swigCPtr, (int)option);
    return ret;
  }

  public virtual bool getBoolValue(BoolOptions_e option) {
    bool ret = msquantlibPINVOKE.MascotResultOptions_getBoolValue(swigCPtr, (int)option);
    return ret;
  }

  public virtual string getStringValue(StringOptions_e option) {
    string ret = msquantlibPINVOKE.MascotResultOptions_getStringValue(swigCPtr, (int)option);
    return ret;
  }

  /// <summary>
  /// The this(...) call stores the owned pointer before SwigDirectorConnect uses it.
  /// </summary>
  public MascotResultOptions() : this(msquantlibPINVOKE.new_MascotResultOptions(), true) {
    SwigDirectorConnect();
  }

  private void SwigDirectorConnect() {
    // Each getter is checked on its own, so a subclass may override only some getters; the others
    // pass null delegates.
    if (SwigDerivedClassHasMethod("getIntValue", swigMethodTypes0))
      swigDelegate0 = new SwigDelegateMascotResultOptions_0(SwigDirectorgetIntValue);
    if (SwigDerivedClassHasMethod("getUnsignedIntValue", swigMethodTypes1))
      swigDelegate1 = new SwigDelegateMascotResultOptions_1(SwigDirectorgetUnsignedIntValue);
    if (SwigDerivedClassHasMethod("getDoubleValue", swigMethodTypes2))
      swigDelegate2 = new SwigDelegateMascotResultOptions_2(SwigDirectorgetDoubleValue);
    if (SwigDerivedClassHasMethod("getBoolValue", swigMethodTypes3))
      swigDelegate3 = new SwigDelegateMascotResultOptions_3(SwigDirectorgetBoolValue);
    if (SwigDerivedClassHasMethod("getStringValue", swigMethodTypes4))
      swigDelegate4 = new SwigDelegateMascotResultOptions_4(SwigDirectorgetStringValue);
    msquantlibPINVOKE.MascotResultOptions_director_connect(swigCPtr, swigDelegate0, swigDelegate1, swigDelegate2, swigDelegate3, swigDelegate4);
  }

  private bool SwigDerivedClassHasMethod(string methodName, Type[] methodTypes) {
    System.Reflection.MethodInfo methodInfo = this.GetType().GetMethod(methodName, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic, null, methodTypes, null);
    // False for MascotResultOptions itself, so only an override declared in a derived class is
    // connected.
    bool hasDerivedMethod = methodInfo.DeclaringType.IsSubclassOf(typeof(MascotResultOptions));
    return hasDerivedMethod;
  }

  private int SwigDirectorgetIntValue(int option) {
    // Casting an int to an enum succeeds even when no member has that value, so an override may
    // receive an undefined option.
    return getIntValue((IntOptions_e)option);
  }

  private uint SwigDirectorgetUnsignedIntValue(int option) {
    return getUnsignedIntValue((UnsignedIntOptions_e)option);
  }

  private double SwigDirectorgetDoubleValue(int option) {
    return getDoubleValue((DoubleOptions_e)option);
  }

  private bool SwigDirectorgetBoolValue(int option) {
    return getBoolValue((BoolOptions_e)option);
  }

  private string SwigDirectorgetStringValue(int option) {
    return getStringValue((StringOptions_e)option);
  }

  public delegate int SwigDelegateMascotResultOptions_0(int option);
  public delegate uint SwigDelegateMascotResultOptions_1(int option);
  public delegate double SwigDelegateMascotResultOptions_2(int option);
  public delegate bool SwigDelegateMascotResultOptions_3(int option);
  public delegate string SwigDelegateMascotResultOptions_4(int option);

  private SwigDelegateMascotResultOptions_0 swigDelegate0;
  private SwigDelegateMascotResultOptions_1 swigDelegate1;
  private SwigDelegateMascotResultOptions_2 swigDelegate2;
  private SwigDelegateMascotResultOptions_3 swigDelegate3;
  private SwigDelegateMascotResultOptions_4 swigDelegate4;

  /// <summary>
  /// These must match the getters' enum parameter types exactly; otherwise GetMethod finds nothing
  /// and reading DeclaringType throws.
  /// </summary>
  private static Type[] swigMethodTypes0 = new Type[] { typeof(IntOptions_e) };
  private static Type[] swigMethodTypes1 = new Type[] { typeof(UnsignedIntOptions_e) };
  private static Type[] swigMethodTypes2 = new Type[] { typeof(DoubleOptions_e) };
  private static Type[] swigMethodTypes3 = new Type[] { typeof(BoolOptions_e) };
  private static Type[] swigMethodTypes4 = new Type[] { typeof(StringOptions_e) };
  /// <summary>
  /// eAuto is 0 and eMudpit is 1; eStandard has its own fixed value.
  /// </summary>
  public enum eScoring {
    eAuto,
    eMudpit,
    eStandard = 99999999
  }

  public enum eGrouping {
    eGroupAuto,
    eGroupStandard,
    eGroupFamily
  }

  public enum eSpectralLibrary {
    /// <summary>
    /// Because eUnknown is -1, the members after it count up from 0: eFASTA is 0, eLibrary 1 and
    /// eIntegrated 2.
    /// </summary>
    eUnknown = -1,
    eFASTA,
    eLibrary,
    eIntegrated,
  }

  public enum IntOptions_e {
    /// <summary>
    /// Values count up from 1, so ScoringType is 5 and SpectralLibraryDisplayOption is 6.
    /// </summary>
    MinPepLenInPeptideSummary = 1,
    Report,
    ProteinFamilySwitch,
    ProteinGrouping,
    ScoringType,
    SpectralLibraryDisplayOption,
    // Names the callers use for the same options.
    INT_OPTION_FIRST = MinPepLenInPeptideSummary,
    MINPEPLENINPEPSUMMARY = MinPepLenInPeptideSummary,
    /// <summary>
    /// Aliases share values with the members above, so a switch on this enum cannot give an alias
    /// its own case label.
    /// </summary>
    REPORTNUMBERHITS = Report,
    PROTEINFAMILYSWITCH = ProteinFamilySwitch,
    PROTEINGROUPING = ProteinGrouping,
    PROTEINSCORING = ScoringType,
    MATCH_OPTION_I = SpectralLibraryDisplayOption
  };

  public enum UnsignedIntOptions_e {
    /// <summary>
    /// Flags is 1 and Flags2 is 2; three alias names map to 1.
    /// </summary>
    Flags = 1,
    Flags2,
    // Names the callers use for the same options.
    UNSIGNED_INT_OPTION_FIRST = Flags,
    FLAGS_1 = Flags,
    UNSIGNED_INT_OPTION_RESULT_SIGNIFICANCE_FLAGS = Flags,
    FLAGS_2 = Flags2
  };

  public enum DoubleOptions_e {
    /// <summary>
    /// These four options run from 1 to 4, with SigThreshold as 4.
    /// </summary>
    IgnoreIonsScoreBelow = 1,
    MudpitSwitch,
    ShowSubsets,
    SigThreshold,
    // Names the callers use for the same options.
    DOUBLE_OPTION_FIRST = IgnoreIonsScoreBelow,
    IGNOREIONSBELOW = IgnoreIonsScoreBelow,
    MUDPIT_SWITCH = MudpitSwitch,
    SHOW_SUBSETS = ShowSubsets,
    SIGTHRESH = SigThreshold
  };

  public enum BoolOptions_e {
    /// <summary>
    /// Values run from 1 for Percolator to 9 for ErrTolPeptide.
    /// </summary>
    Percolator = 1,
    PercolatorUseProteins,
    PercolatorUseRT,
    RequireBoldRed,
    ShowSubsetsFamily,
    ShowSamesets,
    ShowSamesetsFamily,
    LoadUnassigned,
    ErrTolPeptide,
    // Names the callers use for the same options.
    BOOL_OPTION_FIRST = Percolator,
    OFFLINE_RESULTS_IS_PERCOLATOR = Percolator,
    IS_PERCOLATOR_USE_PROTEINS = PercolatorUseProteins,
    IS_PERCOLATOR_USE_RT = PercolatorUseRT,
    IS_REQUIRE_BOLD_RED = RequireBoldRed,
    /// <summary>
    /// RequireBoldRed, which is 4, has two aliases; Enum.ToString on a shared value may return any
    /// of the names that hold it.
    /// </summary>
    BOOL_OPTION_MUST_CONTAIN_VILLAINS = RequireBoldRed,
    IS_FAMILY_SHOW_SUBSETS = ShowSubsetsFamily,
    IS_SHOW_SAMESETS = ShowSamesets,
    IS_FAMILY_SHOW_SAMESETS = ShowSamesetsFamily,
    IS_LOAD_UNASSIGNED = LoadUnassigned,
    IS_DISPLAY_ERRORTOL_PEPTIDES = ErrTolPeptide
  };

  public enum StringOptions_e {
    /// <summary>
    /// MascotServerURL is 1 and MascotServerVersion is 2, and their upper-case aliases hold the
    /// same values.
    /// </summary>
    MascotServerURL = 1,
    MascotServerVersion,
    // Names the callers use for the same options.
    STRING_OPTION_FIRST = MascotServerURL,
    MASCOTSERVERURL = MascotServerURL,
    MASCOTSERVERVERSION = MascotServerVersion
  };

}

}
