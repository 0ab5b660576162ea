// Stand-in for the native quantitation library: the entry points SWIG's msquantlibPINVOKE class
// declares, answered by the objects in Native.cs instead of the native DLL.
namespace quasanix.msquantlib {

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using quasanix.msquantlib.native;

/// <summary>
/// Every entry point here is an ordinary managed method that creates or looks up the objects of
/// Native.cs through Handles. SWIG's generated class instead declares these entry points as
/// DllImport calls into the native library and registers exception and string helper callbacks with
/// it. Nothing native is loaded by this class.
/// </summary>
internal class msquantlibPINVOKE {

  /// <summary>
  /// An exception the native side raised during a call, kept until the wrapper rethrows it.
  /// </summary>
  public class SWIGPendingException {
    [ThreadStatic]
    private static Exception pendingException = null;
    private static int numExceptionsPending = 0;

    public static bool Pending {
      get {
        bool pending = false;
        if (numExceptionsPending > 0)
          if (pendingException != null)
            pending = true;
        return pending;
      }
    }

    public static void Set(Exception e) {
      if (pendingException != null)
        throw new ApplicationException("FATAL: An earlier pending exception from unmanaged code is missing and thus not thrown (" + pendingException.ToString() + ")", e);
      pendingException = e;
      lock(typeof(msquantlibPINVOKE)) {
        numExceptionsPending++;
      }
    }

    public static Exception Retrieve() {
      Exception e = null;
      if (numExceptionsPending > 0) {
        if (pendingException != null) {
          e = pendingException;
          pendingException = null;
          lock(typeof(msquantlibPINVOKE)) {
            numExceptionsPending--;
          }
        }
      }
      return e;
    }
  }

  /// <summary>
  /// A null argument where the library takes a reference: the call does nothing and the wrapper
  /// throws ArgumentNullException.
  /// </summary>
  private static bool IsNull(object arg, string what) {
    if (arg != null)
      return false;
    // The parameter name and the message both come from what. For example, IsNull(null,
    // "settings") gives ParamName "settings" and the message "settings is null". SWIG's own null
    // checks pass no parameter name, only a message such as "null string" or "QuantlibManager &
    // type is null".
    SWIGPendingException.Set(new ArgumentNullException(what, what + " is null"));
    return true;
  }

  private static bool Raise(Exception e) {
    if (e == null)
      return false;
    // The pending exception is set inside the managed call itself, not by native code through
    // SWIG's callback. The wrappers that test Pending after the call still find it and rethrow it.
    // A caller must therefore return a harmless default at once after a true result, as the vector
    // accessors do with 0, null or no change.
    SWIGPendingException.Set(e);
    return true;
  }

  internal static int SWIG_CSHARP_NO_WSTRING_HELPER_get() { return 1; }

  // QuantlibErrs

  internal static IntPtr new_QuantlibErrs() { return Handles.Add(new ErrorList()); }
  internal static void delete_QuantlibErrs(HandleRef jarg1) { Handles.Delete(jarg1); }
  internal static int QuantlibErrs_getNumberOfErrors(HandleRef jarg1) { return Handles.Use<ErrorList>(jarg1).Count; }
  internal static int QuantlibErrs_getErrorSeverity__SWIG_0(HandleRef jarg1, int num) { return Handles.Use<ErrorList>(jarg1).SeverityOf(num); }
  internal static int QuantlibErrs_getErrorSeverity__SWIG_1(HandleRef jarg1) { ErrorList e = Handles.Use<ErrorList>(jarg1); return e.SeverityOf(e.Count); }
  internal static void QuantlibErrs_clearAllErrors(HandleRef jarg1) { Handles.Use<ErrorList>(jarg1).Clear(); }
  internal static int QuantlibErrs_getErrorNumber__SWIG_0(HandleRef jarg1, int num) { return Handles.Use<ErrorList>(jarg1).Code(num); }
  internal static int QuantlibErrs_getErrorNumber__SWIG_1(HandleRef jarg1) { ErrorList e = Handles.Use<ErrorList>(jarg1); return e.Code(e.Count); }
  internal static int QuantlibErrs_getLastError(HandleRef jarg1) { ErrorList e = Handles.Use<ErrorList>(jarg1); return e.Code(e.Count); }
  internal static string QuantlibErrs_getErrorString(HandleRef jarg1, int num) { return Handles.Use<ErrorList>(jarg1).Text(num); }
  internal static string QuantlibErrs_getLastErrorString(HandleRef jarg1) { ErrorList e = Handles.Use<ErrorList>(jarg1); return e.Text(e.Count); }
  internal static bool QuantlibErrs_getCombineRepeats(HandleRef jarg1) { return Handles.Use<ErrorList>(jarg1).CombineRepeats; }
  internal static void QuantlibErrs_setCombineRepeats(HandleRef jarg1, bool flag) { Handles.Use<ErrorList>(jarg1).CombineRepeats = flag; }
  internal static bool QuantlibErrs_isValid(HandleRef jarg1) { return Handles.Use<ErrorList>(jarg1).IsValid; }
  /// <summary>
  /// Every code other than MSG_NO_ERROR is given error severity (3), so a code the library rates as
  /// a warning also reads as an error here. The handle is looked up only so that a null or deleted
  /// pointer still throws.
  /// </summary>
  internal static int QuantlibErrs_getErrorCodeSeverity(HandleRef jarg1, int ec) { Handles.Use<ErrorList>(jarg1); return ErrorList.CodeSeverity(ec); }
  internal static IntPtr QuantlibErrs_logger(HandleRef jarg1) { return Handles.Use<ErrorList>(jarg1).LoggerPtr; }

