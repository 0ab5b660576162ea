namespace quasanix.purifier.gui.resources {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ErrorMessagesGUI {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ErrorMessagesGUI() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("quasanix.purifier.gui.resources.ErrorMessagesGUI", typeof(ErrorMessagesGUI).Assembly);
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
        
        internal static string DBG_APPLYING_TIMESHIFT {
            get {
                return ResourceManager.GetString("DBG_APPLYING_TIMESHIFT", resourceCulture);
            }
        }
        
        internal static string ERR_CANNOT_CREATE_FILESET {
            get {
                return ResourceManager.GetString("ERR_CANNOT_CREATE_FILESET", resourceCulture);
            }
        }
        
        internal static string ERR_CANNOT_LOCATE_DOCUMENT_FOR_SCANVIEWER {
            get {
                return ResourceManager.GetString("ERR_CANNOT_LOCATE_DOCUMENT_FOR_SCANVIEWER", resourceCulture);
            }
        }
        
        internal static string ERR_CANNOT_SELECT_MULTIFILE {
            get {
                return ResourceManager.GetString("ERR_CANNOT_SELECT_MULTIFILE", resourceCulture);
            }
        }
        
        internal static string ERR_CANT_EXTRACT_OPTS {
            get {
                return ResourceManager.GetString("ERR_CANT_EXTRACT_OPTS", resourceCulture);
            }
        }
        
        internal static string ERR_COULDNOTLAUNCH_IE {
            get {
                return ResourceManager.GetString("ERR_COULDNOTLAUNCH_IE", resourceCulture);
            }
        }
        
        internal static string ERR_COULDNOTNAVIGATETOSITE {
            get {
                return ResourceManager.GetString("ERR_COULDNOTNAVIGATETOSITE", resourceCulture);
            }
        }
        
        internal static string ERR_COULDNOTPASTESEQUENCE {
            get {
                return ResourceManager.GetString("ERR_COULDNOTPASTESEQUENCE", resourceCulture);
            }
        }
        
        internal static string ERR_COULDNOTPASTESEQUENCE_NOCLIP {
            get {
                return ResourceManager.GetString("ERR_COULDNOTPASTESEQUENCE_NOCLIP", resourceCulture);
            }
        }
        
        internal static string ERR_DENOVO_MISSING_CHARGES {
            get {
                return ResourceManager.GetString("ERR_DENOVO_MISSING_CHARGES", resourceCulture);
            }
        }
        
        internal static string ERR_DOTNET_SCALING_ENABLED {
            get {
                return ResourceManager.GetString("ERR_DOTNET_SCALING_ENABLED", resourceCulture);
            }
        }
        
        internal static string ERR_DOTNET_SCALING_ENABLED_2 {
            get {
                return ResourceManager.GetString("ERR_DOTNET_SCALING_ENABLED_2", resourceCulture);
            }
        }
        
        internal static string ERR_DOTNET_SCALING_RDP {
            get {
                return ResourceManager.GetString("ERR_DOTNET_SCALING_RDP", resourceCulture);
            }
        }
        
        internal static string ERR_DOTNET_SCALING_VMWARE {
            get {
                return ResourceManager.GetString("ERR_DOTNET_SCALING_VMWARE", resourceCulture);
            }
        }
        
        internal static string ERR_DUPLICATE_SCANID {
            get {
                return ResourceManager.GetString("ERR_DUPLICATE_SCANID", resourceCulture);
            }
        }
        
        internal static string ERR_ENTER_VALID_PEPTIDE_SEQUENCE {
            get {
                return ResourceManager.GetString("ERR_ENTER_VALID_PEPTIDE_SEQUENCE", resourceCulture);
            }
        }
        
        internal static string ERR_ENTER_VALID_PROTEIN_SEQUENCE {
            get {
                return ResourceManager.GetString("ERR_ENTER_VALID_PROTEIN_SEQUENCE", resourceCulture);
            }
        }
        
        internal static string ERR_ERRORLAUNCHINGBROWSER {
            get {
                return ResourceManager.GetString("ERR_ERRORLAUNCHINGBROWSER", resourceCulture);
            }
        }
        
        internal static string ERR_FRACTION_VALUES_MUST_BE_NUMERIC {
            get {
                return ResourceManager.GetString("ERR_FRACTION_VALUES_MUST_BE_NUMERIC", resourceCulture);
            }
        }
        
        internal static string ERR_GETTING_PROTEIN_SEQUENCE {
            get {
                return ResourceManager.GetString("ERR_GETTING_PROTEIN_SEQUENCE", resourceCulture);
            }
        }
        
        internal static string ERR_IE_PROTECTED_MODE_ENABLED {
            get {
                return ResourceManager.GetString("ERR_IE_PROTECTED_MODE_ENABLED", resourceCulture);
            }
        }
        
        internal static string ERR_INVALID_NUMERIC_VALUE {
            get {
                return ResourceManager.GetString("ERR_INVALID_NUMERIC_VALUE", resourceCulture);
            }
        }
        
        internal static string ERR_INVALID_RANGE {
            get {
                return ResourceManager.GetString("ERR_INVALID_RANGE", resourceCulture);
            }
        }
        
        internal static string ERR_INVALID_VALUE_RANGE {
            get {
                return ResourceManager.GetString("ERR_INVALID_VALUE_RANGE", resourceCulture);
            }
        }

        internal static string ERR_MASCOT_SEARCH_ERROR {
            get {
                return ResourceManager.GetString("ERR_MASCOT_SEARCH_ERROR", resourceCulture);
            }
        }
        
        internal static string ERR_MUST_ENTER_VALUE {
            get {
                return ResourceManager.GetString("ERR_MUST_ENTER_VALUE", resourceCulture);
            }
        }

        internal static string ERR_NO_RATIOS_DEFINED {
            get {
                return ResourceManager.GetString("ERR_NO_RATIOS_DEFINED", resourceCulture);
            }
        }

        internal static string ERR_ONLY_SINGLE_DATASOURCE {
            get {
                return ResourceManager.GetString("ERR_ONLY_SINGLE_DATASOURCE", resourceCulture);
            }
        }
        
        internal static string ERR_QUANT_XML_EXPORT_FAILED {
            get {
                return ResourceManager.GetString("ERR_QUANT_XML_EXPORT_FAILED", resourceCulture);
            }
        }
        
        internal static string ERR_RATIO_NAME_NOT_UNIQUE {
            get {
                return ResourceManager.GetString("ERR_RATIO_NAME_NOT_UNIQUE", resourceCulture);
            }
        }
        
        internal static string ERR_REPLICATE_IDM_ONLY {
            get {
                return ResourceManager.GetString("ERR_REPLICATE_IDM_ONLY", resourceCulture);
            }
        }
        
        internal static string ERR_STARTUP_FAILED {
            get {
                return ResourceManager.GetString("ERR_STARTUP_FAILED", resourceCulture);
            }
        }
        
        internal static string ERR_TOL_ON_MASS_OVER {
            get {
                return ResourceManager.GetString("ERR_TOL_ON_MASS_OVER", resourceCulture);
            }
        }
        
        internal static string ERR_TOL_ON_MASS_UNDER {
            get {
                return ResourceManager.GetString("ERR_TOL_ON_MASS_UNDER", resourceCulture);
            }
        }
        
        internal static string ERR_TOTAL_CORRECTION_HIGH {
            get {
                return ResourceManager.GetString("ERR_TOTAL_CORRECTION_HIGH", resourceCulture);
            }
        }
        
        internal static string ERR_TOTAL_CORRECTION_LOW {
            get {
                return ResourceManager.GetString("ERR_TOTAL_CORRECTION_LOW", resourceCulture);
            }
        }
        
        internal static string ERR_TXT_CANNOT_ACCESS_CONFIG_MASCOT {
            get {
                return ResourceManager.GetString("ERR_TXT_CANNOT_ACCESS_CONFIG_MASCOT", resourceCulture);
            }
        }
        
        internal static string ERR_TXT_CONFIG_FILES_NOT_AVAILABLE {
            get {
                return ResourceManager.GetString("ERR_TXT_CONFIG_FILES_NOT_AVAILABLE", resourceCulture);
            }
        }
        
        internal static string ERR_USE_LOCAL_CACHED_CONFIG {
            get {
                return ResourceManager.GetString("ERR_USE_LOCAL_CACHED_CONFIG", resourceCulture);
            }
        }
        
        internal static string ERR_VALUE_OUTSIDE_THRESHOLD {
            get {
                return ResourceManager.GetString("ERR_VALUE_OUTSIDE_THRESHOLD", resourceCulture);
            }
        }
        
        internal static string ERR_WILL_USE_CACHED_CONFIG {
            get {
                return ResourceManager.GetString("ERR_WILL_USE_CACHED_CONFIG", resourceCulture);
            }
        }
        
        internal static string IDS_ENTER_VALID_INTEGER {
            get {
                return ResourceManager.GetString("IDS_ENTER_VALID_INTEGER", resourceCulture);
            }
        }
        
        internal static string IDS_ENTER_VALID_NUMBER {
            get {
                return ResourceManager.GetString("IDS_ENTER_VALID_NUMBER", resourceCulture);
            }
        }
        
        internal static string IDS_ENTER_VALUE {
            get {
                return ResourceManager.GetString("IDS_ENTER_VALUE", resourceCulture);
            }
        }
        
        internal static string IDS_FAILEDTOLOADLICENCERTFFILE {
            get {
                return ResourceManager.GetString("IDS_FAILEDTOLOADLICENCERTFFILE", resourceCulture);
            }
        }
        
        internal static string IDS_IMP_NOT_SUPPORTED {
            get {
                return ResourceManager.GetString("IDS_IMP_NOT_SUPPORTED", resourceCulture);
            }
        }
        
        internal static string IDS_NOTAGFROMTHISPEAK {
            get {
                return ResourceManager.GetString("IDS_NOTAGFROMTHISPEAK", resourceCulture);
            }
        }
        
        internal static string IDS_SELECT_VALID_FILE {
            get {
                return ResourceManager.GetString("IDS_SELECT_VALID_FILE", resourceCulture);
            }
        }
        
        internal static string IDS_SELECT_VALID_OPTION {
            get {
                return ResourceManager.GetString("IDS_SELECT_VALID_OPTION", resourceCulture);
            }
        }
        
        internal static string IDS_VALUE_ABOVE_MAX {
            get {
                return ResourceManager.GetString("IDS_VALUE_ABOVE_MAX", resourceCulture);
            }
        }
        
        internal static string IDS_VALUE_BELOW_MIN {
            get {
                return ResourceManager.GetString("IDS_VALUE_BELOW_MIN", resourceCulture);
            }
        }
        
        internal static string LOG_GLOBAL_APP_LINK_SET {
            get {
                return ResourceManager.GetString("LOG_GLOBAL_APP_LINK_SET", resourceCulture);
            }
        }
        
        internal static string WRN_DIFFERENT_PROJECT_FORMAT {
            get {
                return ResourceManager.GetString("WRN_DIFFERENT_PROJECT_FORMAT", resourceCulture);
            }
        }
        
        internal static string WRN_DOTNET_SCALING {
            get {
                return ResourceManager.GetString("WRN_DOTNET_SCALING", resourceCulture);
            }
        }
        
        internal static string WRN_NO_REPORTS_FOUND {
            get {
                return ResourceManager.GetString("WRN_NO_REPORTS_FOUND", resourceCulture);
            }
        }
        
        internal static string WRN_PMF_IDM_SEARCH {
            get {
                return ResourceManager.GetString("WRN_PMF_IDM_SEARCH", resourceCulture);
            }
        }
        
        internal static string WRN_REPLICATE_IDM_ONLY {
            get {
                return ResourceManager.GetString("WRN_REPLICATE_IDM_ONLY", resourceCulture);
            }
        }
        
        internal static string WRN_SCALING_FROM_DOTNET {
            get {
                return ResourceManager.GetString("WRN_SCALING_FROM_DOTNET", resourceCulture);
            }
        }
    }
}
