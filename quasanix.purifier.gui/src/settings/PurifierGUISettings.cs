using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

using Alphaleonis.Win32.Filesystem;

using quasanix.purifier.gui.ScanView;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.settings;
using quasanix.purifier_api.Settings;

using PurifierApiExtensionMethods;

using RoverLibLib;

namespace quasanix.purifier.gui.settings
{
    /// <summary>
    ///  Class to hold global settings for Distiller.  There should only 
    ///  be one instance of this class that holds all of Distiller's settings.
    ///  However, the intention is that this class be instantiated later, and not at the
    ///  same time as other global settings class, to avoid an application SetToMode at the 
    ///  start of execution that sets some initial properties before the GUI mode is known.
    ///  SetToMode is a template function that behaves different based on the type of the
    ///  class and therefore must not be called before final initialising.
    /// </summary>
    public class PurifierGUISettings : INotifyPropertyChanged
    {
        /// <summary>
        /// Static reference to a <typeparamref name="IPurifierGUIApplication"/> instance to 
        /// be used when the GUI is running in either STANDALONE_VIEWER or USER_VIEWER mode.
        /// </summary>
        static IPurifierGUIApplication application_;

        /// <summary>
        /// Returns the instance of <typeparamref name="IPurifierGUIApplication"/> to be used 
        /// in STANDALONE_VIEWER or USER_VIEWER mode.
        /// </summary>
        internal static IPurifierGUIApplication PurifierApplication
        {
            get
            {
                // Caches the main window only when it is read on the UI thread and implements the
                // interface; until then every call returns null and checks again.
                if (application_ == null && GUIUtils.IsUIThread && Application.Current.MainWindow != null && Application.Current.MainWindow is IPurifierGUIApplication)
                {
                    application_ = Application.Current.MainWindow as IPurifierGUIApplication;
                }
                return application_;
            }
        }

        internal static int CopyrightYear = 2023;
        internal static readonly Int32 QuantitationTablesDecimalPlaces = 4;
        public event PropertyChangedEventHandler PropertyChanged;

        // Holds settings that might be used at different places in the application 
        // e.g. a key to store the height of the peptideview, that is probably be used
        // in both PMF and MIS 
        private Dictionary<SettingKeys_e, Object> settings_;
        /// <summary>
        /// The registry value name for each key comes from SettingsExtensionMethods.GetRegistryKey,
        /// so a new key needs a case there as well.
        /// </summary>
        public enum SettingKeys_e
        {
            WidthMIS,
            WidthPMF,
            WidthSQ,
            HeightMIS,
            HeightPMF,
            HeightSQ
        }

        /// <summary>
        /// Holds the location of the processing folder, that has the default one lots of configuration data is stored in
        /// this folder and can be changed by the user.
        /// </summary>
        string processingOptionFolder_;
        internal string ProcessingOptionFolder
        {
            get
            {
                // Null or whitespace counts as unset, so the registry is read again, with the
                // common application data path as the default.
                if (processingOptionFolder_.IsNullOrWhiteSpace())
                {
                    processingOptionFolder_ = 
                        RegistryHelper.ReadString("Settings", "ProcessingOptionFolder", 
                                                  Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "QuasaNix\\Mascot Distiller\\processing options"));
                }
                return processingOptionFolder_;
            }
            // The registry is written and the change raised only when the value actually differs.
            set
            {
                if (processingOptionFolder_ != value)
                {
                    processingOptionFolder_ = value;
                    RegistryHelper.WriteString("Settings", "ProcessingOptionFolder", processingOptionFolder_);
                    raisePropertyChanged("ProcessingOptionFolder");
                }
            }
        }

        /// <summary>
        ///  object for thread synchronization.
        /// </summary>
        static object expandingAllLock_ = new object();

        /// <summary>
        /// boolean value for expandAll is called on both the RawRui and the DataFile for thread safety.
        /// </summary>
        static bool expandingAll_ = false;
        /// <summary>
        /// Guarded by a static lock so that threads reading and writing the flag see the current
        /// value.
        /// </summary>
        internal static bool IsExpandingAllCalled
        {
            get
            {
                lock (expandingAllLock_)
                {
                    return expandingAll_;
                }
            }
            set
            {
                lock (expandingAllLock_)
                {
                    expandingAll_ = value;
                }
            }
        }