  internal static int QuantlibErrs_MSG_NO_ERROR_get() { return (int)Msg.MSG_NO_ERROR; }
  internal static int QuantlibErrs_MSG_NOMEM_get() { return (int)Msg.MSG_NOMEM; }
  internal static int QuantlibErrs_MSG_NOSUCHFILE_get() { return (int)Msg.MSG_NOSUCHFILE; }
  internal static int QuantlibErrs_MSG_OPEN_PROJECT_FILE_FAIL_get() { return (int)Msg.MSG_OPEN_PROJECT_FILE_FAIL; }
  internal static int QuantlibErrs_MSG_NOROVERPROJECT_get() { return (int)Msg.MSG_NOROVERPROJECT; }
  internal static int QuantlibErrs_MSG_INVALIDSEARCHRESULTINDEX_get() { return (int)Msg.MSG_INVALIDSEARCHRESULTINDEX; }
  internal static int QuantlibErrs_MSG_NODISTILLERDATA_get() { return (int)Msg.MSG_NODISTILLERDATA; }
  internal static int QuantlibErrs_MSG_NORESFILE_get() { return (int)Msg.MSG_NORESFILE; }
  internal static int QuantlibErrs_MSG_INVALIDRESFILE_get() { return (int)Msg.MSG_INVALIDRESFILE; }
  internal static int QuantlibErrs_MSG_NO_PEPTIDESUMMARY_get() { return (int)Msg.MSG_NO_PEPTIDESUMMARY; }
  internal static int QuantlibErrs_MSG_FILE_NOT_FOUND_get() { return (int)Msg.MSG_FILE_NOT_FOUND; }
  internal static int QuantlibErrs_MSG_PROJECT_MISSING_COMPONENT_get() { return (int)Msg.MSG_PROJECT_MISSING_COMPONENT; }
  internal static int QuantlibErrs_MSG_RESULT_NO_QUANTITATION_DATA_get() { return (int)Msg.MSG_RESULT_NO_QUANTITATION_DATA; }
  internal static int QuantlibErrs_MSG_DISTILLER_DATA_LOAD_FAILED_get() { return (int)Msg.MSG_DISTILLER_DATA_LOAD_FAILED; }
  internal static int QuantlibErrs_MSG_DISTILLER_DATA_SAVE_FAILED_get() { return (int)Msg.MSG_DISTILLER_DATA_SAVE_FAILED; }
  internal static int QuantlibErrs_MSG_UNABLE_TO_GENERATE_TEMP_FILENAMES_get() { return (int)Msg.MSG_UNABLE_TO_GENERATE_TEMP_FILENAMES; }
  internal static int QuantlibErrs_MSG_FAILED_TO_LOAD_QUANTITATION_DATA_get() { return (int)Msg.MSG_FAILED_TO_LOAD_QUANTITATION_DATA; }
  internal static int QuantlibErrs_MSG_GROUP_PEPTIDES_FAILED_get() { return (int)Msg.MSG_GROUP_PEPTIDES_FAILED; }
  internal static int QuantlibErrs_MSG_MS1_QUANTITATION_CREATION_FAILED_get() { return (int)Msg.MSG_MS1_QUANTITATION_CREATION_FAILED; }
  internal static int QuantlibErrs_MSG_ONLY_ONE_RAW_FILE_FOR_THIS_PRJ_TYPE_get() { return (int)Msg.MSG_ONLY_ONE_RAW_FILE_FOR_THIS_PRJ_TYPE; }
  internal static int QuantlibErrs_MSG_DUPLICATE_FILENAME_get() { return (int)Msg.MSG_DUPLICATE_FILENAME; }
  internal static int QuantlibErrs_MSG_UNRECOGNISED_DATASOURCE_FORMAT_get() { return (int)Msg.MSG_UNRECOGNISED_DATASOURCE_FORMAT; }
  internal static int QuantlibErrs_MSG_NO_RESULT_FILES_SPECIFIED_get() { return (int)Msg.MSG_NO_RESULT_FILES_SPECIFIED; }
  internal static int QuantlibErrs_MSG_MSPARSER_FATAL_ERROR_get() { return (int)Msg.MSG_MSPARSER_FATAL_ERROR; }
  internal static int QuantlibErrs_MSG_NO_PROTEIN_HITS_get() { return (int)Msg.MSG_NO_PROTEIN_HITS; }
  internal static int QuantlibErrs_MSG_FAILED_TO_LOAD_QUANTITATION_METHOD_get() { return (int)Msg.MSG_FAILED_TO_LOAD_QUANTITATION_METHOD; }
  internal static int QuantlibErrs_MSG_FAILED_TO_LOAD_MDRO_OPTIONS_FILE_get() { return (int)Msg.MSG_FAILED_TO_LOAD_MDRO_OPTIONS_FILE; }
  internal static int QuantlibErrs_MSG_PROCOPTS_NOT_SET_get() { return (int)Msg.MSG_PROCOPTS_NOT_SET; }
  internal static int QuantlibErrs_MSG_MDRO_EXCEPTION_NO_FILENAME_get() { return (int)Msg.MSG_MDRO_EXCEPTION_NO_FILENAME; }
  internal static int QuantlibErrs_MSG_RESULT_OPTIONS_NOT_SET_get() { return (int)Msg.MSG_RESULT_OPTIONS_NOT_SET; }
  internal static int QuantlibErrs_MSG_FAILED_TO_LOAD_RAW_FILE_get() { return (int)Msg.MSG_FAILED_TO_LOAD_RAW_FILE; }
  internal static int QuantlibErrs_MSG_FAILED_TO_LOAD_PEAK_LIST_FILE_get() { return (int)Msg.MSG_FAILED_TO_LOAD_PEAK_LIST_FILE; }
  internal static int QuantlibErrs_MSG_MODFILE_NOT_FOUND_get() { return (int)Msg.MSG_MODFILE_NOT_FOUND; }
  internal static int QuantlibErrs_MSG_INVALID_HIT_RANGE_get() { return (int)Msg.MSG_INVALID_HIT_RANGE; }
  internal static int QuantlibErrs_MSG_INVALID_HIT_NUMBER_get() { return (int)Msg.MSG_INVALID_HIT_NUMBER; }
  internal static int QuantlibErrs_MSG_QUANTTOOLBOX_NOT_LICENSED_get() { return (int)Msg.MSG_QUANTTOOLBOX_NOT_LICENSED; }
  internal static int QuantlibErrs_MSG_FAILED_TO_SAVE_QUANT_CDB_FILES_get() { return (int)Msg.MSG_FAILED_TO_SAVE_QUANT_CDB_FILES; }
  internal static int QuantlibErrs_MSG_FAILED_TO_SAVE_QUANT_XML_FILE_get() { return (int)Msg.MSG_FAILED_TO_SAVE_QUANT_XML_FILE; }
  internal static int QuantlibErrs_MSG_MISSING_SCHEMA_FILE_get() { return (int)Msg.MSG_MISSING_SCHEMA_FILE; }
  internal static int QuantlibErrs_MSG_INVALID_LICENCE_CALL_get() { return (int)Msg.MSG_INVALID_LICENCE_CALL; }
  internal static int QuantlibErrs_MSG_MDRO_EXCEPTION_get() { return (int)Msg.MSG_MDRO_EXCEPTION; }
  internal static int QuantlibErrs_MSG_NON_STD_ELEMENT_100_PERC_MONO_get() { return (int)Msg.MSG_NON_STD_ELEMENT_100_PERC_MONO; }
  internal static int QuantlibErrs_MSG_NON_STD_ELEMENT_NOT_IN_UNIMOD_get() { return (int)Msg.MSG_NON_STD_ELEMENT_NOT_IN_UNIMOD; }
  internal static int QuantlibErrs_MSG_CANT_LOCATE_HEAVY_COMPONENT_get() { return (int)Msg.MSG_CANT_LOCATE_HEAVY_COMPONENT; }
  internal static int QuantlibErrs_MSG_INVALID_CORRECTIONS_COMBO_get() { return (int)Msg.MSG_INVALID_CORRECTIONS_COMBO; }
  internal static int QuantlibErrs_MSG_MISSING_M_OVER_Z_FOR_AB_CERTIFICATE_get() { return (int)Msg.MSG_MISSING_M_OVER_Z_FOR_AB_CERTIFICATE; }
  internal static int QuantlibErrs_MSG_EXPECTING_AB_CERTIFICATE_CORRECTION_get() { return (int)Msg.MSG_EXPECTING_AB_CERTIFICATE_CORRECTION; }
  internal static int QuantlibErrs_MSG_AB_CERTIFICATE_COL_TOTAL_ERROR_get() { return (int)Msg.MSG_AB_CERTIFICATE_COL_TOTAL_ERROR; }
  internal static int QuantlibErrs_MSG_FAILED_TO_GET_MASS_OF_ELEMENT_get() { return (int)Msg.MSG_FAILED_TO_GET_MASS_OF_ELEMENT; }
  internal static int QuantlibErrs_MSG_FAILED_TO_GET_FULL_NAME_OF_ELEMENT_get() { return (int)Msg.MSG_FAILED_TO_GET_FULL_NAME_OF_ELEMENT; }
  internal static int QuantlibErrs_MSG_FAILED_TO_FIND_AA_IN_UNIMOD_get() { return (int)Msg.MSG_FAILED_TO_FIND_AA_IN_UNIMOD; }
  internal static int QuantlibErrs_MSG_FAILED_TO_SET_HEADER_OPTS_FOR_XML_get() { return (int)Msg.MSG_FAILED_TO_SET_HEADER_OPTS_FOR_XML; }
  internal static int QuantlibErrs_MSG_FAILED_TO_GET_MDRO_HEADER_get() { return (int)Msg.MSG_FAILED_TO_GET_MDRO_HEADER; }
  internal static int QuantlibErrs_MSG_MDRO_FAIL_LOAD_STREAM_get() { return (int)Msg.MSG_MDRO_FAIL_LOAD_STREAM; }
  internal static int QuantlibErrs_MSG_MDRO_FAIL_LOAD_PROCESSING_OPTIONS_get() { return (int)Msg.MSG_MDRO_FAIL_LOAD_PROCESSING_OPTIONS; }
  internal static int QuantlibErrs_MSG_EMPTY_QUANT_RESULTS_FILENAMES_get() { return (int)Msg.MSG_EMPTY_QUANT_RESULTS_FILENAMES; }
  internal static int QuantlibErrs_MSG_MISSING_QUANT_RESULTS_CDB_FILE_get() { return (int)Msg.MSG_MISSING_QUANT_RESULTS_CDB_FILE; }
  internal static int QuantlibErrs_MSG_MISSING_QUANT_RESULTS_CACHE_FILE_get() { return (int)Msg.MSG_MISSING_QUANT_RESULTS_CACHE_FILE; }
  internal static int QuantlibErrs_MSG_FAIL_DELETE_FILE_get() { return (int)Msg.MSG_FAIL_DELETE_FILE; }
  internal static int QuantlibErrs_MSG_FAILED_TO_GET_TASK_ID_get() { return (int)Msg.MSG_FAILED_TO_GET_TASK_ID; }
  internal static int QuantlibErrs_MSG_FAILED_TO_CREATE_DIRECTORY_get() { return (int)Msg.MSG_FAILED_TO_CREATE_DIRECTORY; }
  internal static int QuantlibErrs_MSG_FAILED_TO_DELETE_FILE_get() { return (int)Msg.MSG_FAILED_TO_DELETE_FILE; }
  internal static int QuantlibErrs_MSG_FAILED_TO_EXTRACT_RESFILE_get() { return (int)Msg.MSG_FAILED_TO_EXTRACT_RESFILE; }
  internal static int QuantlibErrs_MSG_FAILED_TO_LOAD_RESFILE_get() { return (int)Msg.MSG_FAILED_TO_LOAD_RESFILE; }
  internal static int QuantlibErrs_MSG_FAILED_TO_EXTRACT_PEPSUM_CACHE_get() { return (int)Msg.MSG_FAILED_TO_EXTRACT_PEPSUM_CACHE; }
  internal static int QuantlibErrs_MSG_FAILED_TO_CREATE_PEPSUM_get() { return (int)Msg.MSG_FAILED_TO_CREATE_PEPSUM; }
  internal static int QuantlibErrs_MSG_NO_MSMS_IN_PEPSUM_get() { return (int)Msg.MSG_NO_MSMS_IN_PEPSUM; }
  internal static int QuantlibErrs_MSG_NO_QUANTITATION_DATA_TO_EXPORT_get() { return (int)Msg.MSG_NO_QUANTITATION_DATA_TO_EXPORT; }
  internal static int QuantlibErrs_MSG_RAW_FILE_DOES_NOT_EXIST_get() { return (int)Msg.MSG_RAW_FILE_DOES_NOT_EXIST; }
  internal static int QuantlibErrs_MSG_SEARCH_RESULT_NO_HITS_get() { return (int)Msg.MSG_SEARCH_RESULT_NO_HITS; }
  internal static int QuantlibErrs_MSG_UNIMOD_SECTION_NOT_LOADED_get() { return (int)Msg.MSG_UNIMOD_SECTION_NOT_LOADED; }
  internal static int QuantlibErrs_MSG_QUANT_METHOD_NOT_LOADED_get() { return (int)Msg.MSG_QUANT_METHOD_NOT_LOADED; }
  internal static int QuantlibErrs_MSG_DDS_NOT_LOADED_get() { return (int)Msg.MSG_DDS_NOT_LOADED; }
  internal static int QuantlibErrs_MSG_INDEX_OUT_OF_RANGE_FOR_RAW_FILE_get() { return (int)Msg.MSG_INDEX_OUT_OF_RANGE_FOR_RAW_FILE; }
  internal static int QuantlibErrs_MSG_OPEN_NON_EXISTANT_COLLECTION_get() { return (int)Msg.MSG_OPEN_NON_EXISTANT_COLLECTION; }
  internal static int QuantlibErrs_MSG_OPEN_EMPTY_COLLECTION_get() { return (int)Msg.MSG_OPEN_EMPTY_COLLECTION; }
  internal static int QuantlibErrs_MSG_EMPTY_OBJECT_IN_COLLECTION_get() { return (int)Msg.MSG_EMPTY_OBJECT_IN_COLLECTION; }
  internal static int QuantlibErrs_MSG_PROGRESS_SUB_TASK_MISSING_get() { return (int)Msg.MSG_PROGRESS_SUB_TASK_MISSING; }
  internal static int QuantlibErrs_MSG_PROGRESS_SUB_TASK_NOT_100_PERCENT_get() { return (int)Msg.MSG_PROGRESS_SUB_TASK_NOT_100_PERCENT; }
  internal static int QuantlibErrs_MSG_INVALID_PROTEIN_HIT_REQUEST_get() { return (int)Msg.MSG_INVALID_PROTEIN_HIT_REQUEST; }
  internal static int QuantlibErrs_MSG_NO_STREAM_ID_FOR_PEPSUM_CDB_get() { return (int)Msg.MSG_NO_STREAM_ID_FOR_PEPSUM_CDB; }
  internal static int QuantlibErrs_MSG_FAIL_OPEN_PEAK_LIST_COLLECTION_get() { return (int)Msg.MSG_FAIL_OPEN_PEAK_LIST_COLLECTION; }
  internal static int QuantlibErrs_MSG_MDRO_FAIL_ACQUIRE_CONTROL_get() { return (int)Msg.MSG_MDRO_FAIL_ACQUIRE_CONTROL; }
  internal static int QuantlibErrs_MSG_MDRO_FAIL_RELEASE_CONTROL_get() { return (int)Msg.MSG_MDRO_FAIL_RELEASE_CONTROL; }
  internal static int QuantlibErrs_MSG_SAVE_PROJECT_FILE_FAIL_get() { return (int)Msg.MSG_SAVE_PROJECT_FILE_FAIL; }
  internal static int QuantlibErrs_MSG_MDRO_FAIL_OPEN_STREAM_get() { return (int)Msg.MSG_MDRO_FAIL_OPEN_STREAM; }
  internal static int QuantlibErrs_MSG_MDRO_FAIL_DELETE_STREAM_get() { return (int)Msg.MSG_MDRO_FAIL_DELETE_STREAM; }
  internal static int QuantlibErrs_MSG_NO_PROTEINS_TO_QUANTITATE_get() { return (int)Msg.MSG_NO_PROTEINS_TO_QUANTITATE; }
  internal static int QuantlibErrs_MSG_INVALID_ACCESSION_get() { return (int)Msg.MSG_INVALID_ACCESSION; }
  internal static int QuantlibErrs_MSG_NO_VALID_ACCESSIONS_get() { return (int)Msg.MSG_NO_VALID_ACCESSIONS; }
  internal static int QuantlibErrs_MSG_NO_DATA_SOURCE_COLLECTION_get() { return (int)Msg.MSG_NO_DATA_SOURCE_COLLECTION; }
  internal static int QuantlibErrs_MSG_NULL_PTR_FOR_SURVEY_SCAN_PEAK_LIST_get() { return (int)Msg.MSG_NULL_PTR_FOR_SURVEY_SCAN_PEAK_LIST; }
  internal static int QuantlibErrs_MSG_SEARCH_RESULTS_FILE_NOT_FOUND_get() { return (int)Msg.MSG_SEARCH_RESULTS_FILE_NOT_FOUND; }
  internal static int QuantlibErrs_MSG_SURVEY_SCAN_PK_LIST_COL_COUNT_GT_1_get() { return (int)Msg.MSG_SURVEY_SCAN_PK_LIST_COL_COUNT_GT_1; }
  internal static int QuantlibErrs_MSG_QUANT_METHOD_HELPER_NOT_INITIALISED_get() { return (int)Msg.MSG_QUANT_METHOD_HELPER_NOT_INITIALISED; }
  internal static int QuantlibErrs_MSG_PROTOCOL_NOT_SUPPORTED_get() { return (int)Msg.MSG_PROTOCOL_NOT_SUPPORTED; }
  internal static int QuantlibErrs_MSG_QUANT_METHOD_MISSING_PROTOCOL_get() { return (int)Msg.MSG_QUANT_METHOD_MISSING_PROTOCOL; }
  internal static int QuantlibErrs_MSG_MISSING_RETENTION_TIMES_get() { return (int)Msg.MSG_MISSING_RETENTION_TIMES; }
  internal static int QuantlibErrs_MSG_MULTIPLE_RETENTION_TIMES_get() { return (int)Msg.MSG_MULTIPLE_RETENTION_TIMES; }
  internal static int QuantlibErrs_MSG_EVEN_NUM_FOR_GAUSSIAN_KERNEL_WIDTH_get() { return (int)Msg.MSG_EVEN_NUM_FOR_GAUSSIAN_KERNEL_WIDTH; }
  internal static int QuantlibErrs_MSG_NOT_ENOUGH_KNOTS_get() { return (int)Msg.MSG_NOT_ENOUGH_KNOTS; }
  internal static int QuantlibErrs_MSG_INCONSISTENT_SIZES_IN_TIME_ALIGN_get() { return (int)Msg.MSG_INCONSISTENT_SIZES_IN_TIME_ALIGN; }
  internal static int QuantlibErrs_MSG_KNOTS_AND_GUESS_SIZE_IN_TIME_ALIGN_get() { return (int)Msg.MSG_KNOTS_AND_GUESS_SIZE_IN_TIME_ALIGN; }
  internal static int QuantlibErrs_MSG_DIFF_VECTOR_SIZES_IN_TIME_ALIGN_get() { return (int)Msg.MSG_DIFF_VECTOR_SIZES_IN_TIME_ALIGN; }
  internal static int QuantlibErrs_MSG_ALGLIB_EXCEPTION_get() { return (int)Msg.MSG_ALGLIB_EXCEPTION; }
  internal static int QuantlibErrs_MSG_LEVENBERG_MARQUARDT_FAILED_get() { return (int)Msg.MSG_LEVENBERG_MARQUARDT_FAILED; }
  internal static int QuantlibErrs_MSG_LABEL_FREE_OPTIMISE_PRJ_COUNT_get() { return (int)Msg.MSG_LABEL_FREE_OPTIMISE_PRJ_COUNT; }
  internal static int QuantlibErrs_MSG_INTERPOLATION_ERROR_get() { return (int)Msg.MSG_INTERPOLATION_ERROR; }
  internal static int QuantlibErrs_MSG_UNEXPECTED_RECALC_STATE_get() { return (int)Msg.MSG_UNEXPECTED_RECALC_STATE; }
  internal static int QuantlibErrs_MSG_INVALID_NUM_DATA_ENTRIES_get() { return (int)Msg.MSG_INVALID_NUM_DATA_ENTRIES; }
  internal static int QuantlibErrs_MSG_CHANGE_SCAN_COL_INVALID_SCAN_TYPE_get() { return (int)Msg.MSG_CHANGE_SCAN_COL_INVALID_SCAN_TYPE; }
  internal static int QuantlibErrs_MSG_CHANGE_SCAN_COL_NULL_POINTER_get() { return (int)Msg.MSG_CHANGE_SCAN_COL_NULL_POINTER; }
  internal static int QuantlibErrs_MSG_REPLICATE_INCORRECT_NUM_COMPONENTS_get() { return (int)Msg.MSG_REPLICATE_INCORRECT_NUM_COMPONENTS; }
  internal static int QuantlibErrs_MSG_REPLICATE_METHOD_MISSING_FILE_ID_get() { return (int)Msg.MSG_REPLICATE_METHOD_MISSING_FILE_ID; }
  internal static int QuantlibErrs_MSG_REPLICATE_CANNOT_FIND_COMPONENT_get() { return (int)Msg.MSG_REPLICATE_CANNOT_FIND_COMPONENT; }
  internal static int QuantlibErrs_MSG_SETTING_XIC_VALUE_OUT_OF_RANGE_get() { return (int)Msg.MSG_SETTING_XIC_VALUE_OUT_OF_RANGE; }
  internal static int QuantlibErrs_MSG_XIC_REGION_END_BEFORE_START_get() { return (int)Msg.MSG_XIC_REGION_END_BEFORE_START; }
  internal static int QuantlibErrs_MSG_MISSING_REGION_START_END_get() { return (int)Msg.MSG_MISSING_REGION_START_END; }
  internal static int QuantlibErrs_MSG_RT_TO_SCAN_NUM_MAPPER_NOT_LOADED_get() { return (int)Msg.MSG_RT_TO_SCAN_NUM_MAPPER_NOT_LOADED; }
  internal static int QuantlibErrs_MSG_INVALID_PROJECT_SIBLING_ID_get() { return (int)Msg.MSG_INVALID_PROJECT_SIBLING_ID; }
  internal static int QuantlibErrs_MSG_MISSING_TITLE_LINE_IN_RESFILE_get() { return (int)Msg.MSG_MISSING_TITLE_LINE_IN_RESFILE; }
  internal static int QuantlibErrs_MSG_MISSING_COLON_IN_RESFILE_TITLE_LINE_get() { return (int)Msg.MSG_MISSING_COLON_IN_RESFILE_TITLE_LINE; }
  internal static int QuantlibErrs_MSG_GET_TIME_ALIGN_SHIFT_INDEX_RANGE_get() { return (int)Msg.MSG_GET_TIME_ALIGN_SHIFT_INDEX_RANGE; }
  internal static int QuantlibErrs_MSG_INVALID_METHOD_FOR_AVERAGE_PROTOCOL_get() { return (int)Msg.MSG_INVALID_METHOD_FOR_AVERAGE_PROTOCOL; }
  internal static int QuantlibErrs_MSG_NO_PEPTIDES_TO_QUANTITATE_get() { return (int)Msg.MSG_NO_PEPTIDES_TO_QUANTITATE; }
  internal static int QuantlibErrs_MSG_MISSING_ACCESSION_FOR_NORMALISATION_get() { return (int)Msg.MSG_MISSING_ACCESSION_FOR_NORMALISATION; }
  internal static int QuantlibErrs_MSG_NORMALISATION_ACCESSION_DBINDEX_get() { return (int)Msg.MSG_NORMALISATION_ACCESSION_DBINDEX; }
  internal static int QuantlibErrs_MSG_NORMALISATION_NO_PEPTIDES_FOUND_get() { return (int)Msg.MSG_NORMALISATION_NO_PEPTIDES_FOUND; }
  internal static int QuantlibErrs_MSG_MISSING_SCANS_LINE_IN_RESFILE_get() { return (int)Msg.MSG_MISSING_SCANS_LINE_IN_RESFILE; }
  internal static int QuantlibErrs_MSG_MISSING_ANY_SCANS_LINE_IN_RESFILE_get() { return (int)Msg.MSG_MISSING_ANY_SCANS_LINE_IN_RESFILE; }
  internal static int QuantlibErrs_MSG_PARSE_SCANS_LINE_FAILED_get() { return (int)Msg.MSG_PARSE_SCANS_LINE_FAILED; }
  internal static int QuantlibErrs_MSG_INVALID_QUERY_NUMBER_get() { return (int)Msg.MSG_INVALID_QUERY_NUMBER; }
  internal static int QuantlibErrs_MSG_AVERAGE_PROTOCOL_INVALID_REF_ACC_get() { return (int)Msg.MSG_AVERAGE_PROTOCOL_INVALID_REF_ACC; }
  internal static int QuantlibErrs_MSG_TEMP_ERROR_CALL_CODE_NOT_UNUSED_get() { return (int)Msg.MSG_TEMP_ERROR_CALL_CODE_NOT_UNUSED; }
  internal static int QuantlibErrs_MSG_FAIL_TO_ADD_INVALID_SUBPROJECT_get() { return (int)Msg.MSG_FAIL_TO_ADD_INVALID_SUBPROJECT; }
  internal static int QuantlibErrs_MSG_INVALID_XIC_INDEX_get() { return (int)Msg.MSG_INVALID_XIC_INDEX; }
  internal static int QuantlibErrs_MSG_ONLYONE_SATELLITE_get() { return (int)Msg.MSG_ONLYONE_SATELLITE; }
  internal static int QuantlibErrs_MSG_UNMODIFIED_NOTALLOWED_get() { return (int)Msg.MSG_UNMODIFIED_NOTALLOWED; }
  internal static int QuantlibErrs_MSG_ELEMENT_NOT_FOUND_get() { return (int)Msg.MSG_ELEMENT_NOT_FOUND; }
  internal static int QuantlibErrs_MSG_LOCALDEF_SATELLITES_DIFF_POS_get() { return (int)Msg.MSG_LOCALDEF_SATELLITES_DIFF_POS; }
  internal static int QuantlibErrs_MSG_SATELLITE_NO_PROTEIN_TERM_MODS_get() { return (int)Msg.MSG_SATELLITE_NO_PROTEIN_TERM_MODS; }
  internal static int QuantlibErrs_MSG_NO_INTEGRATION_SOURCE_SCANS_get() { return (int)Msg.MSG_NO_INTEGRATION_SOURCE_SCANS; }
  internal static int QuantlibErrs_MSG_RETENTION_TIME_ALIGN_FAIL_MATCH_get() { return (int)Msg.MSG_RETENTION_TIME_ALIGN_FAIL_MATCH; }
  internal static int QuantlibErrs_MSG_RETENTION_TIME_PAD_FAILURE_get() { return (int)Msg.MSG_RETENTION_TIME_PAD_FAILURE; }
  internal static int QuantlibErrs_MSG_TIME_ALIGN_ZERO_SLICE_get() { return (int)Msg.MSG_TIME_ALIGN_ZERO_SLICE; }
  internal static int QuantlibErrs_MSG_UNABLE_TO_USE_META_DATA_get() { return (int)Msg.MSG_UNABLE_TO_USE_META_DATA; }
  internal static int QuantlibErrs_MSG_ERROR_SETTING_META_DATA_get() { return (int)Msg.MSG_ERROR_SETTING_META_DATA; }
  internal static int QuantlibErrs_MSG_FAILED_TO_CREATE_LOG_FILE_get() { return (int)Msg.MSG_FAILED_TO_CREATE_LOG_FILE; }
  internal static int QuantlibErrs_MSG_REPLICATE_TWO_COMPONENTS_SAME_FILE_get() { return (int)Msg.MSG_REPLICATE_TWO_COMPONENTS_SAME_FILE; }
  internal static int QuantlibErrs_MSG_REPLICATE_FILE_INDEX_RANGE_get() { return (int)Msg.MSG_REPLICATE_FILE_INDEX_RANGE; }
  internal static int QuantlibErrs_MSG_GET_RT_OFFSET_FOR_DIFF_FRACTIONS_get() { return (int)Msg.MSG_GET_RT_OFFSET_FOR_DIFF_FRACTIONS; }

