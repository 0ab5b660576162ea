namespace quasanix.purifier.gui.resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ProcOptsProps {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ProcOptsProps() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("quasanix.purifier.gui.resources.ProcOptsProps", typeof(ProcOptsProps).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string ERR_NOT_NUMERIC_VALUE {
            get {
                return ResourceManager.GetString("ERR_NOT_NUMERIC_VALUE", resourceCulture);
            }
        }
        
        internal static string ERR_NOT_VALID_INTEGER {
            get {
                return ResourceManager.GetString("ERR_NOT_VALID_INTEGER", resourceCulture);
            }
        }
        
        internal static string ERR_REPORTER_ION_SUMMING_SAME_TYPES {
            get {
                return ResourceManager.GetString("ERR_REPORTER_ION_SUMMING_SAME_TYPES", resourceCulture);
            }
        }
        
        internal static string ERR_SINGLE_PEAK_NOT_ENABLED {
            get {
                return ResourceManager.GetString("ERR_SINGLE_PEAK_NOT_ENABLED", resourceCulture);
            }
        }
        
        internal static string ERR_SUMMING_IDENTICAL_TYPES {
            get {
                return ResourceManager.GetString("ERR_SUMMING_IDENTICAL_TYPES", resourceCulture);
            }
        }
        
        internal static string ERR_SUMMING_ONE_ANY {
            get {
                return ResourceManager.GetString("ERR_SUMMING_ONE_ANY", resourceCulture);
            }
        }
        
        internal static string IDS_AGGREGATION {
            get {
                return ResourceManager.GetString("IDS_AGGREGATION", resourceCulture);
            }
        }
        
        internal static string IDS_AGGREGATION_METHOD {
            get {
                return ResourceManager.GetString("IDS_AGGREGATION_METHOD", resourceCulture);
            }
        }
        
        internal static string IDS_AND {
            get {
                return ResourceManager.GetString("IDS_AND", resourceCulture);
            }
        }
        
        internal static string IDS_APPLY_BASELINE_CORRECTION {
            get {
                return ResourceManager.GetString("IDS_APPLY_BASELINE_CORRECTION", resourceCulture);
            }
        }
        
        internal static string IDS_CANCEL {
            get {
                return ResourceManager.GetString("IDS_CANCEL", resourceCulture);
            }
        }
        
        internal static string IDS_CENTROIDED {
            get {
                return ResourceManager.GetString("IDS_CENTROIDED", resourceCulture);
            }
        }
        
        internal static string IDS_CHARGE_SOURCE_FILE {
            get {
                return ResourceManager.GetString("IDS_CHARGE_SOURCE_FILE", resourceCulture);
            }
        }
        
        internal static string IDS_CHARGE_SOURCE_SURVEY {
            get {
                return ResourceManager.GetString("IDS_CHARGE_SOURCE_SURVEY", resourceCulture);
            }
        }
        
        internal static string IDS_CONFIRM_USE_SAME_AS_MS {
            get {
                return ResourceManager.GetString("IDS_CONFIRM_USE_SAME_AS_MS", resourceCulture);
            }
        }
        
        internal static string IDS_CORRELATION_THRESHOLD {
            get {
                return ResourceManager.GetString("IDS_CORRELATION_THRESHOLD", resourceCulture);
            }
        }
        
        internal static string IDS_DA {
            get {
                return ResourceManager.GetString("IDS_DA", resourceCulture);
            }
        }
        
        internal static string IDS_DEFAULT_CHARGE_RANGE {
            get {
                return ResourceManager.GetString("IDS_DEFAULT_CHARGE_RANGE", resourceCulture);
            }
        }
        
        internal static string IDS_EXPECTED_PEAK_WIDTH {
            get {
                return ResourceManager.GetString("IDS_EXPECTED_PEAK_WIDTH", resourceCulture);
            }
        }
        
        internal static string IDS_FILTERING {
            get {
                return ResourceManager.GetString("IDS_FILTERING", resourceCulture);
            }
        }
        
        internal static string IDS_FIRST_CHOICE {
            get {
                return ResourceManager.GetString("IDS_FIRST_CHOICE", resourceCulture);
            }
        }
        
        internal static string IDS_FIT_METHOD {
            get {
                return ResourceManager.GetString("IDS_FIT_METHOD", resourceCulture);
            }
        }
        
        internal static string IDS_FROM {
            get {
                return ResourceManager.GetString("IDS_FROM", resourceCulture);
            }
        }
        
        internal static string IDS_GENERAL {
            get {
                return ResourceManager.GetString("IDS_GENERAL", resourceCulture);
            }
        }
        
        internal static string IDS_GROUP_ASSIGNMENT {
            get {
                return ResourceManager.GetString("IDS_GROUP_ASSIGNMENT", resourceCulture);
            }
        }
        
        internal static string IDS_GROUP_COMBINATION {
            get {
                return ResourceManager.GetString("IDS_GROUP_COMBINATION", resourceCulture);
            }
        }
        
        internal static string IDS_GROUP_FILTERING {
            get {
                return ResourceManager.GetString("IDS_GROUP_FILTERING", resourceCulture);
            }
        }
        
        internal static string IDS_HELP {
            get {
                return ResourceManager.GetString("IDS_HELP", resourceCulture);
            }
        }
        
        internal static string IDS_IGNORE_SINGLY_CHARGED {
            get {
                return ResourceManager.GetString("IDS_IGNORE_SINGLY_CHARGED", resourceCulture);
            }
        }
        
        internal static string IDS_ISOTOPE_DISTRIBUTION {
            get {
                return ResourceManager.GetString("IDS_ISOTOPE_DISTRIBUTION", resourceCulture);
            }
        }
        
        internal static string IDS_LOAD {
            get {
                return ResourceManager.GetString("IDS_LOAD", resourceCulture);
            }
        }
        
        internal static string IDS_MAX_CHARGE {
            get {
                return ResourceManager.GetString("IDS_MAX_CHARGE", resourceCulture);
            }
        }
        
        internal static string IDS_MAX_INTERMEDIATE_SCAN_COUNT {
            get {
                return ResourceManager.GetString("IDS_MAX_INTERMEDIATE_SCAN_COUNT", resourceCulture);
            }
        }
        
        internal static string IDS_MAX_INTERMEDIATE_TIME {
            get {
                return ResourceManager.GetString("IDS_MAX_INTERMEDIATE_TIME", resourceCulture);
            }
        }
        
        internal static string IDS_MAX_ITERATIONS_PER_SCAN {
            get {
                return ResourceManager.GetString("IDS_MAX_ITERATIONS_PER_SCAN", resourceCulture);
            }
        }
        
        internal static string IDS_MAX_PEAK_MZ {
            get {
                return ResourceManager.GetString("IDS_MAX_PEAK_MZ", resourceCulture);
            }
        }
        
        internal static string IDS_MAX_PEAK_WIDTH {
            get {
                return ResourceManager.GetString("IDS_MAX_PEAK_WIDTH", resourceCulture);
            }
        }
        
        internal static string IDS_MAX_PRECURSOR_MR {
            get {
                return ResourceManager.GetString("IDS_MAX_PRECURSOR_MR", resourceCulture);
            }
        }
        
        internal static string IDS_MAX_PRECURSOR_VALUES {
            get {
                return ResourceManager.GetString("IDS_MAX_PRECURSOR_VALUES", resourceCulture);
            }
        }
        
        internal static string IDS_MIN_NO_SCANS {
            get {
                return ResourceManager.GetString("IDS_MIN_NO_SCANS", resourceCulture);
            }
        }
        
        internal static string IDS_MIN_NUMBER {
            get {
                return ResourceManager.GetString("IDS_MIN_NUMBER", resourceCulture);
            }
        }
        
        internal static string IDS_MIN_PEAK_MZ {
            get {
                return ResourceManager.GetString("IDS_MIN_PEAK_MZ", resourceCulture);
            }
        }
        
        internal static string IDS_MIN_PEAK_WIDTH {
            get {
                return ResourceManager.GetString("IDS_MIN_PEAK_WIDTH", resourceCulture);
            }
        }
        
        internal static string IDS_MIN_PRECURSOR_MR {
            get {
                return ResourceManager.GetString("IDS_MIN_PRECURSOR_MR", resourceCulture);
            }
        }
        
        internal static string IDS_MIN_SIGNAL_TO_NOISE {
            get {
                return ResourceManager.GetString("IDS_MIN_SIGNAL_TO_NOISE", resourceCulture);
            }
        }
        
        internal static string IDS_MOVE_REPORTER_IONS {
            get {
                return ResourceManager.GetString("IDS_MOVE_REPORTER_IONS", resourceCulture);
            }
        }
        
        internal static string IDS_MOVE_REPORTER_IONS_FROM_MS3 {
            get {
                return ResourceManager.GetString("IDS_MOVE_REPORTER_IONS_FROM_MS3", resourceCulture);
            }
        }
        
        internal static string IDS_MS_PEAK_PICKING {
            get {
                return ResourceManager.GetString("IDS_MS_PEAK_PICKING", resourceCulture);
            }
        }
        
        internal static string IDS_MS_PROCESSING {
            get {
                return ResourceManager.GetString("IDS_MS_PROCESSING", resourceCulture);
            }
        }
        
        internal static string IDS_MS2SCANS {
            get {
                return ResourceManager.GetString("IDS_MS2SCANS", resourceCulture);
            }
        }
        
        internal static string IDS_MSMS_PEAK_PICKING {
            get {
                return ResourceManager.GetString("IDS_MSMS_PEAK_PICKING", resourceCulture);
            }
        }
        
        internal static string IDS_MSMS_PROCESSING {
            get {
                return ResourceManager.GetString("IDS_MSMS_PROCESSING", resourceCulture);
            }
        }
        
        internal static string IDS_MULTI_FORMAT_SPECTRUM {
            get {
                return ResourceManager.GetString("IDS_MULTI_FORMAT_SPECTRUM", resourceCulture);
            }
        }
        
        internal static string IDS_NO_SUMMING {
            get {
                return ResourceManager.GetString("IDS_NO_SUMMING", resourceCulture);
            }
        }
        
        internal static string IDS_NONE {
            get {
                return ResourceManager.GetString("IDS_NONE", resourceCulture);
            }
        }
        
        internal static string IDS_NORMALISE_INTENSITIES {
            get {
                return ResourceManager.GetString("IDS_NORMALISE_INTENSITIES", resourceCulture);
            }
        }
        
        internal static string IDS_OK {
            get {
                return ResourceManager.GetString("IDS_OK", resourceCulture);
            }
        }
        
        internal static string IDS_OPTION_NAME {
            get {
                return ResourceManager.GetString("IDS_OPTION_NAME", resourceCulture);
            }
        }
        
        internal static string IDS_PEAK_HALF_WIDTH {
            get {
                return ResourceManager.GetString("IDS_PEAK_HALF_WIDTH", resourceCulture);
            }
        }
        
        internal static string IDS_PEAK_PROFILE {
            get {
                return ResourceManager.GetString("IDS_PEAK_PROFILE", resourceCulture);
            }
        }
        
        internal static string IDS_PEAKS {
            get {
                return ResourceManager.GetString("IDS_PEAKS", resourceCulture);
            }
        }
        
        internal static string IDS_PICK_SINGLE_PEAKS {
            get {
                return ResourceManager.GetString("IDS_PICK_SINGLE_PEAKS", resourceCulture);
            }
        }
        
        internal static string IDS_POINTS_PER_DA {
            get {
                return ResourceManager.GetString("IDS_POINTS_PER_DA", resourceCulture);
            }
        }
        
        internal static string IDS_PRECURSOR_CHARGE {
            get {
                return ResourceManager.GetString("IDS_PRECURSOR_CHARGE", resourceCulture);
            }
        }
        
        internal static string IDS_PRECURSOR_SELECTION {
            get {
                return ResourceManager.GetString("IDS_PRECURSOR_SELECTION", resourceCulture);
            }
        }
        
        internal static string IDS_PRECURSOR_TOL {
            get {
                return ResourceManager.GetString("IDS_PRECURSOR_TOL", resourceCulture);
            }
        }
        
        internal static string IDS_PREFERRED_TYPE {
            get {
                return ResourceManager.GetString("IDS_PREFERRED_TYPE", resourceCulture);
            }
        }
        
        internal static string IDS_PROFILE {
            get {
                return ResourceManager.GetString("IDS_PROFILE", resourceCulture);
            }
        }
        
        internal static string IDS_REDETERMINE_PRECURSOR_MZ {
            get {
                return ResourceManager.GetString("IDS_REDETERMINE_PRECURSOR_MZ", resourceCulture);
            }
        }
        
        internal static string IDS_REJECT_WIDTH_OUTLIERS {
            get {
                return ResourceManager.GetString("IDS_REJECT_WIDTH_OUTLIERS", resourceCulture);
            }
        }
        
        internal static string IDS_REPORTER_ION_REGION {
            get {
                return ResourceManager.GetString("IDS_REPORTER_ION_REGION", resourceCulture);
            }
        }
        
        internal static string IDS_SAME_AS_MS {
            get {
                return ResourceManager.GetString("IDS_SAME_AS_MS", resourceCulture);
            }
        }
        
        internal static string IDS_SAVE {
            get {
                return ResourceManager.GetString("IDS_SAVE", resourceCulture);
            }
        }
        
        internal static string IDS_SAVE_AS {
            get {
                return ResourceManager.GetString("IDS_SAVE_AS", resourceCulture);
            }
        }
        
        internal static string IDS_SCANS {
            get {
                return ResourceManager.GetString("IDS_SCANS", resourceCulture);
            }
        }
        
        internal static string IDS_SEARCH_WITHIN_MZ_TOL {
            get {
                return ResourceManager.GetString("IDS_SEARCH_WITHIN_MZ_TOL", resourceCulture);
            }
        }
        
        internal static string IDS_SECOND_CHOICE {
            get {
                return ResourceManager.GetString("IDS_SECOND_CHOICE", resourceCulture);
            }
        }
        
        internal static string IDS_SINGLE_PEAK {
            get {
                return ResourceManager.GetString("IDS_SINGLE_PEAK", resourceCulture);
            }
        }
        
        internal static string IDS_SUM {
            get {
                return ResourceManager.GetString("IDS_SUM", resourceCulture);
            }
        }
        
        internal static string IDS_SUM_IDENTICAL_MS2 {
            get {
                return ResourceManager.GetString("IDS_SUM_IDENTICAL_MS2", resourceCulture);
            }
        }
        
        internal static string IDS_SUM_MSn {
            get {
                return ResourceManager.GetString("IDS_SUM_MSn", resourceCulture);
            }
        }
        
        internal static string IDS_TAKE_CENTROIDS {
            get {
                return ResourceManager.GetString("IDS_TAKE_CENTROIDS", resourceCulture);
            }
        }
        
        internal static string IDS_THIRD_CHOICE {
            get {
                return ResourceManager.GetString("IDS_THIRD_CHOICE", resourceCulture);
            }
        }
        
        internal static string IDS_TIME_DOMAIN {
            get {
                return ResourceManager.GetString("IDS_TIME_DOMAIN", resourceCulture);
            }
        }
        
        internal static string IDS_TO {
            get {
                return ResourceManager.GetString("IDS_TO", resourceCulture);
            }
        }
        
        internal static string IDS_TRANSFORM_TO_PROFILE {
            get {
                return ResourceManager.GetString("IDS_TRANSFORM_TO_PROFILE", resourceCulture);
            }
        }
        
        internal static string IDS_UNKNOWN {
            get {
                return ResourceManager.GetString("IDS_UNKNOWN", resourceCulture);
            }
        }
        
        internal static string IDS_USE_DEFAULT_CHARGES {
            get {
                return ResourceManager.GetString("IDS_USE_DEFAULT_CHARGES", resourceCulture);
            }
        }
        
        internal static string IDS_USE_PRECURSOR_AS_MAX {
            get {
                return ResourceManager.GetString("IDS_USE_PRECURSOR_AS_MAX", resourceCulture);
            }
        }
        
        internal static string IDS_USE_SCAN_COUNT_IF_POSSIBLE {
            get {
                return ResourceManager.GetString("IDS_USE_SCAN_COUNT_IF_POSSIBLE", resourceCulture);
            }
        }
        
        internal static string IDS_VALUE_CLICK_TO_EDIT {
            get {
                return ResourceManager.GetString("IDS_VALUE_CLICK_TO_EDIT", resourceCulture);
            }
        }
        
        internal static string IDS_VENDOR_OPTION_ENABLECUDA {
            get {
                return ResourceManager.GetString("IDS_VENDOR_OPTION_ENABLECUDA", resourceCulture);
            }
        }
        
        internal static string IDS_VENDOR_OPTION_FWHMMIN {
            get {
                return ResourceManager.GetString("IDS_VENDOR_OPTION_FWHMMIN", resourceCulture);
            }
        }
        
        internal static string IDS_VENDOR_OPTION_HETHRESHOLD {
            get {
                return ResourceManager.GetString("IDS_VENDOR_OPTION_HETHRESHOLD", resourceCulture);
            }
        }
        
        internal static string IDS_VENDOR_OPTION_INTENTHRESHOLD {
            get {
                return ResourceManager.GetString("IDS_VENDOR_OPTION_INTENTHRESHOLD", resourceCulture);
            }
        }
        
        internal static string IDS_VENDOR_OPTION_LETHRESHOLD {
            get {
                return ResourceManager.GetString("IDS_VENDOR_OPTION_LETHRESHOLD", resourceCulture);
            }
        }
        
        internal static string IDS_VENDOR_OPTION_LOCKMASSTOLERANCE {
            get {
                return ResourceManager.GetString("IDS_VENDOR_OPTION_LOCKMASSTOLERANCE", resourceCulture);
            }
        }
        
        internal static string IDS_VENDOR_OPTION_LOCKMASSZ1 {
            get {
                return ResourceManager.GetString("IDS_VENDOR_OPTION_LOCKMASSZ1", resourceCulture);
            }
        }
        
        internal static string IDS_VENDOR_OPTION_LOCKMASSZ2 {
            get {
                return ResourceManager.GetString("IDS_VENDOR_OPTION_LOCKMASSZ2", resourceCulture);
            }
        }
        
        internal static string IDS_VENDOR_OPTION_MAXPEAKS {
            get {
                return ResourceManager.GetString("IDS_VENDOR_OPTION_MAXPEAKS", resourceCulture);
            }
        }
        
        internal static string IDS_VENDOR_OPTION_MSRESOLUTION {
            get {
                return ResourceManager.GetString("IDS_VENDOR_OPTION_MSRESOLUTION", resourceCulture);
            }
        }
        
        internal static string IDS_VENDOR_PEAK_PICKING_OPTS {
            get {
                return ResourceManager.GetString("IDS_VENDOR_PEAK_PICKING_OPTS", resourceCulture);
            }
        }
        
        internal static string IDS_VENDOR_WATERS_MSE {
            get {
                return ResourceManager.GetString("IDS_VENDOR_WATERS_MSE", resourceCulture);
            }
        }
        
        internal static string IDS_VENDOR_WIFF {
            get {
                return ResourceManager.GetString("IDS_VENDOR_WIFF", resourceCulture);
            }
        }
        
        internal static string IDS_WHEN_CENTROIDS_SAVED {
            get {
                return ResourceManager.GetString("IDS_WHEN_CENTROIDS_SAVED", resourceCulture);
            }
        }
    }
}