        /// <summary>
        /// Flag to identify the users preference when loading a sequence that we already have 
        /// cached config files.  If this flag is set to true, then always re-use these cached 
        /// config files, if false, then display the question again.
        /// </summary>
        internal bool IsUseCachedConfigFiles { get; set; } = true;

        internal bool IsShowUseCachedConfigFilesAgain
        {
            get
            {
                // If DontDisplayUseConfigFromCache is 0, then we're still asking the Use cached config files question.
                return (RegistryHelper.ReadInt("Settings", "DontDisplayUseConfigFromCache", 0) == 0);
            }
        }

        /// <summary>
        /// Flag to identify the users preference when loading a .dat/.rov file that has cached 
        /// config files.  If this flag is set to true, then always re-use these cached 
        /// config files, if false, then display the question again.
        /// </summary>
        internal bool IsUsedFileConfigFiles { get; set; } = true;

        internal bool IsShowUseFileConfigFilesAgain
        {
            get
            {
                // If DontDisplayUseConfigFromFile is 0, then we're still asking the Use cached config files question.
                return (RegistryHelper.ReadInt("Settings", "DontDisplayUseConfigFromFile", 0) == 0);
            }
        }

        // Whether the user ticked "don't show again" on these warnings; each name is also the
        // registry key (under Settings) that its DismissableDlg keeps.
        internal static bool DontDisplayChargeStateWarning { get { return RegistryHelper.ReadInt("Settings", nameof(DontDisplayChargeStateWarning), 0) != 0; } }
        internal static bool DontDisplayIMServerPklWarning { get { return RegistryHelper.ReadInt("Settings", nameof(DontDisplayIMServerPklWarning), 0) != 0; } }
        internal static bool DontDisplayIMServerVersionWarning { get { return RegistryHelper.ReadInt("Settings", nameof(DontDisplayIMServerVersionWarning), 0) != 0; } }

        /// <summary>
        /// Private member variable to hold the last selected file paths based on the 
        /// supported file formats that we can open in the GUI.
        /// </summary>
        private Dictionary<FileType, string> lastSelectedPath_;
        private RegistrySettings registry_;

        string lastSelectedRovPath_;
        internal string LastSelectedRovProjectPath
        {
            get
            {
                // Reports empty only before construction has created the dictionary; the
                // dictionary's contents are never used here.
                if (lastSelectedPath_ == null)
                    return string.Empty;
                return lastSelectedRovPath_;
            }
            // Persists through the Rover registry key first, then updates the cached field and
            // notifies.
            set
            {
                this.SetLastSelectedPath(FileTypes.GetSupportedFileTypes().GetFileType(FileTypes.FileType_e.Rover), value);
                lastSelectedRovPath_ = value;
                raisePropertyChanged("LastSelectedRovProjectPath");
            }
        }

        bool displayedMassRangeLocked_;
        internal bool IsDisplayedMassRangeLocked
        {
            get { return displayedMassRangeLocked_; }
            set
            {
                displayedMassRangeLocked_ = value;
                raisePropertyChanged("IsDisplayedMassRangeLocked");
            }
        }
        internal PurifierGUISettings()
            : base()
        {
            lastSelectedPath_ = new Dictionary<FileType, string>();
            settings_ = new Dictionary<SettingKeys_e, object>();
            this.lastSelectedRovPath_ = string.Empty;
            registry_ = new RegistrySettings();
        }

        /// <summary>
        /// Gets the last path used for the specified file format.
        /// </summary>
        /// <param name="format"></param>
        /// <returns></returns>
        internal string GetLastSelectedPath(FileType format)
        {
            // Reads the registry on every call through GetRegistryValue, so folders saved after
            // start-up are picked up.
            if (registry_ != null)
                return registry_.GetRegistryValue(format);
            return string.Empty;
        }
        

        /// <summary>
        /// Sets the last path used for the specified file format.
        /// </summary>
        /// <param name="format"></param>
        /// <param name="path"></param>
        internal void SetLastSelectedPath(FileType format, string path)
        {
            // Writes only the primary key; the alternative key is never written, so a format that
            // falls back keeps reading the other format's folder until it saves its own.
            RegistryHelper.WriteString("Settings", format.RegistryKey, path);
        }

