/*
 * Wraps a native error-collection object in a managed class. Each instance holds a pointer to the
 * native object and a flag saying whether it must delete that object, and every public method
 * forwards that pointer to a matching entry point on msquantlibPINVOKE and returns the result
 * unchanged. The public constructor creates and owns a new native object. The internal constructor
 * adopts an existing pointer with whatever ownership it is given, and getCPtr lets other wrappers
 * pass an instance back to native code. Dispose, called directly or by the finalizer, releases an
 * owned object at most once and then zeroes the handle. A long block of static readonly ints holds
 * message codes whose values are read from native code when the type is initialized.
 */
namespace quasanix.msquantlib {
using global::System;
using global::System.Runtime.InteropServices;

/// <summary>
/// Implements IDisposable so callers can release the native object at a known point, for example
/// with a using block. The finalizer is only a fallback for when Dispose is never called.
/// </summary>
public class QuantlibErrs : IDisposable {
  /// <summary>
  /// Pairs the native pointer with this wrapper. HandleRef keeps the wrapper reachable until a
  /// native call that receives it returns, so the finalizer cannot delete the object in the middle
  /// of that call. A zero Handle marks a disposed or null-backed instance, and that zero is exactly
  /// what Dispose tests for.
  /// </summary>
  private HandleRef swigCPtr;
  /// <summary>
  /// True only when this wrapper is responsible for deleting the native object. Dispose clears it
  /// before deleting, so the delete runs at most once. It is protected, so a derived class can read
  /// or change ownership.
  /// </summary>
  protected bool swigCMemOwn;

  /// <summary>
  /// Adopts an existing native pointer without checking it. With cMemoryOwn false the native object
  /// is left alive on Dispose, which is how logger below builds the object it returns.
  /// </summary>
  internal QuantlibErrs(IntPtr cPtr, bool cMemoryOwn) {
    swigCMemOwn = cMemoryOwn;
    swigCPtr = new HandleRef(this, cPtr);
  }

  /// <summary>
  /// Static and null-tolerant so that other wrappers can hand an optional QuantlibErrs to native
  /// code. A null argument becomes a zero handle instead of a NullReferenceException, while a live
  /// instance returns its own HandleRef and does not transfer ownership.
  /// </summary>
  internal static HandleRef getCPtr(QuantlibErrs obj) {
    return (obj == null) ? new HandleRef(null, IntPtr.Zero) : obj.swigCPtr;
  }

  /// <summary>
  /// Runs only if Dispose was never called, because Dispose suppresses finalization. It then frees
  /// an owned native object through the same path as Dispose.
  /// </summary>
  ~QuantlibErrs() {
    Dispose();
  }

  /// <summary>
  /// Repeated calls do nothing further: the first call zeroes the handle, so a second call, or a
  /// later finalizer run, skips the delete.
  /// </summary>
  public virtual void Dispose() {
    // Locking on the instance serializes two Dispose calls made on different threads, so they
    // cannot both see a non-zero handle and both delete.
    lock(this) {
      if(swigCPtr.Handle != IntPtr.Zero) {
        if (swigCMemOwn) {
          // The flag is cleared before the native delete runs. If delete_QuantlibErrs throws, the
          // handle stays non-zero, but the next Dispose finds the flag false, skips the delete and
          // only zeroes the handle, so the delete is never attempted twice.
          swigCMemOwn = false;
          msquantlibPINVOKE.delete_QuantlibErrs(swigCPtr);
        }
        // Reset whether or not the object was owned, so a non-owning wrapper also ends up with a
        // zero handle and stops pointing at memory it never controlled.
        swigCPtr = new HandleRef(null, IntPtr.Zero);
      }
      // Called on every Dispose, including calls that find the handle already zero. After the
      // first call the finalizer no longer runs for this instance.
      GC.SuppressFinalize(this);
    }
  }

  /// <summary>
  /// Chains to the internal constructor with ownership true, so this instance deletes the native
  /// object it just created when it is disposed or finalized.
  /// </summary>
  public QuantlibErrs() : this(msquantlibPINVOKE.new_QuantlibErrs(), true) {
  }

  /// <summary>
  /// No accessor from here down checks the handle. After Dispose they forward IntPtr.Zero, and what
  /// comes back is decided natively. Each count is read from native code on every call, because
  /// this wrapper caches nothing.
  /// </summary>
  public int getNumberOfErrors() {
    int ret = msquantlibPINVOKE.QuantlibErrs_getNumberOfErrors(swigCPtr);
    return ret;
  }

  /// <summary>
  /// num is forwarded unchanged. Its valid range, and the result for a value outside that range,
  /// are decided by the native entry point, not here.
  /// </summary>
  public int getErrorSeverity(int num) {
    int ret = msquantlibPINVOKE.QuantlibErrs_getErrorSeverity__SWIG_0(swigCPtr, num);
    return ret;
  }

  /// <summary>
  /// This overload calls a separate native entry point from the indexed one, so its result is not
  /// derived from getErrorSeverity(int) anywhere in this wrapper.
  /// </summary>
  public int getErrorSeverity() {
    int ret = msquantlibPINVOKE.QuantlibErrs_getErrorSeverity__SWIG_1(swigCPtr);
    return ret;
  }