  // QuantlibManager

  internal static IntPtr QuantlibManager_SWIGUpcast(IntPtr jarg1) { return jarg1; }
  internal static IntPtr new_QuantlibManager(string xmlSchemaPath, string cachePath) { return Handles.Add(new Manager { XmlSchemaPath = xmlSchemaPath ?? string.Empty, CachePath = cachePath ?? string.Empty }); }
  internal static void delete_QuantlibManager(HandleRef jarg1) { Handles.Delete(jarg1); }
  internal static string QuantlibManager_xmlSchemaPath(HandleRef jarg1) { return Handles.Use<Manager>(jarg1).XmlSchemaPath; }
  internal static string QuantlibManager_cachePath(HandleRef jarg1) { return Handles.Use<Manager>(jarg1).CachePath; }
  internal static void QuantlibManager_setLogMessagePump(HandleRef jarg1, HandleRef newPump) { Handles.Use<Manager>(jarg1).Pump = Handles.Get<Pump>(newPump); }
  internal static void QuantlibManager_removeLogMessagePump(HandleRef jarg1) { Handles.Use<Manager>(jarg1).Pump = null; }
  internal static uint QuantlibManager_getLogMask__SWIG_0(HandleRef jarg1, int source) { return Handles.Use<Manager>(jarg1).GetLogMask(source); }
  internal static uint QuantlibManager_getLogMask__SWIG_1(HandleRef jarg1) { return Handles.Use<Manager>(jarg1).LogMask; }
  internal static void QuantlibManager_setLogMask__SWIG_0(HandleRef jarg1, uint mask, int source) { Handles.Use<Manager>(jarg1).SetLogMask(mask, source); }
  internal static void QuantlibManager_setLogMask__SWIG_1(HandleRef jarg1, uint mask) { Handles.Use<Manager>(jarg1).LogMask = mask; }
  /// <summary>
  /// A fixed empty string is returned, where the native library reports its own version, so a
  /// caller that shows or parses the version gets nothing.
  /// </summary>
  internal static string QuantlibManager_getLibraryVersion() { return string.Empty; }
  internal static void QuantlibManager_setNumThreadsPerProject(HandleRef jarg1, uint numThreads) { Handles.Use<Manager>(jarg1).NumThreadsPerProject = numThreads; }
  internal static void QuantlibManager_setNumSubProjectsQuantitatedConcurrently(HandleRef jarg1, uint num) { Handles.Use<Manager>(jarg1).NumSubProjectsQuantitatedConcurrently = num; }
  internal static uint QuantlibManager_getNumThreadsPerProject(HandleRef jarg1) { return Handles.Use<Manager>(jarg1).NumThreadsPerProject; }
  internal static uint QuantlibManager_getNumSubProjectsQuantitatedConcurrently(HandleRef jarg1) { return Handles.Use<Manager>(jarg1).NumSubProjectsQuantitatedConcurrently; }
  internal static void QuantlibManager_setDebugOptions(HandleRef jarg1, int debugOptions) { Handles.Use<Manager>(jarg1).DebugOptions = debugOptions; }

