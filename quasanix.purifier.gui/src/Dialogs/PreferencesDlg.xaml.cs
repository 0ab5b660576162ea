/*
 * Hosts a preferences window that edits either one open project's settings or the application's
 * default settings. The mode is fixed by whether a usable project reached the constructor. The
 * constructor builds the XAML tree, and MSInitialise then hands each tab panel its part of the
 * lazily created Preferences object, subscribes to every panel's change notifications and builds
 * the save popup menu. Panel edits only mark the dialog as changed and add an asterisk to the
 * title; values are written into a DistillerData2 through ApplyChanges when a save, save-as or OK
 * path runs. Load and restore paths re-feed most tab panels through refreshPreferences.
 * Cancelling, or closing without a true result, puts back the application defaults captured at
 * start-up.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using quasanix.purifier_api;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier.gui.Lib;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.msparser;
using Alphaleonis.Win32.Filesystem;
using PurifierApiExtensionMethods;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Help;
using quasanix.purifier_api.config;
using System.Windows.Threading;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace quasanix.purifier.gui.Dialogs
{
   using purifier = quasanix.purifier.gui.resources.Purifier;

   /// <summary>
   /// Interaction logic for PreferencesDlg.xaml
   /// </summary>
   public partial class PreferencesDlg : Window, INotifyPropertyChanged, IDisposable
   {
      /// <summary>
      /// Null in default mode; the constructor sets it only to a project that is not closed.
      /// </summary>
      GUIProjectDocument projectDocument_;
      IPurifierGUIApplication parentWindow_;
      String windowHeader_;
      /// <summary>
      /// Set once by trackPropertyChanged and never cleared here; while it is false, save__Click
      /// closes with NO_CHANGES without applying anything.
      /// </summary>
      Boolean changed_;
      /// <summary>
      /// Menu built in MSInitialise and exposed through SaveOkPopupContents so the save button's
      /// popup can bind to it.
      /// </summary>
      StackPanel popupContents_;

      /// <summary>
      /// Resolved on first use and cached: first a PurifierMainWindow ancestor, otherwise the
      /// application's main window if it implements IPurifierGUIApplication. If neither is found
      /// the field stays null and the lookup runs again on the next read.
      /// </summary>
      internal IPurifierGUIApplication ParentWindow
      {
         get
         {
            if (parentWindow_ == null)
            {
               parentWindow_ = this.FindParent<PurifierMainWindow>();
               if ((parentWindow_ == null) && (Application.Current.MainWindow != null) && (Application.Current.MainWindow is IPurifierGUIApplication))
               {
                  parentWindow_ = Application.Current.MainWindow as IPurifierGUIApplication;                  
               }
            }
            return parentWindow_;
         }
      }
      
      /// <summary>
      /// Created on first read and cached in workingPreferences_. In default mode a new
      /// DistillerData2 calls ParseRSTFile with no path, and Mascot config files from the parent's
      /// defaults are attached inside a server-login cancellation scope; an error is reported when
      /// the default config source is NONE. In project mode it is whatever the project manager's
      /// DistillerData returns.
      /// </summary>
      internal DistillerData2 Preferences
      {
         get
         {
            if (workingPreferences_ == null)
            {
               if (IsDefaultPreferences)
               {
                  workingPreferences_ = new DistillerData2();
                  workingPreferences_.ParseRSTFile();
                  using (new ServerLoginCancellationHelper(ParentWindow.DefaultMascotConfigFiles.MascotServer))
                  {
                     // The new MascotConfigFiles instance is discarded, so only what its
                     // constructor does to the objects passed in has any effect here.
                     new MascotConfigFiles(workingPreferences_, ParentWindow.DefaultMascotConfigFiles);
                     if (ParentWindow.DefaultMascotConfigFiles.ConfigFileSource == MascotConfigFiles.ConfigFileSources_e.NONE)
                     {
                        GUIUtils.ReportError(ParentWindow.DefaultMascotConfigFiles, true);
                     }
                  }
               }
               else
               {
                  workingPreferences_ = ProjectDocument.ProjectManager.DistillerData;
               }
            }

            return workingPreferences_;
         }
      }

      internal GUIProjectDocument ProjectDocument
      {
         get
         {
            return projectDocument_;
         }
      }

      /// <summary>
      /// True once a project-mode load or a restore-defaults has stored a server list; save__Click
      /// then asks the project before applying changes.
      /// </summary>
      internal Boolean IsUpdateMascotServers
      {
         get
         {
            return UpdatedMascotServers != null;
         }
      }

      internal MascotServers UpdatedMascotServers
      {
         get;
         private set;
      }

      /// <summary>
      /// Returns if the Preferences dialog is used to modify project preferences or the
      /// application default preferences.
      /// </summary>
      public Boolean IsDefaultPreferences
      {
         get
         {
            return projectDocument_ == null;
         }
      }

      /// <summary>
      /// Bound as the header of the first popup item built in MSInitialise: the Save text in
      /// default mode, the OK text in project mode.
      /// </summary>
      public String SaveOrOkTxt
      {
         get
         {
            return IsDefaultPreferences ? purifier.TXT_SAVE : purifier.TXT_OK;
         }
      }

      public String CancelTxt
      {
         get
         {
            return purifier.TXT_CANCEL;
         }
      }

      public String HelpTxt
      {
         get
         {
            return purifier.TXT_HELP;
         }
      }

      public String GeneralHeader
      {
         get
         {
            return purifier.IDS_GENERAL_PREFS_TAB;
         }
      }

      public String MascotSearchHeader
      {
         get
         {
            return purifier.IDM_MASCOT_SEARCH;
         }
      }

      public String DigestHeader
      {
         get
         {
            return purifier.IDS_DIGEST;
         }
      }

      public String TagDenovoHeader
      {
         get
         {
            return purifier.IDH_TAGDENOVO;
         }
      }

      public String QuantTableHeader
      {
         get
         {
            return purifier.IDH_QUANT_TABLE;
         }
      }

      /// <summary>
      /// An empty or whitespace cache is rebuilt from the default RST file name in default mode, or
      /// from the project title in project mode. loadFrom_Click clears the cache to force this
      /// rebuild. The setter raises PropertyChanged only on a real change, and trackPropertyChanged
      /// calls it to add the change marker.
      /// </summary>
      public String WindowHeader
      {
         get
         {
            if (windowHeader_.IsNullOrWhiteSpace())
            {
               if (IsDefaultPreferences)
               {
                  windowHeader_ = String.Format(purifier.IDS_DEFAULT_PREFERENCES_HEADER, Path.GetFileName(ParentWindow.DefaultPreferences.RSTFilePath));
               }
               else
               {
                  windowHeader_ = String.Format(purifier.IDS_PREFERENCES_HEADER, projectDocument_.ProjectManager.Title);
               }
            }
            return windowHeader_;
         }
         set
         {
            if (windowHeader_ != value)
            {
               windowHeader_ = value;
               raisePropertyChanged();
            }
         }
      }

      public String ScanHeader
      {
         get
         {
            return purifier.TXT_SCAN;
         }
      }

      /// <summary>
      /// save__Click sets this to NO_CHANGES, SAVE_AS_DEFAULTS or OK before setting DialogResult,
      /// so callers read it after the dialog returns.
      /// </summary>
      public SelectedAction ReturnAction
      {
         get;
         set;
      }

      public String TICHeader
      {
         get
         {
            return purifier.TXT_TIC;
         }
      }

      public String PeakListFormatHeader
      {
         get
         {
            return purifier.IDS_PEAKLISTFORMAT;
         }
      }

      public String MassDeltasHeader
      {
         get
         {
            return purifier.IDS_MASS_DELTA_TAB;
         }
      }

      public String FragPrefsHeader
      {
         get
         {
            return purifier.IDS_MSMS_FRAGMENTATION;
         }
      }

      /// <summary>
      /// Holds the save menu built in MSInitialise; raising PropertyChanged lets the bound popup
      /// pick up the replacement.
      /// </summary>
      public StackPanel SaveOkPopupContents
      {
         get
         {
            return popupContents_;
         }

         set
         {
            if (popupContents_ != value)
            {
               popupContents_ = value;
               raisePropertyChanged();
            }
         }
      }      

      /// <summary>
      /// Constructor used how preferences used in the GUI - For Distiller (project) and Purifier (defaults)
      /// </summary>
      /// <param name="project">Project to modify preferences of. If there is no project this is null.</param>
      public PreferencesDlg(GUIProjectDocument project = null)
      {
         // A closed project is treated like no project, so the dialog falls back to default mode.
         if (project != null && !project.IsClosed)
         {
            projectDocument_ = project;
         }
         else
         {
            projectDocument_ = null;
         }
         InitializeComponent();
         // Must follow InitializeComponent, because it uses the named panels and tabs that the
         // XAML load assigns.
         MSInitialise();
      }

      public void SelectMSMSFragmentationTab()
      {
         // Marshalled to the UI thread so that callers on other threads can also pick the tab.
         PurifierGUISettings.PurifierApplication.InvokeOnUIThread(delegate { tabControl_.SelectedItem = fragPrefsTab_; });
      }
      
      public void SelectDigestTab()
      {
         PurifierGUISettings.PurifierApplication.InvokeOnUIThread(delegate { tabControl_.SelectedItem = digestTab_; });
      }

      /// <summary>
      /// Asks every tab panel, in a fixed order, to write back its edited values. The argument is
      /// passed unchanged to each panel's own ApplyChanges, null included. Callers pass
      /// DefaultPreferences or a fresh complete copy when the target differs from the object the
      /// panels were loaded from.
      /// </summary>
      public void ApplyChanges(DistillerData2 preferences = null)
      {
         generalPrefsPanel_.ApplyChanges(preferences);
         scanPrefsPanel_.ApplyChanges(preferences);
         ticPrefsPanel_.ApplyChanges(preferences);
         mscSrchPrefsPanel_.ApplyChanges(preferences);
         peakListFormatPanel_.ApplyChanges(preferences);
         massDeltasPanel_.ApplyChanges(preferences);
         fragPrefsPanel_.ApplyChanges(preferences);
         digestPrefsPanel_.ApplyChanges(preferences);
         tagDenovoPrefsPanel_.ApplyChanges(preferences);
         quantTablePanel_.ApplyChanges(preferences);
      }

      /// <summary>
      /// Lets the user choose an RST file or a project file and loads its preferences. Project
      /// files go through LoadFromProjectFile, and any other file goes through the path
      /// constructor. A valid load in default mode replaces both the application defaults and this
      /// dialog's working object. In project mode only the file's Mascot server list is kept, for
      /// save__Click to check. A cancelled dialog, a missing file or invalid data leaves newPrefs
      /// null, so the final refresh does nothing.
      /// </summary>
      private void loadFrom_Click(object sender, RoutedEventArgs e)
      {
         DistillerData2 newPrefs = null;
         System.Windows.Forms.OpenFileDialog open = new System.Windows.Forms.OpenFileDialog();
         open.Filter = "Mascot Distiller Preferences (*.rst)|*.rst|" + purifier.TXT_DISTILLER_FILE_FILTER + "|" + purifier.TXT_ALL_FILES;
         using (new WinFormsHelpHelper(open, this))
         {
            // Any result other than Cancel is treated as a choice of file.
            if (open.ShowDialog() != System.Windows.Forms.DialogResult.Cancel)
            {
               if (File.Exists(open.FileName))
               {
                  string sourceDocumentPath = open.FileName;
                  if (ProjectManager.IsProjectFile(sourceDocumentPath))
                  {
                     newPrefs = new DistillerData2();
                     newPrefs.LoadFromProjectFile(sourceDocumentPath);
                  }
                  else
                  {
                     newPrefs = new DistillerData2(sourceDocumentPath);
                  }

                  if (newPrefs.IsValid())
                  {
                     if (IsDefaultPreferences)
                     {
                        ParentWindow.DefaultPreferences = newPrefs;
                        workingPreferences_ = newPrefs;
                     }
                     else
                     {
                        UpdatedMascotServers = newPrefs.MascotServers;
                     }
                     // Clearing the cache makes WindowHeader rebuild from the current file name or
                     // title on its next read.
                     windowHeader_ = String.Empty;
                     raisePropertyChanged("WindowHeader");
                  }
                  else
                  {
                     // An invalid file is not passed on to refreshPreferences below, because
                     // newPrefs is cleared.
                     ParentWindow.ReportError(newPrefs.GetLastErrorString());
                     newPrefs = null;
                  }
               }
            }
         }
         refreshPreferences(newPrefs);
         // Returns focus to this window after the file dialog closes.
         this.Focus();
      }

      /// <summary>
      /// Offered only in project mode, where MSInitialise adds this menu item. It closes the popup
      /// and logs an error when no default config files exist. It also stores the default server
      /// list for the server check in save__Click, then loads the application defaults into the
      /// panels without applying them to the project.
      /// </summary>
      private void restoreDefaults_Click(object sender, RoutedEventArgs e)
      {
         saveOkButton_.IsPopupOpen = false;
         DistillerData2 prefs = ParentWindow.DefaultPreferences;
         if (ParentWindow.DefaultMascotConfigFiles == null)
         {
            PurifierApiEnvironment.LoggingMonitor.LogMessage(ErrorCodes_e.MASCOT_SERVER_CONFIG_FILES_UNAVAILABLE.GetErrorString(prefs.DefaultMascotServer.ServerWithoutCGI()), ms_loggingmonitor.Source_e.MascotServer, ms_loggingmonitor.Level_e.Error, (int)ErrorCodes_e.MASCOT_SERVER_CONFIG_FILES_UNAVAILABLE);
         }
         UpdatedMascotServers = ParentWindow.DefaultPreferences.MascotServers;
         refreshPreferences(prefs);
      }

      /// <summary>
      /// Reloads the tab panels from a preferences object; null does nothing. Under a long-wait
      /// scope and wait cursor it fetches Mascot parameters. In default mode they come from the
      /// parent's default config files. In project mode they come from the object's default server,
      /// which first gets config files if it has none. A NONE source is reported, but the panels
      /// are still initialised. The quantitation table panel is not re-initialised by this method.
      /// </summary>
      private void refreshPreferences(DistillerData2 preferences)
      {
         if (preferences != null)
         {
            using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
            {
               using (new WaitCursor())
               {
                  MascotConfigFiles.ConfigFileSources_e configSource = MascotConfigFiles.ConfigFileSources_e.NONE;
                  using (new ServerLoginCancellationHelper(preferences.DefaultMascotServer))
                  {
                     if (IsDefaultPreferences)
                     {
                        configSource = ParentWindow.DefaultMascotConfigFiles.GetParams(7, false, true);
                     }
                     else
                     {
                        // Without config files on the server, the GetParams call below would have
                        // nothing to read from.
                        if (preferences.DefaultMascotServer.ConfigFiles == null)
                        {
                           new MascotConfigFiles(preferences, PurifierApiEnvironment.XmlSchemaDirectory);
                        }
                        configSource = preferences.DefaultMascotServer.ConfigFiles.GetParams(7, false, true);
                     }
                  }

                  if (configSource == MascotConfigFiles.ConfigFileSources_e.NONE)
                  {
                     GUIUtils.ReportError(ErrorCodes_e.MASCOT_SERVER_CONFIG_FILES_UNAVAILABLE.ToErrorTuple(preferences.DefaultMascotServer.ServerWithoutCGI()).Item2, true);
                  }

                  generalPrefsPanel_.MsInitialise(preferences);
                  scanPrefsPanel_.MsInitialise(preferences);
                  ticPrefsPanel_.MsInitialise(preferences);
                  mscSrchPrefsPanel_.MsInitialise(preferences);
                  peakListFormatPanel_.MsInitialise(preferences);
                  massDeltasPanel_.MsInitialise(preferences);
                  fragPrefsPanel_.MSInitialise(preferences);
                  digestPrefsPanel_.MSInitialise(preferences);
                  tagDenovoPrefsPanel_.MsInitialise(preferences);
               }
            }
         }
      }

      /// <summary>
      /// Runs in project mode only. Panel edits go into the freshly built complete object, not into
      /// Preferences, and the save-as helper writes that object.
      /// </summary>
      private void saveProjectPreferencesAs_Click(object sender, RoutedEventArgs e)
      {
         saveOkButton_.IsPopupOpen = false;
         if (!IsDefaultPreferences)
         {
            // Make more complete distiller data than currently being used so that save retains unsupported fields.
            DistillerData2 completePrefs = new DistillerData2(Preferences, PurifierApiEnvironment.XmlSchemaDirectory);
            // The server list is copied across explicitly, in addition to what the constructor
            // took from Preferences.
            completePrefs.MascotServers.CopyFrom(Preferences.MascotServers);
            ApplyChanges(completePrefs);
            PurifierApiGUIHelper.SaveRSTFileAs(ParentWindow, this, completePrefs);
         }
         this.Focus();
      }

      /// <summary>
      /// In default mode it applies the edits to the application defaults and runs save-as. If the
      /// user cancels, the defaults are re-parsed from their previous path, discarding the applied
      /// edits. Otherwise PropertyChanged is raised with an empty name, which WPF treats as every
      /// property changing. In project mode it writes the edits plus the project's server, BLAST
      /// and MS BLAST settings into the application defaults, saves those in place and reports the
      /// outcome.
      /// </summary>
      private void saveAs_Click(object sender, RoutedEventArgs e)
      {
         saveOkButton_.IsPopupOpen = false;
         if (IsDefaultPreferences)
         {
            String oldFilePath = ParentWindow.DefaultPreferences.RSTFilePath;
            ApplyChanges(ParentWindow.DefaultPreferences);
            if (PurifierApiGUIHelper.SaveRSTFileAs(ParentWindow, this) != System.Windows.Forms.DialogResult.Cancel)
            {
               this.raisePropertyChanged(String.Empty);
            }
            else
            {
               ParentWindow.DefaultPreferences.ParseRSTFile(oldFilePath);
            }
         }
         else
         {
            ApplyChanges(ParentWindow.DefaultPreferences);
            ParentWindow.DefaultPreferences.MascotServers.CopyFrom(Preferences.MascotServers);            
            ParentWindow.DefaultPreferences.BlastPrefs.CopyFrom(Preferences.BlastPrefs);
            ParentWindow.DefaultPreferences.MSBlastPrefs.CopyFrom(Preferences.MSBlastPrefs);
            if (!ParentWindow.DefaultPreferences.SaveRSTFile())
            {
               GUIUtils.ReportError(Preferences.PurifierErrorHandler, true);
            }
            else
            {
               GUIUtils.DisplayMessage("Default preferences updated", true);
            }
         }
         this.Focus();
      }

      /// <summary>
      /// Handles the Save/OK item. With no tracked change it closes as NO_CHANGES. Default mode
      /// calls ApplyChanges with no target, saves the RST file and stays open if the save fails.
      /// Project mode first asks the project whether to update when it has de novo solutions,
      /// sequence tags or a pending server list. Declining closes as NO_CHANGES with nothing
      /// applied.
      /// </summary>
      private void save__Click(object sender, RoutedEventArgs e)
      {
         try
         {
            if (!changed_)
            {
               ReturnAction = SelectedAction.NO_CHANGES;
               DialogResult = true;
               return;
            }

            if (IsDefaultPreferences)
            {
               ApplyChanges();
               if (!Preferences.SaveRSTFile())
               {
                  GUIUtils.ReportError(Preferences.PurifierErrorHandler, true);
                  return;
               }
               ReturnAction = SelectedAction.SAVE_AS_DEFAULTS;
            }
            else
            {
               if (ProjectDocument.HasDenovoSolutions || ProjectDocument.HasSequenceTags || IsUpdateMascotServers)
               {
                  bool isTagsChanged, isDenovoChanged;
                  tagDenovoPrefsPanel_.IsDenovoOrTagChanged(ProjectDocument, out isDenovoChanged, out isTagsChanged);
                  // Handles the case where the user changes to a different mascot server.
                  // In this case the preferences get updated locally but not if project is saved and GUI is closed.
                  // Asking the update preferences question here forces the user to save or cancel
                  bool isPrefMascotServersChanged = IsUpdateMascotServers ? ProjectDocument.ProjectManager.MascotServer.URL != UpdatedMascotServers.GetDefaultServer().URL : false;
                  if (ProjectDocument.QuestionUpdatePreferences(isDenovoChanged, isTagsChanged, isPrefMascotServersChanged) != System.Windows.MessageBoxResult.OK)
                  {
                     ReturnAction = SelectedAction.NO_CHANGES;
                     DialogResult = true;
                     return;
                  }
               }
               ApplyChanges();
               // Called only after ApplyChanges, and only when the project holds de novo solutions
               // or sequence tags.
               if (ProjectDocument.HasDenovoSolutions || ProjectDocument.HasSequenceTags)
               {
                  tagDenovoPrefsPanel_.HandleChanges(ProjectDocument);
               }
               ReturnAction = SelectedAction.OK;
            }
            DialogResult = true;
         }
         catch (Exception ex)
         {
            // Setting DialogResult closes a dialog shown modally, so a failure also ends the
            // dialog, after the exception is logged and reported.
            DialogResult = false;
            PurifierApiEnvironment.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.PurifierApi, PurifierApiEnvironment.IsLogExceptionStackTrace);
            GUIUtils.ReportException(ex, ms_loggingmonitor.Source_e.DistillerGUI, true);
         }
      }

      /// <summary>
      /// Called from the constructor. The first read of Preferences triggers its lazy creation, so
      /// in default mode the RST parse and config lookup happen here. Assignment order matters
      /// where marked. Every panel is then wired to trackPropertyChanged, and the popup menu is
      /// built. Any exception is reported and logged, which can leave the dialog only partly set
      /// up.
      /// </summary>
      internal void MSInitialise()
      {
         try
         {
            generalPrefsPanel_.ParentDlg = this;
            generalPrefsPanel_.GeneralPreferences = Preferences.GeneralPrefs;
            scanPrefsPanel_.ScanPreferences = Preferences.ScanPrefs;
            ticPrefsPanel_.TICPreferences = Preferences.TicPrefs;
            mscSrchPrefsPanel_.ParentDlg = this;
            mscSrchPrefsPanel_.Preferences = Preferences;
            peakListFormatPanel_.Preferences = Preferences;
            massDeltasPanel_.Preferences = Preferences.MassDeltaPrefs;
            // The digest panel set two lines below relies on this assignment already being in
            // place.
            fragPrefsPanel_.Preferences = Preferences.FragmentationPrefs; // Must always be done before digestPrefsPanel_
            fragPrefsPanel_.ParentDlg = this;
            digestPrefsPanel_.Server = Preferences.DefaultMascotServer; // Digest prefs
            digestPrefsPanel_.DigestPreferences = Preferences.DigestPrefs; // Must be done before tag and denovo panel below
            tagDenovoPrefsPanel_.Preferences = Preferences;
            quantTablePanel_.Preferences = Preferences;
            
            // Status changed events
            generalPrefsPanel_.PropertyChanged += trackPropertyChanged;
            scanPrefsPanel_.PropertyChanged += trackPropertyChanged;
            ticPrefsPanel_.PropertyChanged += trackPropertyChanged;
            mscSrchPrefsPanel_.PropertyChanged += trackPropertyChanged;
            peakListFormatPanel_.PropertyChanged += trackPropertyChanged;
            massDeltasPanel_.PropertyChanged += trackPropertyChanged;
            fragPrefsPanel_.PropertyChanged += trackPropertyChanged;
            digestPrefsPanel_.PropertyChanged += trackPropertyChanged;
            tagDenovoPrefsPanel_.PropertyChanged += trackPropertyChanged;
            quantTablePanel_.PropertyChanged += trackPropertyChanged;
            
            // Save options
            StackPanel popupMenu = new StackPanel();
            MenuItem saveOrOk = new MenuItem() { };
            // Bound rather than set once, so the item's header follows SaveOrOkTxt.
            saveOrOk.SetBinding(HeaderedItemsControl.HeaderProperty, new Binding("SaveOrOkTxt") { Source = this });
            saveOrOk.Click += save__Click;
            popupMenu.Children.Add(saveOrOk);
            if (!IsDefaultPreferences)
            {
               MenuItem saveAs = new MenuItem() { Header = purifier.IDS_SAVE_AS };
               saveAs.Click += saveProjectPreferencesAs_Click;
               popupMenu.Children.Add(saveAs);
            }
            // In default mode this item is a plain Save As; in project mode it saves the current
            // edits as the application defaults.
            MenuItem saveAsDefault = new MenuItem() { Header = IsDefaultPreferences ? purifier.IDS_SAVE_AS : purifier.IDS_SAVE_AS_DEFAULTS };
            saveAsDefault.Click += saveAs_Click;
            popupMenu.Children.Add(saveAsDefault);
            if (!IsDefaultPreferences)
            {
               MenuItem restoreDefaults = new MenuItem() { Header = purifier.IDS_RESTORE_DEFAULTS };
               restoreDefaults.Click += restoreDefaults_Click;
               popupMenu.Children.Add(restoreDefaults);
            }
            MenuItem loadFrom = new MenuItem() { Header = purifier.IDS_LOAD_FROM };
            loadFrom.Click += loadFrom_Click;
            popupMenu.Children.Add(loadFrom);
            SaveOkPopupContents = popupMenu;
            if (IsDefaultPreferences)
            {
               // Snapshot taken after Preferences was read. cancel__Click and Window_Closing
               // restore it, which undoes a default swap made by loadFrom_Click.
               defaultPreferences_ = PurifierGUISettings.PurifierApplication.DefaultPreferences;
            }
         }
         catch (Exception ex)
         {
            this.FindPurifierApplication().ReportException(ex, ms_loggingmonitor.Source_e.DistillerGUI);
            this.FindPurifierApplication().LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.DistillerGUI, PurifierApiEnvironment.IsLogExceptionStackTrace);
         }
      }

      /// <summary>
      /// The first change from any panel marks the dialog dirty and appends an asterisk, so a
      /// header "X" becomes "X*". Later changes do nothing, so only one asterisk is ever added.
      /// </summary>
      private void trackPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if (!changed_)
         {
            changed_ = true;
            WindowHeader = String.Format("{0}*", WindowHeader);
         }
      }

      #region INotifyPropertyChanged
      public event PropertyChangedEventHandler PropertyChanged;

      /// <summary>
      /// CallerMemberName fills in the calling property's name, so WindowHeader and
      /// SaveOkPopupContents raise their own names. An explicit empty string signals that all
      /// properties changed.
      /// </summary>
      private void raisePropertyChanged([CallerMemberName]String property = "")
      {
         if (PropertyChanged != null)
         {
            PropertyChanged(this, new PropertyChangedEventArgs(property));
         }
      }
      #endregion

      private void tabControl__SelectionChanged(object sender, SelectionChangedEventArgs e)
      {
         // Selection events from controls inside the tabs bubble up through this handler. The
         // sender check keeps only the tab control's own events, and marking them handled stops
         // outer handlers from seeing them.
         if (sender == tabControl_ && !e.Handled)
         {
            e.Handled = true;
            // The context help string follows the selected tab. The quantitation table tab has no
            // branch, so selecting it leaves the previous help string in place.
            if (generalPrefsTab_.IsSelected)
            {
               HelpProvider.SetHelpString(this, generalPrefsPanel_.FindHelp());
            }
            else if (scanPrefsTab_.IsSelected)
            {
               HelpProvider.SetHelpString(this, scanPrefsPanel_.FindHelp());
            }
            else if (ticPrefsTab_.IsSelected)
            {
               HelpProvider.SetHelpString(this, ticPrefsPanel_.FindHelp());
            }
            else if (mscSrchPrefsTab_.IsSelected)
            {
               HelpProvider.SetHelpString(this, mscSrchPrefsPanel_.FindHelp());
            }
            else if (peakListFormatTab_.IsSelected)
            {
               HelpProvider.SetHelpString(this, peakListFormatPanel_.FindHelp());
            }
            else if (massDeltaTab_.IsSelected)
            {
               HelpProvider.SetHelpString(this, massDeltasPanel_.FindHelp());
            }
            else if (fragPrefsTab_.IsSelected)
            {
               HelpProvider.SetHelpString(this, fragPrefsPanel_.FindHelp());
            }
            else if (digestTab_.IsSelected)
            {
               HelpProvider.SetHelpString(this, digestPrefsPanel_.FindHelp());
            }
            else if (tagDenovoPrefsTab_.IsSelected)
            {
               HelpProvider.SetHelpString(this, tagDenovoPrefsPanel_.FindHelp());
            }
         }
      }

      private void cancel__Click(object sender, RoutedEventArgs e)
      {
         // In default mode the snapshot from MSInitialise is put back, discarding any defaults
         // replaced by loading a file.
         if (IsDefaultPreferences)
         {
            // If default preferences (i.e. no projects open) we need to not have changed the default preferences
            PurifierGUISettings.PurifierApplication.DefaultPreferences = defaultPreferences_;
         }
         // Dirty fix to the problem that on cancel the DialogResult cannot be set on the TAGDenovoPreferences panel
         try { DialogResult = false; }
         catch { }
      }

      /// <summary>
      /// Snapshot of the application defaults, taken in default mode only; it stays null in project
      /// mode.
      /// </summary>
      private DistillerData2 defaultPreferences_;
      /// <summary>
      /// Cache behind Preferences; loadFrom_Click also replaces it in default mode.
      /// </summary>
      private DistillerData2 workingPreferences_;

      #region IDisposable Support

      /// <summary>
      /// Standard dispose pattern; suppressing finalization is harmless even though no finalizer is
      /// declared here.
      /// </summary>
      public void Dispose()
      {
         Dispose(true);
         GC.SuppressFinalize(this);
      }
      protected virtual void Dispose(bool disposing)
      {
         // Only default mode owns workingPreferences_. In project mode it is the project's
         // settings object and must stay alive, as it must when it became the application defaults.
         if (disposing && IsDefaultPreferences && !ReferenceEquals(workingPreferences_, PurifierGUISettings.PurifierApplication.DefaultPreferences))
         {
            workingPreferences_?.Dispose();
         }
      }
      #endregion

      /// <summary>
      /// Handles closes that do not end with a true result, such as the title-bar close button. In
      /// default mode these restore the defaults snapshot. A true result set by save__Click keeps
      /// the new defaults.
      /// </summary>
      private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
      {
         if ((DialogResult != true) && IsDefaultPreferences)
         {
            PurifierGUISettings.PurifierApplication.DefaultPreferences = defaultPreferences_;
         }
      }

      /// <summary>
      /// save__Click assigns OK, SAVE_AS_DEFAULTS or NO_CHANGES; the remaining values are not
      /// assigned anywhere in this class.
      /// </summary>
      public enum SelectedAction { OK, SAVE_AS_DEFAULTS, RESTORE_DEFAULTS, SAVE_AS, LOAD_FROM, NO_CHANGES }
   }
}