  /// <summary>
  /// Changes native state that is shared by every wrapper holding the same pointer, including
  /// wrappers made through the internal constructor without ownership.
  /// </summary>
  public void clearAllErrors() {
    msquantlibPINVOKE.QuantlibErrs_clearAllErrors(swigCPtr);
  }

  /// <summary>
  /// As with getErrorSeverity, num goes to native code unchecked, and the parameterless overload
  /// below uses its own entry point.
  /// </summary>
  public int getErrorNumber(int num) {
    int ret = msquantlibPINVOKE.QuantlibErrs_getErrorNumber__SWIG_0(swigCPtr, num);
    return ret;
  }

  public int getErrorNumber() {
    int ret = msquantlibPINVOKE.QuantlibErrs_getErrorNumber__SWIG_1(swigCPtr);
    return ret;
  }

  /// <summary>
  /// Returns the int exactly as native code reports it. Whether it matches one of the MSG_ fields
  /// is not checked here.
  /// </summary>
  public int getLastError() {
    int ret = msquantlibPINVOKE.QuantlibErrs_getLastError(swigCPtr);
    return ret;
  }

  /// <summary>
  /// The string is produced by msquantlibPINVOKE's marshalling. This method adds no handling of its
  /// own for a null or empty result, or for an out-of-range num.
  /// </summary>
  public string getErrorString(int num) {
    string ret = msquantlibPINVOKE.QuantlibErrs_getErrorString(swigCPtr, num);
    return ret;
  }

  /// <summary>
  /// Forwards to its own native entry point, with no fallback to getErrorString, so the two can be
  /// changed independently on the native side.
  /// </summary>
  public string getLastErrorString() {
    string ret = msquantlibPINVOKE.QuantlibErrs_getLastErrorString(swigCPtr);
    return ret;
  }

  /// <summary>
  /// Reads a native flag. The wrapper keeps no copy, so a value set through one wrapper is seen
  /// through any other wrapper on the same pointer.
  /// </summary>
  public bool getCombineRepeats() {
    bool ret = msquantlibPINVOKE.QuantlibErrs_getCombineRepeats(swigCPtr);
    return ret;
  }

  /// <summary>
  /// Writes the flag read by getCombineRepeats. Its effect on how errors are recorded lies entirely
  /// in native code.
  /// </summary>
  public void setCombineRepeats(bool flag) {
    msquantlibPINVOKE.QuantlibErrs_setCombineRepeats(swigCPtr, flag);
  }

  /// <summary>
  /// Reports native validity only. It does not test whether this wrapper has been disposed; that
  /// shows only as a zero handle in swigCPtr.
  /// </summary>
  public bool isValid() {
    bool ret = msquantlibPINVOKE.QuantlibErrs_isValid(swigCPtr);
    return ret;
  }

  /// <summary>
  /// Takes a code value of the same int type as the MSG_ fields below and passes it through
  /// unchanged. Unlike getErrorSeverity(int), it is answered by its own native entry point.
  /// </summary>
  public int getErrorCodeSeverity(int ec) {
    int ret = msquantlibPINVOKE.QuantlibErrs_getErrorCodeSeverity(swigCPtr, ec);
    return ret;
  }

  public SWIGTYPE_p_pimpl__QuantlibLog logger() {
    // The raw pointer belongs to the native side. This method only decides how to wrap it.
    IntPtr cPtr = msquantlibPINVOKE.QuantlibErrs_logger(swigCPtr);
    // A zero pointer maps to null, so callers must null-check the result. Otherwise the wrapper is
    // built with ownership false, so disposing it never deletes the native object, and the
    // object's lifetime stays with whatever owns it natively.
    SWIGTYPE_p_pimpl__QuantlibLog ret = (cPtr == IntPtr.Zero) ? null : new SWIGTYPE_p_pimpl__QuantlibLog(cPtr, false);
    return ret;
  }