  // LogMessagePump (director)

  internal static IntPtr new_LogMessagePump() { return Handles.Add(new Pump()); }
  internal static void delete_LogMessagePump(HandleRef jarg1) { Handles.Delete(jarg1); }
  internal static void LogMessagePump_director_connect(HandleRef jarg1, Delegate delegate0, Delegate delegate1, Delegate delegate2) {
    Pump pump = Handles.Use<Pump>(jarg1);
    pump.WithContext = delegate0;
    pump.WithoutContext = delegate1;
    pump.AddToMonitor = delegate2;
  }
  // The base pump drops messages.
  internal static void LogMessagePump_pumpLogMessage__SWIG_0(HandleRef jarg1, int lSeverity, int lSource, int lMsgId, string text, string srcFileName, int srcFileLineNum, int lContextId) {
    Handles.Use<Pump>(jarg1);
    if (IsNull(text, "text") || IsNull(srcFileName, "srcFileName")) return;
  }
  internal static void LogMessagePump_pumpLogMessage__SWIG_1(HandleRef jarg1, int lSeverity, int lSource, int lMsgId, string text, string srcFileName, int srcFileLineNum) {
    Handles.Use<Pump>(jarg1);
    if (IsNull(text, "text") || IsNull(srcFileName, "srcFileName")) return;
  }
  // There is no raw-data engine monitor here for the pump to join.
  internal static bool LogMessagePump_addLogMessagePumpToMDROMonitor(HandleRef jarg1, HandleRef pUnk) { Handles.Use<Pump>(jarg1); return false; }