        internal static bool CanScanViewShowIntactCrosslinks
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Helper property to return if the session is running in desktop viewer mode or (MRE/MSS)
        /// </summary>
        internal static bool IsViewerMode => PurifierApiEnvironment.IsViewerMode;

        /// <summary>
        /// Helper property to return if the session is running in the core configuration
        /// </summary>
        internal static bool IsCoreGUI
        {
            get
            {
                return PurifierApiEnvironment.IsCoreGUI;
            }
        }
        /// <summary>
        /// Helper property to return if the session is running in the search toolbox configuration
        /// </summary>
        internal static bool IsSearchToolbox
        {
            get
            {
                return PurifierApiEnvironment.IsSearchToolbox;
            }
        }
        /// <summary>
        /// Helper property to return if the session is running in the quantitation toolbox configuration
        /// </summary>
        internal static bool IsQuantitationToolbox
        {
            get
            {
                return PurifierApiEnvironment.IsQuantitationToolbox;
            }
        }
        /// <summary>
        /// Helper property to return if the session is running in the daemon toolbox configuration
        /// </summary>
        internal static bool IsDaemonToolbox
        {
            get
            {
                return PurifierApiEnvironment.IsDaemonToolbox;
            }
        }

        internal static Version RoverLibVersion
        {
            get
            {
                // A fresh library object is created on every read of this property.
                RoverXIC roverLib = new RoverXIC();
                try
                {
                    // Read by late-bound reflection, so a library without the property, or an
                    // unparsable string, ends in the catch and yields null.
                    return new Version(roverLib.GetType().InvokeMember("LibraryVersionString", BindingFlags.GetProperty, null, roverLib, null).ToString());
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        internal static Version ScanViewVersion
        {
            get
            {
                PurifierTICView scanView = new PurifierTICView();
                try
                {
                    // This first reflective read only tests that the property exists; the real
                    // values are read typed after the try.
                    scanView.ScanViewer.GetType().InvokeMember("MajorVersion", BindingFlags.GetProperty, null, scanView.ScanViewer, null);
                }
                catch
                {
                    return null;
                }

                // Built from four parts: major, minor, build and revision.
                return new Version(scanView.ScanViewer.MajorVersion, scanView.ScanViewer.MinorVersion, scanView.ScanViewer.BuildVersion, scanView.ScanViewer.BuildQFEVersion);
            }
        }

        internal static bool CheckRoverLibVersion(out string errorMessage)
        {
            Version minimum = new Version(2, 7, 104);
            Version optimum = new Version(2, 8, 99);

            errorMessage = string.Empty;

            // A null version from RoverLibVersion is passed straight to CheckLibraryVersion, which
            // has to handle it.
            return Versions.CheckLibraryVersion("RoverLib", RoverLibVersion, minimum, optimum, out errorMessage);
        }

        internal static bool CheckScanViewVersion(out string errorMessage)
        {
            Version minimum = new Version(2, 7, 104);
            Version optimum = new Version(2, 8, 99);

            errorMessage = string.Empty;

            return Versions.CheckLibraryVersion("ScanView", ScanViewVersion, minimum, optimum, out errorMessage);
        }

        /// <summary>
        /// Verifies that the PurifierAPI.dll matches the version that this application
        /// was compiled against.  
        /// </summary>
        /// <param name="errorMessage">
        /// The errors that would be generated if there is a mismatch with an expected version.
        /// </param>
        /// <returns>True if the found version is ok, false if there is a mismatch error</returns>
        public static bool CheckPurifierAPIVersion(out string errorMessage)
        {
            errorMessage = string.Empty;
            // The minimum includes a revision (242), so an API at 2.8.3 with a lower revision
            // fails the check.
            Version minimum = new Version(2, 8, 3, 242);
            Version optimum = new Version(2, 8, 99);

            return Versions.CheckLibraryVersion("PurifierAPI", Versions.PurifierApiVersion, minimum, optimum, out errorMessage);
        }

        private void raisePropertyChanged(string p)
        {
            // Only the property name is passed; names must match the property names exactly for
            // bindings to update.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(p));
        }
    }
}
