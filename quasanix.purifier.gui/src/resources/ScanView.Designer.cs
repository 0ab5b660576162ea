namespace quasanix.purifier.gui.resources {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class ScanView {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ScanView() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("quasanix.purifier.gui.resources.ScanView", typeof(ScanView).Assembly);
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
        
        public static string IDM_C_TERM_LADDER {
            get {
                return ResourceManager.GetString("IDM_C_TERM_LADDER", resourceCulture);
            }
        }
        
        public static string IDM_DELETE {
            get {
                return ResourceManager.GetString("IDM_DELETE", resourceCulture);
            }
        }
        
        public static string IDM_EXTEND {
            get {
                return ResourceManager.GetString("IDM_EXTEND", resourceCulture);
            }
        }
        
        public static string IDM_IONSERIES {
            get {
                return ResourceManager.GetString("IDM_IONSERIES", resourceCulture);
            }
        }
        
        public static string IDM_N_TERM_LADDER {
            get {
                return ResourceManager.GetString("IDM_N_TERM_LADDER", resourceCulture);
            }
        }
        
        public static string IDM_SELECT {
            get {
                return ResourceManager.GetString("IDM_SELECT", resourceCulture);
            }
        }
        
        public static string IDM_START_SEQUENCE_TAG {
            get {
                return ResourceManager.GetString("IDM_START_SEQUENCE_TAG", resourceCulture);
            }
        }
        
        public static string IDS_CHARGESTATE {
            get {
                return ResourceManager.GetString("IDS_CHARGESTATE", resourceCulture);
            }
        }
        
        public static string IDS_DASH {
            get {
                return ResourceManager.GetString("IDS_DASH", resourceCulture);
            }
        }
        
        public static string IDS_DASH_DOT {
            get {
                return ResourceManager.GetString("IDS_DASH_DOT", resourceCulture);
            }
        }
        
        public static string IDS_DASH_DOT_DOT {
            get {
                return ResourceManager.GetString("IDS_DASH_DOT_DOT", resourceCulture);
            }
        }
        
        public static string IDS_DOT {
            get {
                return ResourceManager.GetString("IDS_DOT", resourceCulture);
            }
        }
        
        public static string IDS_NONE {
            get {
                return ResourceManager.GetString("IDS_NONE", resourceCulture);
            }
        }
        
        public static string IDS_TT_AREA {
            get {
                return ResourceManager.GetString("IDS_TT_AREA", resourceCulture);
            }
        }
        
        public static string IDS_TT_CALIBRATION {
            get {
                return ResourceManager.GetString("IDS_TT_CALIBRATION", resourceCulture);
            }
        }
        
        public static string IDS_TT_CYCLE {
            get {
                return ResourceManager.GetString("IDS_TT_CYCLE", resourceCulture);
            }
        }
        
        public static string IDS_TT_EVENT {
            get {
                return ResourceManager.GetString("IDS_TT_EVENT", resourceCulture);
            }
        }
        
        public static string IDS_TT_EXPERIMENT {
            get {
                return ResourceManager.GetString("IDS_TT_EXPERIMENT", resourceCulture);
            }
        }
        
        public static string IDS_TT_FUNCTION {
            get {
                return ResourceManager.GetString("IDS_TT_FUNCTION", resourceCulture);
            }
        }
        
        public static string IDS_TT_INDEX {
            get {
                return ResourceManager.GetString("IDS_TT_INDEX", resourceCulture);
            }
        }
        
        public static string IDS_TT_MSLEVEL {
            get {
                return ResourceManager.GetString("IDS_TT_MSLEVEL", resourceCulture);
            }
        }
        
        public static string IDS_TT_MSMSSCAN {
            get {
                return ResourceManager.GetString("IDS_TT_MSMSSCAN", resourceCulture);
            }
        }
        
        public static string IDS_TT_MSX_SCAN {
            get {
                return ResourceManager.GetString("IDS_TT_MSX_SCAN", resourceCulture);
            }
        }
        
        public static string IDS_TT_NEGPOLARITY {
            get {
                return ResourceManager.GetString("IDS_TT_NEGPOLARITY", resourceCulture);
            }
        }
        
        public static string IDS_TT_PERIOD {
            get {
                return ResourceManager.GetString("IDS_TT_PERIOD", resourceCulture);
            }
        }
        
        public static string IDS_TT_POS {
            get {
                return ResourceManager.GetString("IDS_TT_POS", resourceCulture);
            }
        }
        
        public static string IDS_TT_POSPOLARITY {
            get {
                return ResourceManager.GetString("IDS_TT_POSPOLARITY", resourceCulture);
            }
        }
        
        public static string IDS_TT_RTTIME {
            get {
                return ResourceManager.GetString("IDS_TT_RTTIME", resourceCulture);
            }
        }
        
        public static string IDS_TT_SCANID {
            get {
                return ResourceManager.GetString("IDS_TT_SCANID", resourceCulture);
            }
        }
        
        public static string IDS_TT_SEGMENT {
            get {
                return ResourceManager.GetString("IDS_TT_SEGMENT", resourceCulture);
            }
        }
        
        public static string IDS_TT_SURVEYSCAN {
            get {
                return ResourceManager.GetString("IDS_TT_SURVEYSCAN", resourceCulture);
            }
        }
        
        public static string IDS_TT_ZOOMSCAN {
            get {
                return ResourceManager.GetString("IDS_TT_ZOOMSCAN", resourceCulture);
            }
        }
        
        public static string SCAN_TITLE_FORMAT {
            get {
                return ResourceManager.GetString("SCAN_TITLE_FORMAT", resourceCulture);
            }
        }
        
        public static string SUMMED_SCAN_TITLE_FORMAT {
            get {
                return ResourceManager.GetString("SUMMED_SCAN_TITLE_FORMAT", resourceCulture);
            }
        }
        
        public static string TIC_TITLE_FORMAT {
            get {
                return ResourceManager.GetString("TIC_TITLE_FORMAT", resourceCulture);
            }
        }
    }
}
