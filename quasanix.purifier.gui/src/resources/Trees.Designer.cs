namespace quasanix.purifier.gui.resources {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Trees {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Trees() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("quasanix.purifier.gui.resources.Trees", typeof(Trees).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string IDH_MATCHES_TABLE {
            get {
                return ResourceManager.GetString("IDH_MATCHES_TABLE", resourceCulture);
            }
        }
        
        public static string IDM_ALLOW_MISSED_PEAK {
            get {
                return ResourceManager.GetString("IDM_ALLOW_MISSED_PEAK", resourceCulture);
            }
        }
        
        public static string IDM_DECREASING_INTENSITY {
            get {
                return ResourceManager.GetString("IDM_DECREASING_INTENSITY", resourceCulture);
            }
        }
        
        public static string IDM_DECREASING_SCORE {
            get {
                return ResourceManager.GetString("IDM_DECREASING_SCORE", resourceCulture);
            }
        }
        
        public static string IDM_DISPLAY_COMPLEMENTARY {
            get {
                return ResourceManager.GetString("IDM_DISPLAY_COMPLEMENTARY", resourceCulture);
            }
        }
        
        public static string IDM_ET_TAG {
            get {
                return ResourceManager.GetString("IDM_ET_TAG", resourceCulture);
            }
        }
        
        public static string IDM_INCREASING_QUERY {
            get {
                return ResourceManager.GetString("IDM_INCREASING_QUERY", resourceCulture);
            }
        }
        
        public static string IDM_LOAD_UNASSIGNED {
            get {
                return ResourceManager.GetString("IDM_LOAD_UNASSIGNED", resourceCulture);
            }
        }
        
        public static string IDM_SORT_UNASSIGNED {
            get {
                return ResourceManager.GetString("IDM_SORT_UNASSIGNED", resourceCulture);
            }
        }
        
        public static string IDS_CHANGE_FORMAT_OPTIONS_TT {
            get {
                return ResourceManager.GetString("IDS_CHANGE_FORMAT_OPTIONS_TT", resourceCulture);
            }
        }
        
        public static string IDS_CHARGE {
            get {
                return ResourceManager.GetString("IDS_CHARGE", resourceCulture);
            }
        }
        
        public static string IDS_DECONVOLUTED {
            get {
                return ResourceManager.GetString("IDS_DECONVOLUTED", resourceCulture);
            }
        }
        
        public static string IDS_DENOVO_SOLUTIONS {
            get {
                return ResourceManager.GetString("IDS_DENOVO_SOLUTIONS", resourceCulture);
            }
        }
        
        public static string IDS_DIGEST {
            get {
                return ResourceManager.GetString("IDS_DIGEST", resourceCulture);
            }
        }
        
        public static string IDS_FORMAT_OPTIONS {
            get {
                return ResourceManager.GetString("IDS_FORMAT_OPTIONS", resourceCulture);
            }
        }
        
        public static string IDS_FRAGMENTATION {
            get {
                return ResourceManager.GetString("IDS_FRAGMENTATION", resourceCulture);
            }
        }
        
        public static string IDS_GROUPED_SCANS {
            get {
                return ResourceManager.GetString("IDS_GROUPED_SCANS", resourceCulture);
            }
        }
        
        public static string IDS_LOADING_PROTEIN_NODES {
            get {
                return ResourceManager.GetString("IDS_LOADING_PROTEIN_NODES", resourceCulture);
            }
        }
        
        public static string IDS_MASCOT_SEARCH_RESULT_PKL {
            get {
                return ResourceManager.GetString("IDS_MASCOT_SEARCH_RESULT_PKL", resourceCulture);
            }
        }
        
        public static string IDS_MASCOT_SEARCH_RESULTS {
            get {
                return ResourceManager.GetString("IDS_MASCOT_SEARCH_RESULTS", resourceCulture);
            }
        }
        
        public static string IDS_MASTER_SEARCH {
            get {
                return ResourceManager.GetString("IDS_MASTER_SEARCH", resourceCulture);
            }
        }
        
        public static string IDS_MSMS_FUNCTION {
            get {
                return ResourceManager.GetString("IDS_MSMS_FUNCTION", resourceCulture);
            }
        }
        
        public static string IDS_NO_ENZYME {
            get {
                return ResourceManager.GetString("IDS_NO_ENZYME", resourceCulture);
            }
        }
        
        public static string IDS_ONESCAN {
            get {
                return ResourceManager.GetString("IDS_ONESCAN", resourceCulture);
            }
        }
        
        public static string IDS_PEPTIDE_MATCH_NODE_TEXT {
            get {
                return ResourceManager.GetString("IDS_PEPTIDE_MATCH_NODE_TEXT", resourceCulture);
            }
        }
        
        public static string IDS_PEPTIDE_TABLE {
            get {
                return ResourceManager.GetString("IDS_PEPTIDE_TABLE", resourceCulture);
            }
        }
        
        public static string IDS_PEPTIDE_TT_HOMOLOGY {
            get {
                return ResourceManager.GetString("IDS_PEPTIDE_TT_HOMOLOGY", resourceCulture);
            }
        }
        
        public static string IDS_PEPTIDE_TT_IDENTITY {
            get {
                return ResourceManager.GetString("IDS_PEPTIDE_TT_IDENTITY", resourceCulture);
            }
        }
        
        public static string IDS_PEPTIDE_TT_INSTR {
            get {
                return ResourceManager.GetString("IDS_PEPTIDE_TT_INSTR", resourceCulture);
            }
        }
        
        public static string IDS_PEPTIDE_TT_ITMODS {
            get {
                return ResourceManager.GetString("IDS_PEPTIDE_TT_ITMODS", resourceCulture);
            }
        }
        
        public static string IDS_PEPTIDE_TT_MREXP_CALC {
            get {
                return ResourceManager.GetString("IDS_PEPTIDE_TT_MREXP_CALC", resourceCulture);
            }
        }
        
        public static string IDS_PEPTIDE_TT_MZ {
            get {
                return ResourceManager.GetString("IDS_PEPTIDE_TT_MZ", resourceCulture);
            }
        }
        
        public static string IDS_PEPTIDE_TT_PEPTOL {
            get {
                return ResourceManager.GetString("IDS_PEPTIDE_TT_PEPTOL", resourceCulture);
            }
        }
        
        public static string IDS_PEPTIDE_TT_QUERY {
            get {
                return ResourceManager.GetString("IDS_PEPTIDE_TT_QUERY", resourceCulture);
            }
        }
        
        public static string IDS_PEPTIDE_TT_VARMODS {
            get {
                return ResourceManager.GetString("IDS_PEPTIDE_TT_VARMODS", resourceCulture);
            }
        }
        
        public static string IDS_PROTEIN_NODE_PKL_TREE {
            get {
                return ResourceManager.GetString("IDS_PROTEIN_NODE_PKL_TREE", resourceCulture);
            }
        }
        
        public static string IDS_PROTEIN_TREE_PROTEIN {
            get {
                return ResourceManager.GetString("IDS_PROTEIN_TREE_PROTEIN", resourceCulture);
            }
        }
        
        public static string IDS_SAMESET {
            get {
                return ResourceManager.GetString("IDS_SAMESET", resourceCulture);
            }
        }
        
        public static string IDS_SCANCLASS_CALIB {
            get {
                return ResourceManager.GetString("IDS_SCANCLASS_CALIB", resourceCulture);
            }
        }
        
        public static string IDS_SCANCLASS_DIA_MS {
            get {
                return ResourceManager.GetString("IDS_SCANCLASS_DIA_MS", resourceCulture);
            }
        }
        
        public static string IDS_SCANCLASS_DIA_MSMS {
            get {
                return ResourceManager.GetString("IDS_SCANCLASS_DIA_MSMS", resourceCulture);
            }
        }
        
        public static string IDS_SCANCLASS_MS {
            get {
                return ResourceManager.GetString("IDS_SCANCLASS_MS", resourceCulture);
            }
        }
        
        public static string IDS_SCANCLASS_MSMS {
            get {
                return ResourceManager.GetString("IDS_SCANCLASS_MSMS", resourceCulture);
            }
        }
        
        public static string IDS_SCANCLASS_NG {
            get {
                return ResourceManager.GetString("IDS_SCANCLASS_NG", resourceCulture);
            }
        }
        
        public static string IDS_SCANCLASS_NL {
            get {
                return ResourceManager.GetString("IDS_SCANCLASS_NL", resourceCulture);
            }
        }
        
        public static string IDS_SCANCLASS_SIM {
            get {
                return ResourceManager.GetString("IDS_SCANCLASS_SIM", resourceCulture);
            }
        }
        
        public static string IDS_SCANCLASS_SRM {
            get {
                return ResourceManager.GetString("IDS_SCANCLASS_SRM", resourceCulture);
            }
        }
        
        public static string IDS_SCANCLASS_UNKNOWN {
            get {
                return ResourceManager.GetString("IDS_SCANCLASS_UNKNOWN", resourceCulture);
            }
        }
        
        public static string IDS_SCANCLASS_ZOOM {
            get {
                return ResourceManager.GetString("IDS_SCANCLASS_ZOOM", resourceCulture);
            }
        }
        
        public static string IDS_SEARCH_HEADER {
            get {
                return ResourceManager.GetString("IDS_SEARCH_HEADER", resourceCulture);
            }
        }
        
        public static string IDS_SEQUENCETAGTREE {
            get {
                return ResourceManager.GetString("IDS_SEQUENCETAGTREE", resourceCulture);
            }
        }
        
        public static string IDS_SOURCE_SUMMED_SCAN_TEXT {
            get {
                return ResourceManager.GetString("IDS_SOURCE_SUMMED_SCAN_TEXT", resourceCulture);
            }
        }
        
        public static string IDS_SUBSET {
            get {
                return ResourceManager.GetString("IDS_SUBSET", resourceCulture);
            }
        }
        
        public static string IDS_TT_DATABASE {
            get {
                return ResourceManager.GetString("IDS_TT_DATABASE", resourceCulture);
            }
        }
        
        public static string IDS_TT_EMPAI {
            get {
                return ResourceManager.GetString("IDS_TT_EMPAI", resourceCulture);
            }
        }
        
        public static string IDS_TT_LIBRARY_PEPTIDE_IDENTITY {
            get {
                return ResourceManager.GetString("IDS_TT_LIBRARY_PEPTIDE_IDENTITY", resourceCulture);
            }
        }
        
        public static string IDS_TT_MASCOT_PEPTIDE_HOMOLOGY {
            get {
                return ResourceManager.GetString("IDS_TT_MASCOT_PEPTIDE_HOMOLOGY", resourceCulture);
            }
        }
        
        public static string IDS_TT_MASCOT_PEPTIDE_IDENTITY {
            get {
                return ResourceManager.GetString("IDS_TT_MASCOT_PEPTIDE_IDENTITY", resourceCulture);
            }
        }
        
        public static string IDS_TT_PMFEXPECT {
            get {
                return ResourceManager.GetString("IDS_TT_PMFEXPECT", resourceCulture);
            }
        }
        
        public static string IDS_TT_PROTEIN {
            get {
                return ResourceManager.GetString("IDS_TT_PROTEIN", resourceCulture);
            }
        }
        
        public static string IDS_TT_SCAN_CLASS {
            get {
                return ResourceManager.GetString("IDS_TT_SCAN_CLASS", resourceCulture);
            }
        }
        
        public static string IDS_TT_SCAN_MSLEVEL {
            get {
                return ResourceManager.GetString("IDS_TT_SCAN_MSLEVEL", resourceCulture);
            }
        }
        
        public static string IDS_TT_SCAN_POLARITY {
            get {
                return ResourceManager.GetString("IDS_TT_SCAN_POLARITY", resourceCulture);
            }
        }
        
        public static string IDS_TWOSCANS {
            get {
                return ResourceManager.GetString("IDS_TWOSCANS", resourceCulture);
            }
        }
        
        public static string IDS_UNASSIGNED {
            get {
                return ResourceManager.GetString("IDS_UNASSIGNED", resourceCulture);
            }
        }
        
        public static string TASK_RESTORING_PROJECT_SELECTION {
            get {
                return ResourceManager.GetString("TASK_RESTORING_PROJECT_SELECTION", resourceCulture);
            }
        }
        
        public static string TASK_SEARCH_TREE {
            get {
                return ResourceManager.GetString("TASK_SEARCH_TREE", resourceCulture);
            }
        }
        
        public static string TEXT_SUMMEDSCANS {
            get {
                return ResourceManager.GetString("TEXT_SUMMEDSCANS", resourceCulture);
            }
        }
        
        public static string TITLE_CALCULATOR_TAB {
            get {
                return ResourceManager.GetString("TITLE_CALCULATOR_TAB", resourceCulture);
            }
        }
        
        public static string TITLE_PEAKLISTS_TAB {
            get {
                return ResourceManager.GetString("TITLE_PEAKLISTS_TAB", resourceCulture);
            }
        }
        
        public static string TITLE_PRECURSORS_TAB {
            get {
                return ResourceManager.GetString("TITLE_PRECURSORS_TAB", resourceCulture);
            }
        }
        
        public static string TITLE_PROTEINS_TAB {
            get {
                return ResourceManager.GetString("TITLE_PROTEINS_TAB", resourceCulture);
            }
        }
        
        public static string TITLE_SEARCHES_TAB {
            get {
                return ResourceManager.GetString("TITLE_SEARCHES_TAB", resourceCulture);
            }
        }
        
        public static string TITLE_SOURCE_TAB {
            get {
                return ResourceManager.GetString("TITLE_SOURCE_TAB", resourceCulture);
            }
        }
    }
}