  /// <summary>
  /// Each MSG_ field is static readonly, not const. Its value is fetched by a native call during
  /// type initialization, in textual order, so the numbers are not known at compile time. They
  /// therefore cannot be used as switch case labels; compare them with == instead. If the native
  /// library cannot be loaded, reading any of these fields throws a TypeInitializationException.
  /// </summary>
  public readonly static int MSG_NO_ERROR = msquantlibPINVOKE.QuantlibErrs_MSG_NO_ERROR_get();
  public readonly static int MSG_NOMEM = msquantlibPINVOKE.QuantlibErrs_MSG_NOMEM_get();
  public readonly static int MSG_NOSUCHFILE = msquantlibPINVOKE.QuantlibErrs_MSG_NOSUCHFILE_get();
  public readonly static int MSG_OPEN_PROJECT_FILE_FAIL = msquantlibPINVOKE.QuantlibErrs_MSG_OPEN_PROJECT_FILE_FAIL_get();
  public readonly static int MSG_NOROVERPROJECT = msquantlibPINVOKE.QuantlibErrs_MSG_NOROVERPROJECT_get();
  public readonly static int MSG_INVALIDSEARCHRESULTINDEX = msquantlibPINVOKE.QuantlibErrs_MSG_INVALIDSEARCHRESULTINDEX_get();
  public readonly static int MSG_NODISTILLERDATA = msquantlibPINVOKE.QuantlibErrs_MSG_NODISTILLERDATA_get();
  public readonly static int MSG_NORESFILE = msquantlibPINVOKE.QuantlibErrs_MSG_NORESFILE_get();
  public readonly static int MSG_INVALIDRESFILE = msquantlibPINVOKE.QuantlibErrs_MSG_INVALIDRESFILE_get();
  public readonly static int MSG_NO_PEPTIDESUMMARY = msquantlibPINVOKE.QuantlibErrs_MSG_NO_PEPTIDESUMMARY_get();
  public readonly static int MSG_FILE_NOT_FOUND = msquantlibPINVOKE.QuantlibErrs_MSG_FILE_NOT_FOUND_get();
  public readonly static int MSG_PROJECT_MISSING_COMPONENT = msquantlibPINVOKE.QuantlibErrs_MSG_PROJECT_MISSING_COMPONENT_get();
  public readonly static int MSG_RESULT_NO_QUANTITATION_DATA = msquantlibPINVOKE.QuantlibErrs_MSG_RESULT_NO_QUANTITATION_DATA_get();
  public readonly static int MSG_DISTILLER_DATA_LOAD_FAILED = msquantlibPINVOKE.QuantlibErrs_MSG_DISTILLER_DATA_LOAD_FAILED_get();
  public readonly static int MSG_DISTILLER_DATA_SAVE_FAILED = msquantlibPINVOKE.QuantlibErrs_MSG_DISTILLER_DATA_SAVE_FAILED_get();
  public readonly static int MSG_UNABLE_TO_GENERATE_TEMP_FILENAMES = msquantlibPINVOKE.QuantlibErrs_MSG_UNABLE_TO_GENERATE_TEMP_FILENAMES_get();
  public readonly static int MSG_FAILED_TO_LOAD_QUANTITATION_DATA = msquantlibPINVOKE.QuantlibErrs_MSG_FAILED_TO_LOAD_QUANTITATION_DATA_get();
  public readonly static int MSG_GROUP_PEPTIDES_FAILED = msquantlibPINVOKE.QuantlibErrs_MSG_GROUP_PEPTIDES_FAILED_get();
  public readonly static int MSG_MS1_QUANTITATION_CREATION_FAILED = msquantlibPINVOKE.QuantlibErrs_MSG_MS1_QUANTITATION_CREATION_FAILED_get();
  public readonly static int MSG_ONLY_ONE_RAW_FILE_FOR_THIS_PRJ_TYPE = msquantlibPINVOKE.QuantlibErrs_MSG_ONLY_ONE_RAW_FILE_FOR_THIS_PRJ_TYPE_get();
  public readonly static int MSG_DUPLICATE_FILENAME = msquantlibPINVOKE.QuantlibErrs_MSG_DUPLICATE_FILENAME_get();
  public readonly static int MSG_UNRECOGNISED_DATASOURCE_FORMAT = msquantlibPINVOKE.QuantlibErrs_MSG_UNRECOGNISED_DATASOURCE_FORMAT_get();
  public readonly static int MSG_NO_RESULT_FILES_SPECIFIED = msquantlibPINVOKE.QuantlibErrs_MSG_NO_RESULT_FILES_SPECIFIED_get();
  public readonly static int MSG_MSPARSER_FATAL_ERROR = msquantlibPINVOKE.QuantlibErrs_MSG_MSPARSER_FATAL_ERROR_get();
  public readonly static int MSG_NO_PROTEIN_HITS = msquantlibPINVOKE.QuantlibErrs_MSG_NO_PROTEIN_HITS_get();
  public readonly static int MSG_FAILED_TO_LOAD_QUANTITATION_METHOD = msquantlibPINVOKE.QuantlibErrs_MSG_FAILED_TO_LOAD_QUANTITATION_METHOD_get();
  public readonly static int MSG_FAILED_TO_LOAD_MDRO_OPTIONS_FILE = msquantlibPINVOKE.QuantlibErrs_MSG_FAILED_TO_LOAD_MDRO_OPTIONS_FILE_get();
  public readonly static int MSG_PROCOPTS_NOT_SET = msquantlibPINVOKE.QuantlibErrs_MSG_PROCOPTS_NOT_SET_get();
  public readonly static int MSG_MDRO_EXCEPTION_NO_FILENAME = msquantlibPINVOKE.QuantlibErrs_MSG_MDRO_EXCEPTION_NO_FILENAME_get();
  public readonly static int MSG_RESULT_OPTIONS_NOT_SET = msquantlibPINVOKE.QuantlibErrs_MSG_RESULT_OPTIONS_NOT_SET_get();
  public readonly static int MSG_FAILED_TO_LOAD_RAW_FILE = msquantlibPINVOKE.QuantlibErrs_MSG_FAILED_TO_LOAD_RAW_FILE_get();
  public readonly static int MSG_FAILED_TO_LOAD_PEAK_LIST_FILE = msquantlibPINVOKE.QuantlibErrs_MSG_FAILED_TO_LOAD_PEAK_LIST_FILE_get();
  public readonly static int MSG_MODFILE_NOT_FOUND = msquantlibPINVOKE.QuantlibErrs_MSG_MODFILE_NOT_FOUND_get();
  public readonly static int MSG_INVALID_HIT_RANGE = msquantlibPINVOKE.QuantlibErrs_MSG_INVALID_HIT_RANGE_get();
  public readonly static int MSG_INVALID_HIT_NUMBER = msquantlibPINVOKE.QuantlibErrs_MSG_INVALID_HIT_NUMBER_get();
  /// <summary>
  /// A code value does not by itself carry a severity. getErrorCodeSeverity asks native code for
  /// it, and it accepts any of these fields.
  /// </summary>
  public readonly static int MSG_QUANTTOOLBOX_NOT_LICENSED = msquantlibPINVOKE.QuantlibErrs_MSG_QUANTTOOLBOX_NOT_LICENSED_get();
  public readonly static int MSG_FAILED_TO_SAVE_QUANT_CDB_FILES = msquantlibPINVOKE.QuantlibErrs_MSG_FAILED_TO_SAVE_QUANT_CDB_FILES_get();
  public readonly static int MSG_FAILED_TO_SAVE_QUANT_XML_FILE = msquantlibPINVOKE.QuantlibErrs_MSG_FAILED_TO_SAVE_QUANT_XML_FILE_get();
  public readonly static int MSG_MISSING_SCHEMA_FILE = msquantlibPINVOKE.QuantlibErrs_MSG_MISSING_SCHEMA_FILE_get();
  public readonly static int MSG_INVALID_LICENCE_CALL = msquantlibPINVOKE.QuantlibErrs_MSG_INVALID_LICENCE_CALL_get();
  public readonly static int MSG_MDRO_EXCEPTION = msquantlibPINVOKE.QuantlibErrs_MSG_MDRO_EXCEPTION_get();
  public readonly static int MSG_NON_STD_ELEMENT_100_PERC_MONO = msquantlibPINVOKE.QuantlibErrs_MSG_NON_STD_ELEMENT_100_PERC_MONO_get();
  public readonly static int MSG_NON_STD_ELEMENT_NOT_IN_UNIMOD = msquantlibPINVOKE.QuantlibErrs_MSG_NON_STD_ELEMENT_NOT_IN_UNIMOD_get();
  public readonly static int MSG_CANT_LOCATE_HEAVY_COMPONENT = msquantlibPINVOKE.QuantlibErrs_MSG_CANT_LOCATE_HEAVY_COMPONENT_get();
  public readonly static int MSG_INVALID_CORRECTIONS_COMBO = msquantlibPINVOKE.QuantlibErrs_MSG_INVALID_CORRECTIONS_COMBO_get();
  public readonly static int MSG_MISSING_M_OVER_Z_FOR_AB_CERTIFICATE = msquantlibPINVOKE.QuantlibErrs_MSG_MISSING_M_OVER_Z_FOR_AB_CERTIFICATE_get();
  public readonly static int MSG_EXPECTING_AB_CERTIFICATE_CORRECTION = msquantlibPINVOKE.QuantlibErrs_MSG_EXPECTING_AB_CERTIFICATE_CORRECTION_get();
  public readonly static int MSG_AB_CERTIFICATE_COL_TOTAL_ERROR = msquantlibPINVOKE.QuantlibErrs_MSG_AB_CERTIFICATE_COL_TOTAL_ERROR_get();
  public readonly static int MSG_FAILED_TO_GET_MASS_OF_ELEMENT = msquantlibPINVOKE.QuantlibErrs_MSG_FAILED_TO_GET_MASS_OF_ELEMENT_get();
  public readonly static int MSG_FAILED_TO_GET_FULL_NAME_OF_ELEMENT = msquantlibPINVOKE.QuantlibErrs_MSG_FAILED_TO_GET_FULL_NAME_OF_ELEMENT_get();
  public readonly static int MSG_FAILED_TO_FIND_AA_IN_UNIMOD = msquantlibPINVOKE.QuantlibErrs_MSG_FAILED_TO_FIND_AA_IN_UNIMOD_get();
  public readonly static int MSG_FAILED_TO_SET_HEADER_OPTS_FOR_XML = msquantlibPINVOKE.QuantlibErrs_MSG_FAILED_TO_SET_HEADER_OPTS_FOR_XML_get();
  public readonly static int MSG_FAILED_TO_GET_MDRO_HEADER = msquantlibPINVOKE.QuantlibErrs_MSG_FAILED_TO_GET_MDRO_HEADER_get();
  public readonly static int MSG_MDRO_FAIL_LOAD_STREAM = msquantlibPINVOKE.QuantlibErrs_MSG_MDRO_FAIL_LOAD_STREAM_get();
  public readonly static int MSG_MDRO_FAIL_LOAD_PROCESSING_OPTIONS = msquantlibPINVOKE.QuantlibErrs_MSG_MDRO_FAIL_LOAD_PROCESSING_OPTIONS_get();
  public readonly static int MSG_EMPTY_QUANT_RESULTS_FILENAMES = msquantlibPINVOKE.QuantlibErrs_MSG_EMPTY_QUANT_RESULTS_FILENAMES_get();
  public readonly static int MSG_MISSING_QUANT_RESULTS_CDB_FILE = msquantlibPINVOKE.QuantlibErrs_MSG_MISSING_QUANT_RESULTS_CDB_FILE_get();
  public readonly static int MSG_MISSING_QUANT_RESULTS_CACHE_FILE = msquantlibPINVOKE.QuantlibErrs_MSG_MISSING_QUANT_RESULTS_CACHE_FILE_get();
  public readonly static int MSG_FAIL_DELETE_FILE = msquantlibPINVOKE.QuantlibErrs_MSG_FAIL_DELETE_FILE_get();
  public readonly static int MSG_FAILED_TO_GET_TASK_ID = msquantlibPINVOKE.QuantlibErrs_MSG_FAILED_TO_GET_TASK_ID_get();
  public readonly static int MSG_FAILED_TO_CREATE_DIRECTORY = msquantlibPINVOKE.QuantlibErrs_MSG_FAILED_TO_CREATE_DIRECTORY_get();
  public readonly static int MSG_FAILED_TO_DELETE_FILE = msquantlibPINVOKE.QuantlibErrs_MSG_FAILED_TO_DELETE_FILE_get();
  public readonly static int MSG_FAILED_TO_EXTRACT_RESFILE = msquantlibPINVOKE.QuantlibErrs_MSG_FAILED_TO_EXTRACT_RESFILE_get();
  public readonly static int MSG_FAILED_TO_LOAD_RESFILE = msquantlibPINVOKE.QuantlibErrs_MSG_FAILED_TO_LOAD_RESFILE_get();
  public readonly static int MSG_FAILED_TO_EXTRACT_PEPSUM_CACHE = msquantlibPINVOKE.QuantlibErrs_MSG_FAILED_TO_EXTRACT_PEPSUM_CACHE_get();
  public readonly static int MSG_FAILED_TO_CREATE_PEPSUM = msquantlibPINVOKE.QuantlibErrs_MSG_FAILED_TO_CREATE_PEPSUM_get();
  public readonly static int MSG_NO_MSMS_IN_PEPSUM = msquantlibPINVOKE.QuantlibErrs_MSG_NO_MSMS_IN_PEPSUM_get();
  public readonly static int MSG_NO_QUANTITATION_DATA_TO_EXPORT = msquantlibPINVOKE.QuantlibErrs_MSG_NO_QUANTITATION_DATA_TO_EXPORT_get();
  public readonly static int MSG_RAW_FILE_DOES_NOT_EXIST = msquantlibPINVOKE.QuantlibErrs_MSG_RAW_FILE_DOES_NOT_EXIST_get();
  public readonly static int MSG_SEARCH_RESULT_NO_HITS = msquantlibPINVOKE.QuantlibErrs_MSG_SEARCH_RESULT_NO_HITS_get();
  public readonly static int MSG_UNIMOD_SECTION_NOT_LOADED = msquantlibPINVOKE.QuantlibErrs_MSG_UNIMOD_SECTION_NOT_LOADED_get();
  public readonly static int MSG_QUANT_METHOD_NOT_LOADED = msquantlibPINVOKE.QuantlibErrs_MSG_QUANT_METHOD_NOT_LOADED_get();
  public readonly static int MSG_DDS_NOT_LOADED = msquantlibPINVOKE.QuantlibErrs_MSG_DDS_NOT_LOADED_get();
  public readonly static int MSG_INDEX_OUT_OF_RANGE_FOR_RAW_FILE = msquantlibPINVOKE.QuantlibErrs_MSG_INDEX_OUT_OF_RANGE_FOR_RAW_FILE_get();
  public readonly static int MSG_OPEN_NON_EXISTANT_COLLECTION = msquantlibPINVOKE.QuantlibErrs_MSG_OPEN_NON_EXISTANT_COLLECTION_get();
  public readonly static int MSG_OPEN_EMPTY_COLLECTION = msquantlibPINVOKE.QuantlibErrs_MSG_OPEN_EMPTY_COLLECTION_get();
  public readonly static int MSG_EMPTY_OBJECT_IN_COLLECTION = msquantlibPINVOKE.QuantlibErrs_MSG_EMPTY_OBJECT_IN_COLLECTION_get();
  /// <summary>
  /// The values are copied into managed ints once per type initialization, so a later change on the
  /// native side would not be seen through these fields.
  /// </summary>
  public readonly static int MSG_PROGRESS_SUB_TASK_MISSING = msquantlibPINVOKE.QuantlibErrs_MSG_PROGRESS_SUB_TASK_MISSING_get();
  public readonly static int MSG_PROGRESS_SUB_TASK_NOT_100_PERCENT = msquantlibPINVOKE.QuantlibErrs_MSG_PROGRESS_SUB_TASK_NOT_100_PERCENT_get();
  public readonly static int MSG_INVALID_PROTEIN_HIT_REQUEST = msquantlibPINVOKE.QuantlibErrs_MSG_INVALID_PROTEIN_HIT_REQUEST_get();
  public readonly static int MSG_NO_STREAM_ID_FOR_PEPSUM_CDB = msquantlibPINVOKE.QuantlibErrs_MSG_NO_STREAM_ID_FOR_PEPSUM_CDB_get();
  public readonly static int MSG_FAIL_OPEN_PEAK_LIST_COLLECTION = msquantlibPINVOKE.QuantlibErrs_MSG_FAIL_OPEN_PEAK_LIST_COLLECTION_get();
  public readonly static int MSG_MDRO_FAIL_ACQUIRE_CONTROL = msquantlibPINVOKE.QuantlibErrs_MSG_MDRO_FAIL_ACQUIRE_CONTROL_get();
  public readonly static int MSG_MDRO_FAIL_RELEASE_CONTROL = msquantlibPINVOKE.QuantlibErrs_MSG_MDRO_FAIL_RELEASE_CONTROL_get();
  public readonly static int MSG_SAVE_PROJECT_FILE_FAIL = msquantlibPINVOKE.QuantlibErrs_MSG_SAVE_PROJECT_FILE_FAIL_get();
  public readonly static int MSG_MDRO_FAIL_OPEN_STREAM = msquantlibPINVOKE.QuantlibErrs_MSG_MDRO_FAIL_OPEN_STREAM_get();
  public readonly static int MSG_MDRO_FAIL_DELETE_STREAM = msquantlibPINVOKE.QuantlibErrs_MSG_MDRO_FAIL_DELETE_STREAM_get();
  public readonly static int MSG_NO_PROTEINS_TO_QUANTITATE = msquantlibPINVOKE.QuantlibErrs_MSG_NO_PROTEINS_TO_QUANTITATE_get();
  public readonly static int MSG_INVALID_ACCESSION = msquantlibPINVOKE.QuantlibErrs_MSG_INVALID_ACCESSION_get();
  public readonly static int MSG_NO_VALID_ACCESSIONS = msquantlibPINVOKE.QuantlibErrs_MSG_NO_VALID_ACCESSIONS_get();
  public readonly static int MSG_NO_DATA_SOURCE_COLLECTION = msquantlibPINVOKE.QuantlibErrs_MSG_NO_DATA_SOURCE_COLLECTION_get();
  public readonly static int MSG_NULL_PTR_FOR_SURVEY_SCAN_PEAK_LIST = msquantlibPINVOKE.QuantlibErrs_MSG_NULL_PTR_FOR_SURVEY_SCAN_PEAK_LIST_get();
  public readonly static int MSG_SEARCH_RESULTS_FILE_NOT_FOUND = msquantlibPINVOKE.QuantlibErrs_MSG_SEARCH_RESULTS_FILE_NOT_FOUND_get();
  public readonly static int MSG_SURVEY_SCAN_PK_LIST_COL_COUNT_GT_1 = msquantlibPINVOKE.QuantlibErrs_MSG_SURVEY_SCAN_PK_LIST_COL_COUNT_GT_1_get();
  public readonly static int MSG_QUANT_METHOD_HELPER_NOT_INITIALISED = msquantlibPINVOKE.QuantlibErrs_MSG_QUANT_METHOD_HELPER_NOT_INITIALISED_get();
  public readonly static int MSG_PROTOCOL_NOT_SUPPORTED = msquantlibPINVOKE.QuantlibErrs_MSG_PROTOCOL_NOT_SUPPORTED_get();
  public readonly static int MSG_QUANT_METHOD_MISSING_PROTOCOL = msquantlibPINVOKE.QuantlibErrs_MSG_QUANT_METHOD_MISSING_PROTOCOL_get();
  public readonly static int MSG_MISSING_RETENTION_TIMES = msquantlibPINVOKE.QuantlibErrs_MSG_MISSING_RETENTION_TIMES_get();
  public readonly static int MSG_MULTIPLE_RETENTION_TIMES = msquantlibPINVOKE.QuantlibErrs_MSG_MULTIPLE_RETENTION_TIMES_get();
  public readonly static int MSG_EVEN_NUM_FOR_GAUSSIAN_KERNEL_WIDTH = msquantlibPINVOKE.QuantlibErrs_MSG_EVEN_NUM_FOR_GAUSSIAN_KERNEL_WIDTH_get();
  public readonly static int MSG_NOT_ENOUGH_KNOTS = msquantlibPINVOKE.QuantlibErrs_MSG_NOT_ENOUGH_KNOTS_get();
  public readonly static int MSG_INCONSISTENT_SIZES_IN_TIME_ALIGN = msquantlibPINVOKE.QuantlibErrs_MSG_INCONSISTENT_SIZES_IN_TIME_ALIGN_get();
  public readonly static int MSG_KNOTS_AND_GUESS_SIZE_IN_TIME_ALIGN = msquantlibPINVOKE.QuantlibErrs_MSG_KNOTS_AND_GUESS_SIZE_IN_TIME_ALIGN_get();
  public readonly static int MSG_DIFF_VECTOR_SIZES_IN_TIME_ALIGN = msquantlibPINVOKE.QuantlibErrs_MSG_DIFF_VECTOR_SIZES_IN_TIME_ALIGN_get();
  public readonly static int MSG_ALGLIB_EXCEPTION = msquantlibPINVOKE.QuantlibErrs_MSG_ALGLIB_EXCEPTION_get();
  public readonly static int MSG_LEVENBERG_MARQUARDT_FAILED = msquantlibPINVOKE.QuantlibErrs_MSG_LEVENBERG_MARQUARDT_FAILED_get();
  public readonly static int MSG_LABEL_FREE_OPTIMISE_PRJ_COUNT = msquantlibPINVOKE.QuantlibErrs_MSG_LABEL_FREE_OPTIMISE_PRJ_COUNT_get();
  public readonly static int MSG_INTERPOLATION_ERROR = msquantlibPINVOKE.QuantlibErrs_MSG_INTERPOLATION_ERROR_get();
  public readonly static int MSG_UNEXPECTED_RECALC_STATE = msquantlibPINVOKE.QuantlibErrs_MSG_UNEXPECTED_RECALC_STATE_get();
  public readonly static int MSG_INVALID_NUM_DATA_ENTRIES = msquantlibPINVOKE.QuantlibErrs_MSG_INVALID_NUM_DATA_ENTRIES_get();
  public readonly static int MSG_CHANGE_SCAN_COL_INVALID_SCAN_TYPE = msquantlibPINVOKE.QuantlibErrs_MSG_CHANGE_SCAN_COL_INVALID_SCAN_TYPE_get();
  public readonly static int MSG_CHANGE_SCAN_COL_NULL_POINTER = msquantlibPINVOKE.QuantlibErrs_MSG_CHANGE_SCAN_COL_NULL_POINTER_get();
  public readonly static int MSG_REPLICATE_INCORRECT_NUM_COMPONENTS = msquantlibPINVOKE.QuantlibErrs_MSG_REPLICATE_INCORRECT_NUM_COMPONENTS_get();
  public readonly static int MSG_REPLICATE_METHOD_MISSING_FILE_ID = msquantlibPINVOKE.QuantlibErrs_MSG_REPLICATE_METHOD_MISSING_FILE_ID_get();
  public readonly static int MSG_REPLICATE_CANNOT_FIND_COMPONENT = msquantlibPINVOKE.QuantlibErrs_MSG_REPLICATE_CANNOT_FIND_COMPONENT_get();
  public readonly static int MSG_SETTING_XIC_VALUE_OUT_OF_RANGE = msquantlibPINVOKE.QuantlibErrs_MSG_SETTING_XIC_VALUE_OUT_OF_RANGE_get();
  public readonly static int MSG_XIC_REGION_END_BEFORE_START = msquantlibPINVOKE.QuantlibErrs_MSG_XIC_REGION_END_BEFORE_START_get();
  public readonly static int MSG_MISSING_REGION_START_END = msquantlibPINVOKE.QuantlibErrs_MSG_MISSING_REGION_START_END_get();
  public readonly static int MSG_RT_TO_SCAN_NUM_MAPPER_NOT_LOADED = msquantlibPINVOKE.QuantlibErrs_MSG_RT_TO_SCAN_NUM_MAPPER_NOT_LOADED_get();
  public readonly static int MSG_INVALID_PROJECT_SIBLING_ID = msquantlibPINVOKE.QuantlibErrs_MSG_INVALID_PROJECT_SIBLING_ID_get();
  public readonly static int MSG_MISSING_TITLE_LINE_IN_RESFILE = msquantlibPINVOKE.QuantlibErrs_MSG_MISSING_TITLE_LINE_IN_RESFILE_get();
  public readonly static int MSG_MISSING_COLON_IN_RESFILE_TITLE_LINE = msquantlibPINVOKE.QuantlibErrs_MSG_MISSING_COLON_IN_RESFILE_TITLE_LINE_get();
  public readonly static int MSG_GET_TIME_ALIGN_SHIFT_INDEX_RANGE = msquantlibPINVOKE.QuantlibErrs_MSG_GET_TIME_ALIGN_SHIFT_INDEX_RANGE_get();
  public readonly static int MSG_INVALID_METHOD_FOR_AVERAGE_PROTOCOL = msquantlibPINVOKE.QuantlibErrs_MSG_INVALID_METHOD_FOR_AVERAGE_PROTOCOL_get();
  public readonly static int MSG_NO_PEPTIDES_TO_QUANTITATE = msquantlibPINVOKE.QuantlibErrs_MSG_NO_PEPTIDES_TO_QUANTITATE_get();
  public readonly static int MSG_MISSING_ACCESSION_FOR_NORMALISATION = msquantlibPINVOKE.QuantlibErrs_MSG_MISSING_ACCESSION_FOR_NORMALISATION_get();
  public readonly static int MSG_NORMALISATION_ACCESSION_DBINDEX = msquantlibPINVOKE.QuantlibErrs_MSG_NORMALISATION_ACCESSION_DBINDEX_get();
  public readonly static int MSG_NORMALISATION_NO_PEPTIDES_FOUND = msquantlibPINVOKE.QuantlibErrs_MSG_NORMALISATION_NO_PEPTIDES_FOUND_get();
  public readonly static int MSG_MISSING_SCANS_LINE_IN_RESFILE = msquantlibPINVOKE.QuantlibErrs_MSG_MISSING_SCANS_LINE_IN_RESFILE_get();
  public readonly static int MSG_MISSING_ANY_SCANS_LINE_IN_RESFILE = msquantlibPINVOKE.QuantlibErrs_MSG_MISSING_ANY_SCANS_LINE_IN_RESFILE_get();
  public readonly static int MSG_PARSE_SCANS_LINE_FAILED = msquantlibPINVOKE.QuantlibErrs_MSG_PARSE_SCANS_LINE_FAILED_get();
  public readonly static int MSG_INVALID_QUERY_NUMBER = msquantlibPINVOKE.QuantlibErrs_MSG_INVALID_QUERY_NUMBER_get();
  public readonly static int MSG_AVERAGE_PROTOCOL_INVALID_REF_ACC = msquantlibPINVOKE.QuantlibErrs_MSG_AVERAGE_PROTOCOL_INVALID_REF_ACC_get();
  public readonly static int MSG_TEMP_ERROR_CALL_CODE_NOT_UNUSED = msquantlibPINVOKE.QuantlibErrs_MSG_TEMP_ERROR_CALL_CODE_NOT_UNUSED_get();
  public readonly static int MSG_FAIL_TO_ADD_INVALID_SUBPROJECT = msquantlibPINVOKE.QuantlibErrs_MSG_FAIL_TO_ADD_INVALID_SUBPROJECT_get();
  public readonly static int MSG_INVALID_XIC_INDEX = msquantlibPINVOKE.QuantlibErrs_MSG_INVALID_XIC_INDEX_get();
  public readonly static int MSG_ONLYONE_SATELLITE = msquantlibPINVOKE.QuantlibErrs_MSG_ONLYONE_SATELLITE_get();
  public readonly static int MSG_UNMODIFIED_NOTALLOWED = msquantlibPINVOKE.QuantlibErrs_MSG_UNMODIFIED_NOTALLOWED_get();
  public readonly static int MSG_ELEMENT_NOT_FOUND = msquantlibPINVOKE.QuantlibErrs_MSG_ELEMENT_NOT_FOUND_get();
  public readonly static int MSG_LOCALDEF_SATELLITES_DIFF_POS = msquantlibPINVOKE.QuantlibErrs_MSG_LOCALDEF_SATELLITES_DIFF_POS_get();
  public readonly static int MSG_SATELLITE_NO_PROTEIN_TERM_MODS = msquantlibPINVOKE.QuantlibErrs_MSG_SATELLITE_NO_PROTEIN_TERM_MODS_get();
  public readonly static int MSG_NO_INTEGRATION_SOURCE_SCANS = msquantlibPINVOKE.QuantlibErrs_MSG_NO_INTEGRATION_SOURCE_SCANS_get();
  public readonly static int MSG_RETENTION_TIME_ALIGN_FAIL_MATCH = msquantlibPINVOKE.QuantlibErrs_MSG_RETENTION_TIME_ALIGN_FAIL_MATCH_get();
  public readonly static int MSG_RETENTION_TIME_PAD_FAILURE = msquantlibPINVOKE.QuantlibErrs_MSG_RETENTION_TIME_PAD_FAILURE_get();
  public readonly static int MSG_TIME_ALIGN_ZERO_SLICE = msquantlibPINVOKE.QuantlibErrs_MSG_TIME_ALIGN_ZERO_SLICE_get();
  public readonly static int MSG_UNABLE_TO_USE_META_DATA = msquantlibPINVOKE.QuantlibErrs_MSG_UNABLE_TO_USE_META_DATA_get();
  public readonly static int MSG_ERROR_SETTING_META_DATA = msquantlibPINVOKE.QuantlibErrs_MSG_ERROR_SETTING_META_DATA_get();
  public readonly static int MSG_FAILED_TO_CREATE_LOG_FILE = msquantlibPINVOKE.QuantlibErrs_MSG_FAILED_TO_CREATE_LOG_FILE_get();
  public readonly static int MSG_REPLICATE_TWO_COMPONENTS_SAME_FILE = msquantlibPINVOKE.QuantlibErrs_MSG_REPLICATE_TWO_COMPONENTS_SAME_FILE_get();
  public readonly static int MSG_REPLICATE_FILE_INDEX_RANGE = msquantlibPINVOKE.QuantlibErrs_MSG_REPLICATE_FILE_INDEX_RANGE_get();
  /// <summary>
  /// Last of the codes. The block has no count or sentinel field, so code that walks every value
  /// must list the fields itself or reflect over the public static int fields.
  /// </summary>
  public readonly static int MSG_GET_RT_OFFSET_FOR_DIFF_FRACTIONS = msquantlibPINVOKE.QuantlibErrs_MSG_GET_RT_OFFSET_FOR_DIFF_FRACTIONS_get();
}

}