  // MascotResultOptions (director)

  internal static IntPtr new_MascotResultOptions() { return Handles.Add(new ResultOptions()); }
  internal static void delete_MascotResultOptions(HandleRef jarg1) { Handles.Delete(jarg1); }
  internal static void MascotResultOptions_director_connect(HandleRef jarg1, Delegate delegate0, Delegate delegate1, Delegate delegate2, Delegate delegate3, Delegate delegate4) {
    Handles.Use<ResultOptions>(jarg1).Getters = new Delegate[] { delegate0, delegate1, delegate2, delegate3, delegate4 };
  }
  // The base options hold no values.
  internal static int MascotResultOptions_getIntValue(HandleRef jarg1, int option) { Handles.Use<ResultOptions>(jarg1); return 0; }
  internal static uint MascotResultOptions_getUnsignedIntValue(HandleRef jarg1, int option) { Handles.Use<ResultOptions>(jarg1); return 0; }
  internal static double MascotResultOptions_getDoubleValue(HandleRef jarg1, int option) { Handles.Use<ResultOptions>(jarg1); return 0; }
  internal static bool MascotResultOptions_getBoolValue(HandleRef jarg1, int option) { Handles.Use<ResultOptions>(jarg1); return false; }
  internal static string MascotResultOptions_getStringValue(HandleRef jarg1, int option) { Handles.Use<ResultOptions>(jarg1); return string.Empty; }

