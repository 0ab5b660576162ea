namespace quasanix.purifier.gui.Properties {
    // The drawing-method, TIC-unit, TIC-cursor and spot-marker settings are added at run time by
    // PurifierProperties.initProperties, so they are not declared here.
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "15.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("10")]
        public int FontSize {
            get {
                return ((int)(this["FontSize"]));
            }
            set {
                this["FontSize"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("White")]
        public global::System.Drawing.Color clrScanBackground {
            get {
                return ((global::System.Drawing.Color)(this["clrScanBackground"]));
            }
            set {
                this["clrScanBackground"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Black")]
        public global::System.Drawing.Color clrScanText {
            get {
                return ((global::System.Drawing.Color)(this["clrScanText"]));
            }
            set {
                this["clrScanText"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Silver")]
        public global::System.Drawing.Color clrScanGrid {
            get {
                return ((global::System.Drawing.Color)(this["clrScanGrid"]));
            }
            set {
                this["clrScanGrid"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Blue")]
        public global::System.Drawing.Color clrScanScan {
            get {
                return ((global::System.Drawing.Color)(this["clrScanScan"]));
            }
            set {
                this["clrScanScan"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool ScanShowOverView {
            get {
                return ((bool)(this["ScanShowOverView"]));
            }
            set {
                this["ScanShowOverView"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Red")]
        public global::System.Drawing.Color clrChargeState {
            get {
                return ((global::System.Drawing.Color)(this["clrChargeState"]));
            }
            set {
                this["clrChargeState"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public int MaxChargeState {
            get {
                return ((int)(this["MaxChargeState"]));
            }
            set {
                this["MaxChargeState"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public int ChargeStateTicks {
            get {
                return ((int)(this["ChargeStateTicks"]));
            }
            set {
                this["ChargeStateTicks"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("4")]
        public int ChargeStateDistance {
            get {
                return ((int)(this["ChargeStateDistance"]));
            }
            set {
                this["ChargeStateDistance"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Green")]
        public global::System.Drawing.Color clrResidues {
            get {
                return ((global::System.Drawing.Color)(this["clrResidues"]));
            }
            set {
                this["clrResidues"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Red")]
        public global::System.Drawing.Color clrModResidues {
            get {
                return ((global::System.Drawing.Color)(this["clrModResidues"]));
            }
            set {
                this["clrModResidues"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AutoRangeYScan {
            get {
                return ((bool)(this["AutoRangeYScan"]));
            }
            set {
                this["AutoRangeYScan"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        public int NumDeciScan {
            get {
                return ((int)(this["NumDeciScan"]));
            }
            set {
                this["NumDeciScan"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Red")]
        public global::System.Drawing.Color clrTICCursor {
            get {
                return ((global::System.Drawing.Color)(this["clrTICCursor"]));
            }
            set {
                this["clrTICCursor"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("White")]
        public global::System.Drawing.Color clrTICBackground {
            get {
                return ((global::System.Drawing.Color)(this["clrTICBackground"]));
            }
            set {
                this["clrTICBackground"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Blue")]
        public global::System.Drawing.Color clrTICScan {
            get {
                return ((global::System.Drawing.Color)(this["clrTICScan"]));
            }
            set {
                this["clrTICScan"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Black")]
        public global::System.Drawing.Color clrTICText {
            get {
                return ((global::System.Drawing.Color)(this["clrTICText"]));
            }
            set {
                this["clrTICText"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AutoRangeYTIC {
            get {
                return ((bool)(this["AutoRangeYTIC"]));
            }
            set {
                this["AutoRangeYTIC"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool TICShowOverView {
            get {
                return ((bool)(this["TICShowOverView"]));
            }
            set {
                this["TICShowOverView"] = value;
            }
        }
    }
}
