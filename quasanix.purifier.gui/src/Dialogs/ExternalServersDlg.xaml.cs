/*
 * Edits the Mascot, BLAST and MS-BLAST server settings of either the application defaults or one
 * open project. Which one is decided by whether the constructor received a live project document.
 * The constructor builds the Save/OK drop-down menu, then gives each server panel the matching
 * section of the chosen preferences and listens to its change notifications to mark the dialog as
 * edited. Save/OK closes the dialog with an OK action, while Save As and Load/Restore act on the
 * defaults: writing them to an RST file, copying the project's settings into them, or loading them
 * from another file. The public Apply and IsUpdated methods let code outside the dialog push or
 * query each panel's edits.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Alphaleonis.Win32.Filesystem;
using DevExpress.Xpf.Core;
using quasanix.purifier_api.distillerdata;
using DE = quasanix.denovo;
using System.ComponentModel;
using PurifierApiExtensionMethods;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Help;
using WinForms = System.Windows.Forms;
using quasanix.purifier.gui.Lib;

namespace quasanix.purifier.gui.Dialogs
{
    /// <summary>
    /// Interaction logic for ExternalServersDlg.xaml
    /// </summary>
    public partial class ExternalServersDlg : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Null means the dialog edits the application defaults. It is set only from a project
        /// document that was not closed when the dialog was built, and is never reassigned
        /// afterwards, so the mode stays fixed for the dialog's lifetime.
        /// </summary>
        private GUIProjectDocument projectDocument_ = null;

        /// <summary>
        /// Cached result of FindParentWindow, filled on first use of ParentWindow.
        /// </summary>
        private IPurifierGUIApplication parentWindow_;

        /// <summary>
        /// Menu items shown under the Save/OK button, built in the constructor before
        /// InitializeComponent runs.
        /// </summary>
        private StackPanel popupContents_;

        /// <summary>
        /// Edited flag behind IsChanged and the trailing "*" in DlgTitle.
        /// </summary>
        private bool changed_ = false;
        private Visibility blastServerVisibility_ = Visibility.Visible;
        
        /// <summary>
        /// whether the settings have been updated or not
        /// </summary>
        private bool IsChanged
        {
            get
            {
                return changed_;
            }
            set
            {
                if (changed_ != value)
                {
                    changed_ = value;
                    //NB: if changed property is updated then update the title string
                    raisePropertyChanged("DlgTitle");
                }
            }
        }

        /// <summary>
        /// Return the parent window
        /// </summary>
        internal IPurifierGUIApplication ParentWindow
        {
            get
            {
                if (parentWindow_ == null)
                    parentWindow_ = this.FindParentWindow();

                return parentWindow_;
            }
        }
        /// <summary>
        /// Get the required preferences
        /// </summary>
        internal DistillerData2 Preferences
        {
            get
            {
                // In default mode this reads ParentWindow.DefaultPreferences on every call, so
                // replacing that object (as Load From does) changes what later reads return; in
                // project mode it is the project's own DistillerData.
                return IsDefaultPreferences ? ParentWindow.DefaultPreferences : projectDocument_.ProjectManager.DistillerData;
            }
        }

        /// <summary>
        /// Which action has been selected
        /// </summary>
        internal PreferencesDlg.SelectedAction ReturnAction { get; private set; }
        #region Bindable Properties

        public Visibility BLASTServersVisible
        {
            get
            {
                return blastServerVisibility_;
            }
            set
            {
                if (blastServerVisibility_ != value)
                {
                    blastServerVisibility_ = value;
                    raisePropertyChanged("BLASTServersVisible");
                }
            }


        }

        public bool IsDefaultPreferences
        {
            // True exactly when no open project document was given to the constructor.
            get { return projectDocument_ == null; }
        }

        public string SaveOrOkTxt
        {
            get
            {
                return IsDefaultPreferences ? Purifier.TXT_SAVE : Purifier.TXT_OK;
            }
        }

        /// <summary>
        /// Canel button text
        /// </summary>
        public string CancelTxt
        {
            get { return Purifier.TXT_CANCEL; }
        }

        /// <summary>
        /// Get the help button text
        /// </summary>
        public string HelpTxt
        {
            get { return Purifier.TXT_HELP; }
        }

        public string DlgTitle
        {
            get
            {
                // Default mode formats the default-servers text with the file-name part of the
                // defaults' RST path; project mode uses the project title. Example: a project
                // titled X with panel edits gives the IDS_EXTERNAL_SERVERS text for X followed by
                // "*".
                return string.Format("{0}{1}",
                    IsDefaultPreferences
                        ? string.Format(Purifier.IDS_DEFAULT_EXTERNAL_SERVERS,
                            Path.GetFileName(Preferences.RSTFilePath))
                        : string.Format(Purifier.IDS_EXTERNAL_SERVERS, projectDocument_.ProjectManager.Title),
                    changed_ ? "*" : "");
            }
        }

        public string MascotServerTabHeader
        {
            get { return Purifier.TXT_MASCOT_SERVER; }
        }

        public string BlastServerTabHeader
        {
            get { return Purifier.IDS_BLASTSERVER; }
        }

        public string MSBlastServerTabHeader
        {
            get { return Purifier.IDS_MSBLASTSERVER;   }
        }

        /// <summary>
        /// Gets the popup contents for SaveOk button with the correct event handlers
        /// </summary>
        public StackPanel SaveOkPopupContents
        {
            get { return popupContents_; }

            set 
            {
                if (popupContents_ != value)
                {
                    popupContents_ = value;
                    raisePropertyChanged("SaveOkPopupContents");
                }
            }
        }

        public MascotServersPanel MascotServersConfigDlg
        {
            get
            {
                return mascotPanel_;
            }
        }
        #endregion
        /// <summary>
        /// Initialisation constructor
        /// </summary>
        public ExternalServersDlg(GUIProjectDocument document = null)
        {
            // A closed document is treated as absent, so the dialog falls back to editing the
            // defaults.
            if (document != null && !document.IsClosed)
                projectDocument_ = document;

            #region Save Popup Data

            popupContents_ = new StackPanel();

            MenuItem subSave = new MenuItem();
            // The item text comes from SaveOrOkTxt: Save in default mode, OK for a project.
            subSave.SetBinding(HeaderedItemsControl.HeaderProperty, new Binding("SaveOrOkTxt") { Source = this });
            subSave.Click += save__Click;
            // Each menu item, and the main button after InitializeComponent, is disabled in viewer
            // mode.
            subSave.IsEnabled = !settings.PurifierGUISettings.IsViewerMode;

            popupContents_.Children.Add(subSave);

            MenuItem subSaveAs = new MenuItem();
            // In project mode this item copies the project's settings into the defaults rather
            // than saving to a chosen file; see saveAs_Click.
            subSaveAs.Header = IsDefaultPreferences ? Purifier.IDS_SAVE_AS : Purifier.IDS_SAVE_AS_DEFAULTS;
            subSaveAs.Click += saveAs_Click;
            subSaveAs.IsEnabled = !settings.PurifierGUISettings.IsViewerMode;

            popupContents_.Children.Add(subSaveAs);

            MenuItem subLoad = new MenuItem();
            // In project mode the same item resets the panels to defaults instead of loading a
            // file; see loadFrom_Click.
            subLoad.Header = IsDefaultPreferences ? Purifier.IDS_LOAD_FROM : Purifier.IDS_RESTORE_DEFAULTS;
            subLoad.Click += loadFrom_Click;
            subLoad.IsEnabled = !settings.PurifierGUISettings.IsViewerMode;
            popupContents_.Children.Add(subLoad);

            SaveOkPopupContents = popupContents_;

            #endregion

            InitializeComponent();

            saveOkButton_.IsEnabled = !settings.PurifierGUISettings.IsViewerMode;

            // Each panel gets the matching section of Preferences. The shared handler marks the
            // dialog as edited on any panel property change.
            mascotPanel_.Servers = Preferences.MascotServers;
            mascotPanel_.PropertyChanged +=panel_PropertyChanged;

            blastPanel_.Servers = Preferences.BlastPrefs;
            blastPanel_.PropertyChanged += panel_PropertyChanged;

            msblastPanel_.Servers = Preferences.MSBlastPrefs;
            msblastPanel_.PropertyChanged += panel_PropertyChanged;

            HelpProvider.SetHelpString(this, "Documents/External_Servers.htm");
        }

        public bool ApplyMascotServerChanges(out bool activeServerUpdated, out bool activeServerURLChanged)
        {
            activeServerUpdated = false;
            activeServerURLChanged = false;

            // The out flags are preset to false and then set by the Mascot panel, which reports
            // whether the active server was updated and whether its URL changed.
            return mascotPanel_.ApplyChanges(out activeServerUpdated, out activeServerURLChanged);
        }

        public bool IsBlastPreferencesUpdated()
        {
            // Only reports the panel's own change flag; nothing is applied.
            return blastPanel_.IsChanged;
        }

        public bool IsMSBlastPreferencesUpdated()
        {
            return msblastPanel_.IsChanged;
        }

        public bool ApplyBlastServerChanges()
        {
            return blastPanel_.ApplyChanges();
        }

        public bool ApplyMSBlastServerChanges()
        {
            return msblastPanel_.ApplyChanges();
        }

        /// <summary>
        /// Panel property changed event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void panel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            //raise the changed property
            changed_ = true;
            // The flag is set on the field, so the DlgTitle notification in IsChanged is not
            // raised here; listeners get a notification named after this handler.
            raisePropertyChanged("panel_PropertyChanged");
        }

        #region Property Changed Notification
        //code to implement an interface. If you are working with DATA
        //then your classes probably want to implement this interface

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Each call in this class passes an explicit name. An empty name, as used in saveAs_Click,
        /// tells WPF bindings that all properties changed.
        /// </summary>
        private void raisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName]string property = "")
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        #endregion

        private void save__Click(object sender, RoutedEventArgs e)
        {
            // Only the Mascot panel's UI values are pushed to its servers here; the BLAST and
            // MS-BLAST panels are not touched.
            ReturnAction = PreferencesDlg.SelectedAction.OK;

            mascotPanel_.UpdateServerValues();              

            // Setting DialogResult closes a dialog shown with ShowDialog, which then returns true.
            DialogResult = true;
        }

        private void loadFrom_Click(object sender, RoutedEventArgs e)
        {
            DistillerData2 tmpPrefs = null;

            //load saved preferences
            if (IsDefaultPreferences)
            {      
                WinForms.OpenFileDialog dialog = new WinForms.OpenFileDialog()
                {
                    Filter = "Mascot Distiller Preferences (*.rst)|*.rst|All files (*.*)|*.*"
                };

                using (var helper = new WinFormsHelpHelper(dialog, HelpProvider.GetHelpString(this)))
                {
                    // Any result other than Cancel counts as acceptance. A file name that does not
                    // exist is ignored without a message.
                    if (dialog.BusyShowDialog() != WinForms.DialogResult.Cancel)
                    {
                        if (File.Exists(dialog.FileName))
                        {
                            // The file is parsed into a new object. Only a valid one replaces the
                            // defaults; otherwise its last error is reported and the defaults stay
                            // as they were.
                            tmpPrefs = new DistillerData2(dialog.FileName);
                            if (tmpPrefs.IsValid())
                            {
                                // Because Preferences rereads the defaults in this mode, the
                                // panels are then given the new object's sections, and the title
                                // is refreshed to show the new RST file name.
                                ParentWindow.DefaultPreferences = tmpPrefs;

                                //Update Tabs and UI
                                mascotPanel_.Servers = Preferences.MascotServers;
                                blastPanel_.Servers = Preferences.BlastPrefs;
                                msblastPanel_.Servers = Preferences.MSBlastPrefs;
                                raisePropertyChanged("DlgTitle");
                              

                                tmpPrefs = null;
                            }
                            else
                                ParentWindow.ReportError(tmpPrefs.GetLastErrorString());
                        }
                    }
                }
            }
            else
            {
                // Project mode reads no file: the popup is closed and the Mascot and BLAST panels
                // reset themselves to defaults.
                ParentWindow.LogMessage("Restoring default external server preference values", quasanix.msparser.ms_loggingmonitor.Level_e.INFO);

                saveOkButton_.IsPopupOpen = false;

                mascotPanel_.RestoreDefaults();
                blastPanel_.RestoreDefaults();
            }
        }

        /// <summary>
        /// Save As Click handler for saving the default preferences or the preferences belonging to the
        /// project
        /// </summary>
        private void saveAs_Click(object sender, RoutedEventArgs e)
        {
            // The helper wraps the whole operation and is disposed when it ends, whichever branch
            // runs.
            using (new WFHLongWaitHelper(ParentWindow.ScanViewManager, ParentWindow.ExplorerTreesManager))
            {
                if (IsDefaultPreferences)
                {
                    // A copy of the current default server, taken before any panel changes are
                    // applied, for the comparison after saving.
                    MascotServer oldMascotServer1 = new MascotServer(ParentWindow.DefaultPreferences.DefaultMascotServer);

                    // Kept so the defaults can be re-parsed from this file if the save dialog is
                    // cancelled.
                    string pathCached = ParentWindow.DefaultPreferences.RSTFilePath;
                    //make sure UI entries are cached
                    bool activeServerUpdated;
                    bool activeServerURLChanged;
                    // The two out flags are ignored; a change of default server is detected below
                    // by comparing against the copy.
                    ApplyMascotServerChanges(out activeServerUpdated, out activeServerURLChanged);
                    ApplyBlastServerChanges();
                    ApplyMSBlastServerChanges();
                    // After a save, config files are cleared and SAVE_AS is returned only if the
                    // default server differs and its URL also differs ignoring case, so URLs that
                    // differ only in letter case count as the same server. On Cancel the defaults
                    // are re-parsed from the cached path.
                    if (PurifierApiGUIHelper.SaveRSTFileAs(ParentWindow, this, null) != WinForms.DialogResult.Cancel)
                    {
                        //Only write out default mascot server configurations if the default server has changed
                        if ((oldMascotServer1 != ParentWindow.DefaultPreferences.DefaultMascotServer) &&
                            !oldMascotServer1.URL.EqualsIgnoreCase(ParentWindow.DefaultPreferences.DefaultMascotServer.URL))
                        {
                            //set default mascot server configuration to null, so they are re-created.
                            ParentWindow.DefaultMascotConfigFiles = null;

                            ReturnAction = PreferencesDlg.SelectedAction.SAVE_AS;
                        }

                        // An empty name refreshes every binding, including the title with its new
                        // RST file name.
                        raisePropertyChanged("");
                    }
                    else
                        ParentWindow.DefaultPreferences.ParseRSTFile(pathCached);

                }
                else
                {
                    // Unlike the default branch, this keeps the current default server object
                    // itself rather than a copy.
                    MascotServer oldMascotServer1 = ParentWindow.DefaultPreferences.DefaultMascotServer;

                    saveOkButton_.IsPopupOpen = false;


                    //save current dialog entries to the defaults.
                    ParentWindow.DefaultPreferences.MascotServers.CopyFrom(mascotPanel_.Servers);
                    ParentWindow.DefaultPreferences.BlastPrefs.CopyFrom(blastPanel_.Servers);
                    ParentWindow.DefaultPreferences.MSBlastPrefs.CopyFrom(msblastPanel_.Servers);

                    //Only write out default mascot server configurations if the default server has changed
                    if ((oldMascotServer1 != ParentWindow.DefaultPreferences.DefaultMascotServer) &&
                        !oldMascotServer1.URL.EqualsIgnoreCase(ParentWindow.DefaultPreferences.DefaultMascotServer.URL))
                    {
                        //set default mascot server configuration to null, so they are re-created.
                        ParentWindow.DefaultMascotConfigFiles = null;

                        // The application refresh runs before GetParams is called on the value
                        // DefaultMascotConfigFiles returns after the reset.
                        GUIUtils.RefreshApplication()
;
                        ParentWindow.DefaultMascotConfigFiles.GetParams(7, false, true);
                    }

                    // Every other preference section of the project is copied as well, so the
                    // defaults end up matching the project's whole configuration, not just its
                    // servers.
                    ParentWindow.DefaultPreferences.GeneralPrefs.CopyFrom(Preferences.GeneralPrefs);
                    ParentWindow.DefaultPreferences.ScanPrefs.CopyFrom(Preferences.ScanPrefs);
                    ParentWindow.DefaultPreferences.TicPrefs.CopyFrom(Preferences.TicPrefs);
                    ParentWindow.DefaultPreferences.MascotSearchPrefs.CopyFrom(Preferences.MascotSearchPrefs);
                    ParentWindow.DefaultPreferences.MassDeltaPrefs.CopyFrom(Preferences.MassDeltaPrefs);
                    ParentWindow.DefaultPreferences.PeakListPrefs.CopyFrom(Preferences.PeakListPrefs);
                    ParentWindow.DefaultPreferences.DenovoTagPrefs.CopyFrom(Preferences.DenovoTagPrefs);
                    ParentWindow.DefaultPreferences.DigestPrefs.CopyFrom(Preferences.DigestPrefs);
                    ParentWindow.DefaultPreferences.FragmentationPrefs.CopyFrom(Preferences.FragmentationPrefs);
                    ParentWindow.DefaultPreferences.GlobalPrefs.CopyFrom(Preferences.GlobalPrefs);
                    ParentWindow.DefaultPreferences.QuantTablePrefs.CopyFrom(Preferences.QuantTablePrefs);
                    ParentWindow.DefaultPreferences.ProcessingOptionsPrefs.CopyFrom(Preferences.ProcessingOptionsPrefs);

                    // The defaults are saved to their current file (null path). On failure, errors
                    // are read from the project preferences' error handler.
                    if (!ParentWindow.DefaultPreferences.SaveRSTFile(null))
                        GUIUtils.ReportError(Preferences.PurifierErrorHandler, true);
                }
            }
        }
    }
}