  // QuantlibProject

  internal static IntPtr new_QuantlibProject() { return Handles.Add(new Project(null, 0)); }
  internal static void delete_QuantlibProject(HandleRef jarg1) { Handles.Delete(jarg1); }
  internal static bool QuantlibProject_isValid(HandleRef jarg1) { return !Handles.Use<Project>(jarg1).HasFailed; }
  /// <summary>
  /// The hit range is not used. Like every quantitate overload here, this one ends in
  /// Project.Quantitate, which sets the status to StatusStoppedFail, records
  /// MSG_QUANTTOOLBOX_NOT_LICENSED and returns QuantFailed (3), where the library would quantitate
  /// the hits in the range.
  /// </summary>
  internal static int QuantlibProject_quantitate__SWIG_0(HandleRef jarg1, int startHit, int endHit) { return Handles.Use<Project>(jarg1).Quantitate(); }
  internal static int QuantlibProject_quantitate__SWIG_1(HandleRef jarg1, int startHit) { return Handles.Use<Project>(jarg1).Quantitate(); }
  internal static int QuantlibProject_quantitate__SWIG_2(HandleRef jarg1) { return Handles.Use<Project>(jarg1).Quantitate(); }
  internal static int QuantlibProject_quantitate__SWIG_3(HandleRef jarg1, HandleRef proteinIndexes) {
    Project p = Handles.Use<Project>(jarg1);
    if (IsNull(Handles.Get<NativeVector<int>>(proteinIndexes), "std::vector< int > const & type")) return 0;
    return p.Quantitate();
  }
  internal static int QuantlibProject_quantitate__SWIG_4(HandleRef jarg1, HandleRef accessions) {
    Project p = Handles.Use<Project>(jarg1);
    if (accessions.Handle == IntPtr.Zero) { IsNull(null, "std::vector< std::pair< std::string,int > > const & type"); return 0; }
    return p.Quantitate();
  }
  internal static void QuantlibProject_setResultOptions(HandleRef jarg1, HandleRef options) { Handles.Use<Project>(jarg1).ResultOptions = Handles.Get<ResultOptions>(options); }
  internal static bool QuantlibProject_setQuantitationSettings(HandleRef jarg1, string settings) {
    Project p = Handles.Use<Project>(jarg1);
    if (IsNull(settings, "settings")) return false;
    p.QuantitationSettings = settings;
    return true;
  }
  /// <summary>
  /// All three save calls ignore their extra arguments (completeReport, cacheFile) and fail with
  /// MSG_NO_QUANTITATION_DATA_TO_EXPORT, because no quantitation ever completes here; the library
  /// writes the results to the named files.
  /// </summary>
  internal static bool QuantlibProject_saveMs1quantitationToXmlFile__SWIG_0(HandleRef jarg1, string xmlFilename, bool completeReport) { return Handles.Use<Project>(jarg1).SaveQuantitation(xmlFilename); }
  internal static bool QuantlibProject_saveMs1quantitationToXmlFile__SWIG_1(HandleRef jarg1, string xmlFilename) { return Handles.Use<Project>(jarg1).SaveQuantitation(xmlFilename); }
  internal static bool QuantlibProject_saveMs1QuantitationCdbFiles(HandleRef jarg1, string resultFile, string cacheFile) { return Handles.Use<Project>(jarg1).SaveQuantitation(resultFile); }
  internal static bool QuantlibProject_getQuantResultsFilenames__SWIG_0(HandleRef jarg1, out string arg0, out string arg1, bool generateFilenamesIfNotSet) { return Handles.Use<Project>(jarg1).GetQuantResultsFilenames(out arg0, out arg1, generateFilenamesIfNotSet); }
  internal static bool QuantlibProject_getQuantResultsFilenames__SWIG_1(HandleRef jarg1, out string arg0, out string arg1) { return Handles.Use<Project>(jarg1).GetQuantResultsFilenames(out arg0, out arg1, true); }
  internal static void QuantlibProject_setQuantResultsFilenames(HandleRef jarg1, string quantCdbFilename, string quantCacheFilename) {
    Project p = Handles.Use<Project>(jarg1);
    if (IsNull(quantCdbFilename, "quantCdbFilename") || IsNull(quantCacheFilename, "quantCacheFilename")) return;
    p.QuantCdbFilename = quantCdbFilename;
    p.QuantCacheFilename = quantCacheFilename;
  }
  internal static int QuantlibProject_getProjectType(HandleRef jarg1) { return Handles.Use<Project>(jarg1).Type; }
  internal static string QuantlibProject_getProjectTypeAsText(HandleRef jarg1) { return Handles.Use<Project>(jarg1).TypeAsText; }
  /// <summary>
  /// Progress is always 0 percent, since quantitation never starts here, whereas the library
  /// reports how far a running quantitation has come.
  /// </summary>
  internal static double QuantlibProject_getProgressPercentComplete(HandleRef jarg1) { Handles.Use<Project>(jarg1); return 0; }
  internal static int QuantlibProject_getProgressStatus(HandleRef jarg1) { return Handles.Use<Project>(jarg1).Status; }
  internal static string QuantlibProject_getProgressText(HandleRef jarg1) { return Handles.Use<Project>(jarg1).ProgressText; }
  internal static bool QuantlibProject_cancelTask(HandleRef jarg1) { return Handles.Use<Project>(jarg1).Cancel(); }
  internal static void QuantlibProject_setExistingResultsDetails(HandleRef jarg1, string resultFile, string cacheFile, string settings) {
    Project p = Handles.Use<Project>(jarg1);
    if (IsNull(resultFile, "resultFile") || IsNull(cacheFile, "cacheFile") || IsNull(settings, "settings")) return;
    p.ExistingResultFile = resultFile;
    p.ExistingCacheFile = cacheFile;
    p.ExistingSettings = settings;
  }
  internal static void QuantlibProject_setProgressStepText(HandleRef jarg1, int task, string text) {
    Project p = Handles.Use<Project>(jarg1);
    if (IsNull(text, "text")) return;
    p.SetStepText(task, text);
  }
  internal static int QuantlibProject_getProgressStepTaskId(HandleRef jarg1) { return Handles.Use<Project>(jarg1).StepTaskId; }
  internal static void QuantlibProject_setMascotDotDat(HandleRef jarg1, string datfilePath) {
    Project p = Handles.Use<Project>(jarg1);
    if (IsNull(datfilePath, "datfilePath")) return;
    p.MascotDotDat = datfilePath;
  }

