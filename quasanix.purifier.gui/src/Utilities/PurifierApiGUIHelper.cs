/*
 * Extension helpers that drive preference dialogs from the main application window.
 * GenerateProfileData hands profile generation to the document's last selected tree node, and
 * SaveRSTFileAs writes a preference set to a file the user picks. HandleExternalServersDialog
 * shows the external servers dialog, either for the default preferences at startup or for the
 * active project. It builds and shows a fresh dialog again until the server test and config file
 * fetch succeed or the user backs out. Before the dialog opens, a worker thread turns the
 * preferences into XML; when a change is abandoned, the server list is rebuilt from that XML and
 * the config files captured at the start are put back.
 */
using quasanix.purifier.gui.ScanView;
using quasanix.purifier_api;
using quasanix.purifier_api.config;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.errors;
using System;
using System.Windows.Forms;
using System.Windows;
using quasanix.msparser;
using quasanix.purifier.gui.Help;
using quasanix.purifier.gui.Dialogs;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Trees;
using quasanix.purifier_api.Utils;
using quasanix.purifier.gui.settings;
using PurifierApiExtensionMethods;
using Microsoft.DwayneNeed.Interop;

namespace quasanix.purifier.gui.Utilities
{
    internal static class PurifierApiGUIHelper
    {
        /// <summary>
        /// Returns null when there is no document, no last selected tree node, or that node reports
        /// it cannot have profile data. Otherwise the node builds the result itself, so this method
        /// adds only the checks.
        /// </summary>
        internal static IProfileData GenerateProfileData(this GUIProjectDocument purifierDoc)
        {
            if (purifierDoc != null && purifierDoc.LastSelectedTreeNode != null && purifierDoc.LastSelectedTreeNode.MayHaveProfileData())
            {
                return purifierDoc.LastSelectedTreeNode.GenerateProfileData();
            }

            return null;
        }

        /// <summary>
        /// Saves the given preferences, or the application's default preferences when none are
        /// given, to an .rst file chosen in a save dialog. Any dialog result other than Cancel
        /// counts as a chosen name. A failed save is reported through the preferences' own error
        /// handler, yet OK is still returned, so the result tells callers only whether the user
        /// went ahead.
        /// </summary>
        internal static DialogResult SaveRSTFileAs(this IPurifierGUIApplication applicationWindow, DependencyObject dialog,DistillerData2 preferences=null)
        {
            var preferencesToSave = preferences == null ? applicationWindow.DefaultPreferences : preferences;

            var dialogFileSaveAs = new SaveFileDialog();
            dialogFileSaveAs.Filter = "Mascot Distiller Preferences (*.rst)|*.rst|All files (*.*)|*.*";
            // Help is bound to the given parent dialog; with no dialog it falls back to the
            // application object, which the as-cast turns into null unless it is a
            // DependencyObject.
            using (new WinFormsHelpHelper(dialogFileSaveAs, dialog ?? (applicationWindow as DependencyObject)))
            {
                if (dialogFileSaveAs.BusyShowDialog() != DialogResult.Cancel)
                {
                    if (!preferencesToSave.SaveRSTFile(dialogFileSaveAs.FileName))
                    {
                        GUIUtils.ReportError(preferencesToSave.PurifierErrorHandler);
                    }
                    return DialogResult.OK;
                }
                return DialogResult.Cancel;
            }
        }