  // QuantlibFileProject

  internal static IntPtr QuantlibFileProject_SWIGUpcast(IntPtr jarg1) { return jarg1; }
  internal static IntPtr new_QuantlibFileProject(HandleRef manager) {
    Manager m = Handles.Get<Manager>(manager);
    if (IsNull(m, "QuantlibManager & type")) return IntPtr.Zero;
    return Handles.Add(new FileProject(m));
  }
  internal static void delete_QuantlibFileProject(HandleRef jarg1) { Handles.Delete(jarg1); }
  /// <summary>
  /// Opening never succeeds, and readOnly is unused: a missing file gives MSG_NOSUCHFILE and an
  /// existing one gives MSG_OPEN_PROJECT_FILE_FAIL, where the library reads the project through the
  /// raw-data engine.
  /// </summary>
  internal static bool QuantlibFileProject_open__SWIG_0(HandleRef jarg1, string filename, bool readOnly) { return Handles.Use<FileProject>(jarg1).Open(filename); }
  internal static bool QuantlibFileProject_open__SWIG_1(HandleRef jarg1, string filename) { return Handles.Use<FileProject>(jarg1).Open(filename); }
  /// <summary>
  /// With no project ever open, the search-result calls answer as for an empty project. There are
  /// no results and the loaded index is -1. Saves and loads fail with MSG_NOROVERPROJECT, and any
  /// index is rejected with MSG_INVALIDSEARCHRESULTINDEX.
  /// </summary>
  internal static int QuantlibFileProject_searchResultCount(HandleRef jarg1) { Handles.Use<FileProject>(jarg1); return 0; }
  internal static bool QuantlibFileProject_SaveToFile(HandleRef jarg1) { return Handles.Use<FileProject>(jarg1).NoProject(); }
  internal static bool QuantlibFileProject_saveMs1quantitationToProject(HandleRef jarg1) { return Handles.Use<FileProject>(jarg1).NoProject(); }
  internal static bool QuantlibFileProject_loadMs1quantitationData(HandleRef jarg1) { return Handles.Use<FileProject>(jarg1).NoProject(); }
  internal static int QuantlibFileProject_getLoadedSearchIndex(HandleRef jarg1) { Handles.Use<FileProject>(jarg1); return -1; }
  internal static bool QuantlibFileProject_setActiveSearchResult(HandleRef jarg1, int index) {
    Handles.Use<FileProject>(jarg1).Report(Msg.MSG_INVALIDSEARCHRESULTINDEX, "Invalid search result index " + index);
    return false;
  }

  // QuantlibMasterProject

  // QuantlibProject.PRJ_TYPE.PRJ_MEMORY_EFFICIENT_MULTIFILE, a master project's type when none is given.
  private const int MasterProjectType = 2;

  /// <summary>
  /// The pointer is returned unchanged, where SWIG's upcast converts the C++ pointer to its base
  /// class. One handle serves for both, because Handles.Get finds the object and casts it with as,
  /// so a MasterProject handle also reads as a Project.
  /// </summary>
  internal static IntPtr QuantlibMasterProject_SWIGUpcast(IntPtr jarg1) { return jarg1; }
  internal static IntPtr new_QuantlibMasterProject__SWIG_0(HandleRef manager, int projectType) {
    Manager m = Handles.Get<Manager>(manager);
    if (IsNull(m, "QuantlibManager & type")) return IntPtr.Zero;
    return Handles.Add(new MasterProject(m, projectType));
  }
  internal static IntPtr new_QuantlibMasterProject__SWIG_1(HandleRef manager) { return new_QuantlibMasterProject__SWIG_0(manager, MasterProjectType); }
  internal static void delete_QuantlibMasterProject(HandleRef jarg1) { Handles.Delete(jarg1); }
  internal static bool QuantlibMasterProject_addSubproject__SWIG_0(HandleRef jarg1, HandleRef subProject) { return Handles.Use<MasterProject>(jarg1).AddSubproject(Handles.Get<QuantitationProject>(subProject)); }
  internal static bool QuantlibMasterProject_addSubproject__SWIG_1(HandleRef jarg1, HandleRef subProject) { return Handles.Use<MasterProject>(jarg1).AddSubproject(Handles.Get<FileProject>(subProject)); }
  internal static bool QuantlibMasterProject_setMdroProcessingOptions(HandleRef jarg1, string optFile) {
    MasterProject p = Handles.Use<MasterProject>(jarg1);
    if (IsNull(optFile, "optFile")) return false;
    p.MdroProcessingOptions = optFile;
    return true;
  }
  internal static void QuantlibMasterProject_setPathsForXMLexport(HandleRef jarg1, string projectPath) {
    MasterProject p = Handles.Use<MasterProject>(jarg1);
    if (IsNull(projectPath, "projectPath")) return;
    p.XmlExportPath = projectPath;
  }
  internal static void QuantlibMasterProject_setSkipLFQTimeAlignment(HandleRef jarg1, bool skip) { Handles.Use<MasterProject>(jarg1).SkipLFQTimeAlignment = skip; }
  internal static bool QuantlibMasterProject_isSkipLFQTimeAlignment(HandleRef jarg1) { return Handles.Use<MasterProject>(jarg1).SkipLFQTimeAlignment; }

  // QuantlibQuantitationProject

  internal static IntPtr QuantlibQuantitationProject_SWIGUpcast(IntPtr jarg1) { return jarg1; }
  internal static IntPtr new_QuantlibQuantitationProject(HandleRef manager, int projectType) {
    Manager m = Handles.Get<Manager>(manager);
    if (IsNull(m, "QuantlibManager & type")) return IntPtr.Zero;
    return Handles.Add(new QuantitationProject(m, projectType));
  }
  internal static void delete_QuantlibQuantitationProject(HandleRef jarg1) { Handles.Delete(jarg1); }
  internal static bool QuantlibQuantitationProject_addRawFile(HandleRef jarg1, string filename, int format, int sampleNumber) {
    QuantitationProject p = Handles.Use<QuantitationProject>(jarg1);
    if (IsNull(filename, "filename")) return false;
    return p.AddRawFile(filename, format, sampleNumber);
  }
  internal static bool QuantlibQuantitationProject_setSearchResultsFile(HandleRef jarg1, string filename) {
    QuantitationProject p = Handles.Use<QuantitationProject>(jarg1);
    if (IsNull(filename, "filename")) return false;
    p.SearchResultsFile = filename;
    return true;
  }
  internal static bool QuantlibQuantitationProject_setMdroProcessingOptions(HandleRef jarg1, string optFile) {
    QuantitationProject p = Handles.Use<QuantitationProject>(jarg1);
    if (IsNull(optFile, "optFile")) return false;
    p.MdroProcessingOptions = optFile;
    return true;
  }
  internal static bool QuantlibQuantitationProject_setPeakListsMetaDataCollection(HandleRef jarg1, HandleRef pUnk) { return Handles.Use<QuantitationProject>(jarg1).SetPeakListsMetaData(pUnk.Handle); }

  // ms_purifierlic: always refuses (see Licence in Native.cs)