        /// <summary>
        /// Shows the external servers dialog in a loop, then either applies the edits or restores
        /// the earlier state. With startup true the dialog gets no project document and no owner,
        /// and its BLAST servers are hidden. Three flags carry the outcome out of the loop: ret
        /// says the loop may end, fShowDlg is cleared whenever the user backs out or nothing
        /// changed, and externalsChanged marks that server settings were touched.
        /// </summary>
        internal static void HandleExternalServersDialog(this IPurifierGUIApplication applicationWindow, bool startup = false)
        {
            ExternalServersDlg externalServersDlg = null;
            bool ret = false;

            bool fShowDlg = true;
            bool externalsChanged = false;
            // Set when the user confirms a project server rename; the project's searches are then
            // deleted after the loop.
            bool promptRefreshWindow = false;

            // These three hold the pre-edit snapshot and config files used to restore the server
            // list when a change is abandoned.
            string xmlData = null;
            MascotConfigFiles cfgFiles = null;
            RunOnThread<String> thread = null;

            // Building the dialog runs under a long-wait helper and a wait cursor, so the
            // WinForms-hosted trees and the scan view have their redirection visibility switched
            // while it runs.
            using (new WFHLongWaitHelper(applicationWindow.ScanViewManager, applicationWindow.ExplorerTreesManager))
            using (new WaitCursor())
            {
                externalServersDlg = new ExternalServersDlg(startup ? null : applicationWindow.ActiveProjectDocument);
            }

            if (!startup)
            {
                externalServersDlg.Owner = applicationWindow.ApplicationMainWindow;
            }
            else
            {
                externalServersDlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                externalServersDlg.BLASTServersVisible = Visibility.Hidden;
            }

            // Captured from the first dialog only. A selected server that differs from it later
            // counts as a server change, even if ApplyMascotServerChanges reports none.
            MascotServer initialDefaultServer = externalServersDlg.Preferences.DefaultMascotServer;

            using (new WFHLongWaitHelper(applicationWindow.ScanViewManager, applicationWindow.ExplorerTreesManager))
            using (new WaitCursor())
            {
                // Turns the dialog's preferences into XML on a worker thread before any edits are
                // made. The result is awaited only in the restore branch after the loop.
                thread = new RunOnThread<String>(DistillerData_ToXML, externalServersDlg.Preferences);
                thread.Start();
                // The config files in use before editing are also kept for that restore.
                cfgFiles = externalServersDlg.IsDefaultPreferences
                               ? applicationWindow.DefaultMascotConfigFiles
                               : applicationWindow.ActiveProjectManager.MascotConfigFiles;
                var mascotServer = externalServersDlg.IsDefaultPreferences
                               ? applicationWindow.DefaultPreferences.DefaultMascotServer
                               : applicationWindow.ActiveProjectManager.MascotServer;
                var connection = mascotServer.Connection;
            }
    
            // Each pass shows the current dialog once. The loop ends when ret is true; otherwise a
            // new dialog is built and shown.
            while (true)
            {
                bool? dlgRet = externalServersDlg.BusyShowDialog();
                // After the modal dialog closes, the main window is reactivated and repainted,
                // except at startup when the dialog has no owner.
                if (!startup)
                {
                    applicationWindow.ApplicationMainWindow.Activate();
                    applicationWindow.ApplicationMainWindow.BringIntoView();
                    GUIUtils.RefreshApplication();
                }

                if (dlgRet.HasValue)
                {
                    // A true result is an accept, and so is a false result from Save As on the
                    // default preferences. Any other false result, like a null one, is a cancel
                    // and leaves the loop with fShowDlg cleared.
                    if (dlgRet.Value || (!dlgRet.Value && externalServersDlg.ReturnAction == PreferencesDlg.SelectedAction.SAVE_AS && externalServersDlg.IsDefaultPreferences))
                    {
                        if (externalServersDlg.ReturnAction == PreferencesDlg.SelectedAction.OK || externalServersDlg.ReturnAction == PreferencesDlg.SelectedAction.SAVE_AS)
                        {
                            bool bMainServerUpdated = false;
                            bool bMainServerNameUpdated = false;
                            // ApplyMascotServerChanges is evaluated first, so it runs on every
                            // accepted OK or Save As and fills both out flags before the other
                            // tests. The other two cases are a Save As of the defaults while no
                            // default config files are set, and a change of selected server.
                            if (externalServersDlg.ApplyMascotServerChanges(out bMainServerUpdated, out bMainServerNameUpdated) ||
                                (externalServersDlg.IsDefaultPreferences && externalServersDlg.ReturnAction == PreferencesDlg.SelectedAction.SAVE_AS &&
                                 applicationWindow.IsDefaultMascotConfigFilesSet == false) ||
                                  externalServersDlg.MascotServersConfigDlg.SelectedServer != initialDefaultServer)
                            {
                                externalsChanged = true;
                                if (!externalServersDlg.IsDefaultPreferences)
                                {
                                    // Renaming a project's main server needs confirmation.
                                    // Declining ends the loop with fShowDlg cleared, which leads
                                    // to the restore branch because externalsChanged is already
                                    // set.
                                    if (bMainServerNameUpdated)
                                    {
                                        if (applicationWindow.ActiveProjectDocument.QuestionChangeServer() ==
                                            MessageBoxResult.OK)
                                        {
                                            promptRefreshWindow = true;
                                        }
                                        else
                                        {
                                            ret = true;
                                            fShowDlg = false;
                                            break;
                                        }
                                    }
                                }

                                // The server is tested only when its main settings changed or its
                                // connection is missing or invalid. An unchanged, still-valid
                                // connection is taken as good without a test.
                                if (bMainServerUpdated ||
                                    externalServersDlg.MascotServersConfigDlg.SelectedServer.Connection == null ||
                                    externalServersDlg.MascotServersConfigDlg.SelectedServer.Connection.IsValid==false)
                                {
                                    ret = externalServersDlg.MascotServersConfigDlg.TestMascotServer();
                                    // Config files are reloaded only after a passing test, never
                                    // at startup, and only when the server name changed or the
                                    // relevant default or project config files are not set yet.
                                    if (ret == true &&
                                        (bMainServerNameUpdated ||
                                         (externalServersDlg.IsDefaultPreferences && applicationWindow.IsDefaultMascotConfigFilesSet==false) ||
                                         (externalServersDlg.IsDefaultPreferences == false && applicationWindow.ActiveProjectManager.IsMascotConfigFilesSet==false)) 
                                         && startup==false)
                                    {
                                        //Default Server or Project Server is changing - reload all config files
                                        //for Default Server - set Default Config Files only
                                        //for selected Server in Project -  update Project Config Files only
                                        if (externalServersDlg.IsDefaultPreferences)
                                        {
                                            //set only Default Server config files  only
                                            applicationWindow.DefaultMascotConfigFiles = null;
                                            MascotConfigFiles.ConfigFileSources_e paramFilesResult = MascotConfigFiles.ConfigFileSources_e.NOT_AVAILABLE;
                                            using (new WFHLongWaitHelper(applicationWindow.ScanViewManager, applicationWindow.ExplorerTreesManager))
                                            {
                                                if (startup ==false)
                                                {
                                                    applicationWindow.ApplicationMainWindow.BringIntoView();
                                                    GUIUtils.RefreshApplication();
                                                }
                                                paramFilesResult = applicationWindow.DefaultMascotConfigFiles.GetParams(3);
                                            }
                                            // FROM_FILE keeps the passing result. NOT_AVAILABLE
                                            // reports the host and last error and sets ret false,
                                            // so a new dialog is built and shown. FROM_SERVER
                                            // leaves ret to the user's answer in the
                                            // configuration-unavailable dialog, and only an
                                            // explicit true keeps it.
                                            switch (paramFilesResult)
                                            {
                                                case MascotConfigFiles.ConfigFileSources_e.FROM_FILE:
                                                    break;
                                                case MascotConfigFiles.ConfigFileSources_e.NOT_AVAILABLE:
                                                    GUIUtils.ReportError(String.Format(Purifier.IDS_CONFIGNOTAVAILFORSERVER, applicationWindow.DefaultPreferences.DefaultMascotServer.Host, applicationWindow.DefaultMascotConfigFiles.getLastErrorString()));
                                                    ret = false;
                                                    break;
                                                case MascotConfigFiles.ConfigFileSources_e.FROM_SERVER:
                                                    bool? response = applicationWindow.DefaultPreferences.DefaultMascotServer.DisplayConfigurationUnavailableDlg(startup?null : applicationWindow.ApplicationMainWindow);
                                                    if (response.HasValue && response.Value)
                                                    {//ok
                                                        ret=true;
                                                    }
                                                    else
                                                    {//close dlg
                                                        ret=false;
                                                    }
                                                    break;
                                            }
                                        }
                                        else
                                        {
                                            // This mirrors the default branch, but it clears and
                                            // reads the active project's config files and server,
                                            // and always parents the prompt on the main window.
                                            applicationWindow.ActiveProjectManager.ClearMascotConfigFiles();
                                            MascotConfigFiles.ConfigFileSources_e paramFilesResult = MascotConfigFiles.ConfigFileSources_e.NOT_AVAILABLE;
                                            using (new WFHLongWaitHelper(applicationWindow.ScanViewManager, applicationWindow.ExplorerTreesManager))
                                            {
                                                if (startup==false)
                                                {
                                                    applicationWindow.ApplicationMainWindow.BringIntoView();
                                                    GUIUtils.RefreshApplication();
                                                }
                                                paramFilesResult = applicationWindow.ActiveProjectManager.MascotConfigFiles.GetParams(3);
                                            }
                                            switch (paramFilesResult)
                                            {
                                                case MascotConfigFiles.ConfigFileSources_e.FROM_FILE:
                                                    break;
                                                case MascotConfigFiles.ConfigFileSources_e.NOT_AVAILABLE:
                                                    GUIUtils.ReportError(String.Format(Purifier.IDS_CONFIGNOTAVAILFORSERVER, applicationWindow.ActiveProjectManager.MascotServer.Host, applicationWindow.ActiveProjectManager.MascotConfigFiles.getLastErrorString()));
                                                    ret = false;
                                                    break;
                                                case MascotConfigFiles.ConfigFileSources_e.FROM_SERVER:
                                                    bool? response = applicationWindow.ActiveProjectManager.MascotServer.DisplayConfigurationUnavailableDlg(applicationWindow.ApplicationMainWindow);
                                                    if (response.HasValue && response.Value)
                                                    {//ok
                                                        ret = true;
                                                    }
                                                    else
                                                    {//close dlg
                                                        ret = false;
                                                    }
                                                    break;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // No test was needed, so the accept stands.
                                    ret = true; //as its valid test
                                }
                            }
                            else
                            {
                                // With no server change the loop ends either way. When BLAST and
                                // MS BLAST preferences are unchanged too, fShowDlg is cleared, the
                                // unchanged state is logged at low level and nothing is applied
                                // afterwards.
                                if (!externalServersDlg.IsBlastPreferencesUpdated() && !externalServersDlg.IsMSBlastPreferencesUpdated())
                                {
                                    applicationWindow.LogMessage("External server preferences are unchanged", ms_loggingmonitor.Level_e.LOW);
                                    fShowDlg = false;
                                }
                                ret = true;
                                break;
                            }
                        }
                    }
                    else
                    {
                        ret = true;
                        fShowDlg = false;
                    }
                }
                else
                {
                    ret = true;
                    fShowDlg = false;
                }
                // A failed test or config fetch builds a new dialog instead of reusing the old
                // one. At startup it is centred with BLAST servers hidden, otherwise it is owned
                // by the main window, and both paths go round the loop to show it.
                if (!ret)
                {
                    // reload with new dlg for new default server  
                    using (new WaitCursor())
                    {
                        externalServersDlg = new ExternalServersDlg(startup ? null : applicationWindow.ActiveProjectDocument);
                        
                        if (startup)
                        {
                            externalServersDlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                            externalServersDlg.BLASTServersVisible = Visibility.Hidden;
                            continue;
                        }
                        externalServersDlg.Owner = applicationWindow.ApplicationMainWindow;
                    }
                } else
                {
                    break;
                }
            }

            // After the loop, BLAST and MS BLAST edits also count as changes, so they are applied
            // even when the server list itself was untouched.
            if (externalsChanged == false)
            {//no change, check blast map to see if it needs updating
                externalsChanged = externalServersDlg.IsBlastPreferencesUpdated();
            }
            if (externalsChanged == false)
            {
                externalsChanged = externalServersDlg.IsMSBlastPreferencesUpdated();
            }
            if (externalsChanged)
            {
                // Kept edits: BLAST changes are applied, then the default preferences are saved
                // when no project is open, or the project's searches are deleted if a server
                // rename was confirmed.
                if (fShowDlg)
                {
                    externalServersDlg.ApplyBlastServerChanges();
                    externalServersDlg.ApplyMSBlastServerChanges();
                    if (applicationWindow.ActiveProjectDocument == null)
                    {
                        applicationWindow.DefaultPreferences.SaveRSTFile(null);
                    }
                    else
                    {
                        if (promptRefreshWindow)
                        {
                            applicationWindow.ActiveProjectDocument.DeleteSearches(false);
                        }
                    }
                }
                else
                {
                    // Backed-out edits: the code waits for the snapshot thread, polling every 200
                    // ms while refreshing the UI. It then rebuilds the server list from the XML
                    // and puts back the captured config files, on the defaults when no project is
                    // open and on the active project otherwise.
                    using (new WFHLongWaitHelper(applicationWindow.ScanViewManager, applicationWindow.ExplorerTreesManager))
                    {
                        if (thread != null)
                        {
                            while (!thread.IsFinished)
                            {
                                GUIUtils.RefreshApplication();
                                System.Threading.Thread.Sleep(200);
                            }

                            xmlData = thread.Result;
                        }
                        
                        MascotServers m = MascotServers.ParseXml(xmlData);
                        if (applicationWindow.ActiveProjectDocument == null)
                        {
                            applicationWindow.DefaultPreferences.MascotServers.CopyFrom(m);
                            applicationWindow.SetDefaultServerMascotConfigFiles(cfgFiles);
                        }
                        else
                        {
                            applicationWindow.ActiveProjectManager.DistillerData.MascotServers.CopyFrom(m);
                            applicationWindow.ActiveProjectManager.MascotConfigFiles = cfgFiles;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Entry point for the snapshot thread. The first argument must be the DistillerData2 to
        /// serialise, because the as-cast gives null for any other type.
        /// </summary>
        internal static string DistillerData_ToXML(params object[] args)
        {
            return (args[0] as DistillerData2).ToXML();
        }
    }
}