  internal static IntPtr ms_purifierlic_SWIGUpcast(IntPtr jarg1) { return jarg1; }
  internal static IntPtr new_ms_purifierlic__SWIG_0() { return Handles.Add(new Licence()); }
  internal static IntPtr new_ms_purifierlic__SWIG_1(HandleRef src) {
    if (IsNull(Handles.Get<Licence>(src), "ms_purifierlic const & type")) return IntPtr.Zero;
    return Handles.Add(new Licence());
  }
  internal static void delete_ms_purifierlic(HandleRef jarg1) { Handles.Delete(jarg1); }
  internal static void ms_purifierlic_reset(HandleRef jarg1) { Handles.Use<Licence>(jarg1); }
  internal static bool ms_purifierlic_isFeatureLicensed(HandleRef jarg1, int feature) { return Handles.Use<Licence>(jarg1).IsFeatureLicensed(feature); }
  internal static int ms_purifierlic_getReasonForViewerMode(HandleRef jarg1) { Handles.Use<Licence>(jarg1); return Licence.ReasonLicenceFileMissing; }
  internal static bool ms_purifierlic_isQuantToolBoxWithoutSearchToolbox(HandleRef jarg1) { Handles.Use<Licence>(jarg1); return false; }
  internal static string ms_purifierlic_getViewLicInfo(HandleRef jarg1) { Handles.Use<Licence>(jarg1); return string.Empty; }
  internal static string ms_purifierlic_getNodeLocks(HandleRef jarg1) { Handles.Use<Licence>(jarg1); return string.Empty; }
  internal static string ms_purifierlic_getSearchPaths(HandleRef jarg1) { Handles.Use<Licence>(jarg1); return string.Empty; }
  internal static string ms_purifierlic_createProductRegistrationXML(HandleRef jarg1) {
    Handles.Use<Licence>(jarg1).Add(Msg.MSG_INVALID_LICENCE_CALL, Severity.Error, "Product registration needs the licence server, which is not available");
    return string.Empty;
  }
  /// <summary>
  /// Decrypt, Encrypt and getCIMResponse all return an empty string, where the library returns the
  /// converted text. Encrypt and getCIMResponse still raise ArgumentNullException for a null
  /// argument, and getCIMResponse checks b only when a is set.
  /// </summary>
  internal static string ms_purifierlic_Decrypt(HandleRef jarg1, HandleRef encStr) { Handles.Use<Licence>(jarg1); return string.Empty; }
  internal static string ms_purifierlic_Encrypt(HandleRef jarg1, string str) {
    Handles.Use<Licence>(jarg1);
    IsNull(str, "str");
    return string.Empty;
  }
  internal static string ms_purifierlic_getCIMResponse(HandleRef jarg1, string a, string b) {
    Handles.Use<Licence>(jarg1);
    if (!IsNull(a, "a")) IsNull(b, "b");
    return string.Empty;
  }
  internal static IntPtr ms_purifierlic_getLicensedFeatures() { return Licence.LicensedFeatures; }
  /// <summary>
  /// The machine identifiers that the library reads from the system (volume id, NetBIOS name,
  /// primary MAC address) all come back empty here.
  /// </summary>
  internal static string ms_purifierlic_getSystemVolumeId() { return string.Empty; }
  internal static string ms_purifierlic_getNetBIOSName() { return string.Empty; }
  internal static string ms_purifierlic_getPrimaryMACAddress() { return string.Empty; }

  // vectori (std::vector< int >)

  internal static IntPtr new_vectori__SWIG_0() { return Handles.Add(new NativeVector<int>()); }
  internal static void delete_vectori(HandleRef jarg1) { Handles.Delete(jarg1); }
  internal static void vectori_Clear(HandleRef jarg1) { Handles.Use<NativeVector<int>>(jarg1).Items.Clear(); }
  internal static void vectori_Add(HandleRef jarg1, int x) { List<int> l = Handles.Use<NativeVector<int>>(jarg1).Items; l.Add(x); }
  internal static uint vectori_size(HandleRef jarg1) { return (uint)Handles.Use<NativeVector<int>>(jarg1).Items.Count; }
  internal static int vectori_getitemcopy(HandleRef jarg1, int index) { List<int> l = Handles.Use<NativeVector<int>>(jarg1).Items; if (Raise(NativeVector<int>.CheckIndex(index, l.Count))) return 0; return l[index]; }
  internal static int vectori_getitem(HandleRef jarg1, int index) { return vectori_getitemcopy(jarg1, index); }
  internal static void vectori_setitem(HandleRef jarg1, int index, int val) { List<int> l = Handles.Use<NativeVector<int>>(jarg1).Items; if (Raise(NativeVector<int>.CheckIndex(index, l.Count))) return; l[index] = val; }
  internal static void vectori_Insert(HandleRef jarg1, int index, int x) { List<int> l = Handles.Use<NativeVector<int>>(jarg1).Items; if (Raise(NativeVector<int>.CheckIndex(index, l.Count + 1))) return; l.Insert(index, x); }
  internal static void vectori_RemoveAt(HandleRef jarg1, int index) { List<int> l = Handles.Use<NativeVector<int>>(jarg1).Items; if (Raise(NativeVector<int>.CheckIndex(index, l.Count))) return; l.RemoveAt(index); }
  internal static bool vectori_Contains(HandleRef jarg1, int value) { List<int> l = Handles.Use<NativeVector<int>>(jarg1).Items; return l.Contains(value); }
  internal static int vectori_IndexOf(HandleRef jarg1, int value) { List<int> l = Handles.Use<NativeVector<int>>(jarg1).Items; return l.IndexOf(value); }
  internal static bool vectori_Remove(HandleRef jarg1, int value) { List<int> l = Handles.Use<NativeVector<int>>(jarg1).Items; return l.Remove(value); }

  // VectorString (std::vector< std::string >)

  internal static IntPtr new_VectorString__SWIG_0() { return Handles.Add(new NativeVector<string>()); }
  internal static void delete_VectorString(HandleRef jarg1) { Handles.Delete(jarg1); }
  internal static void VectorString_Clear(HandleRef jarg1) { Handles.Use<NativeVector<string>>(jarg1).Items.Clear(); }
  internal static void VectorString_Add(HandleRef jarg1, string x) { List<string> l = Handles.Use<NativeVector<string>>(jarg1).Items; if (IsNull(x, "null string")) return; l.Add(x); }
  internal static uint VectorString_size(HandleRef jarg1) { return (uint)Handles.Use<NativeVector<string>>(jarg1).Items.Count; }
  internal static string VectorString_getitemcopy(HandleRef jarg1, int index) { List<string> l = Handles.Use<NativeVector<string>>(jarg1).Items; if (Raise(NativeVector<string>.CheckIndex(index, l.Count))) return null; return l[index]; }
  internal static string VectorString_getitem(HandleRef jarg1, int index) { return VectorString_getitemcopy(jarg1, index); }
  internal static void VectorString_setitem(HandleRef jarg1, int index, string val) { List<string> l = Handles.Use<NativeVector<string>>(jarg1).Items; if (IsNull(val, "null string")) return; if (Raise(NativeVector<string>.CheckIndex(index, l.Count))) return; l[index] = val; }
  internal static void VectorString_Insert(HandleRef jarg1, int index, string x) { List<string> l = Handles.Use<NativeVector<string>>(jarg1).Items; if (IsNull(x, "null string")) return; if (Raise(NativeVector<string>.CheckIndex(index, l.Count + 1))) return; l.Insert(index, x); }
  internal static void VectorString_RemoveAt(HandleRef jarg1, int index) { List<string> l = Handles.Use<NativeVector<string>>(jarg1).Items; if (Raise(NativeVector<string>.CheckIndex(index, l.Count))) return; l.RemoveAt(index); }
  internal static bool VectorString_Contains(HandleRef jarg1, string value) { List<string> l = Handles.Use<NativeVector<string>>(jarg1).Items; if (IsNull(value, "null string")) return false; return l.Contains(value); }
  internal static int VectorString_IndexOf(HandleRef jarg1, string value) { List<string> l = Handles.Use<NativeVector<string>>(jarg1).Items; if (IsNull(value, "null string")) return -1; return l.IndexOf(value); }
  internal static bool VectorString_Remove(HandleRef jarg1, string value) { List<string> l = Handles.Use<NativeVector<string>>(jarg1).Items; if (IsNull(value, "null string")) return false; return l.Remove(value); }
}

}
