/*
 * Extension methods that drive the purifier GUI application from any thread: opening dropped files
 * one at a time in the background, logging search options, enabling or disabling the main window,
 * switching the wait cursor, building a summed spectrum and locating the search that owns a
 * status. UI-bound work checks GUIUtils.IsUIThread and, when called from another thread, hands the
 * work to RunOnUIThread or InvokeOnUIThread. Summing and enabling run inside WFHLongWaitHelper
 * scopes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using quasanix.msparser;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.Utils;
using quasanix.purifier_api.internalclasses;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Lib
{
    internal static class IPurifierGUIApplicationExtensionMethods
    {
        /// <summary>
        /// Returns to the caller at the first await, so files are opened on a worker task while the
        /// caller continues.
        /// </summary>
        internal static async void HandleFilesDragAndDrop(this IPurifierGUIApplication application, String[] files)
        {
            if (files == null || files.Length==0)
            {
                return;
            }
            await Task.Factory.StartNew(() =>
            {
                using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
                {
                    // Opens files strictly one after another: it polls IsBusy once per second
                    // before each open and then pauses five seconds, so the next file is not
                    // opened while the previous one is still starting.
                    foreach (string containerdeddatafile in files)
                    {
                        while (application.IsBusy)
                            System.Threading.Thread.Sleep(1000);
                        application.OpenExistingProject(containerdeddatafile);
                        System.Threading.Thread.Sleep(5000);
                    }
                }
            });
        }


        internal static void DumpSearchSettings(this IPurifierGUIApplication application, Dictionary<string, string> searchOptions)
        {
            // Writes one "key=value" line per search option, and only when debug logging is
            // enabled for scan processing.
            if (application.LoggingMonitor.IsLogLevelSet(ms_loggingmonitor.Level_e.DBG, ms_loggingmonitor.Source_e.ScanProcessing))
            {
                foreach (String key in searchOptions.Keys)
                {
                    application.LogMessage(String.Format("{0}={1}", key, searchOptions[key]), ms_loggingmonitor.Level_e.DBG);
                }
            }
        }

        internal static  void SetIsEnabled(this IPurifierGUIApplication application, bool enabled )
        {
            if (GUIUtils.IsUIThread) doSetIsEnabled(application, enabled);
            else RunOnUIThread<bool>.Run(application, doSetIsEnabled, application, enabled);
        }

        /// <summary>
        /// Takes params object[] so it can be passed as the RunOnUIThread callback; args[0] must be
        /// the application and args[1] a boxed bool. Returns false without doing anything when not
        /// on the UI thread.
        /// </summary>
        private static bool doSetIsEnabled(params object[] args)
        {
            if (GUIUtils.IsUIThread)
            {
                IPurifierGUIApplication application = args[0] as IPurifierGUIApplication;
                bool enabled =(bool) args[1];
                // Work is done only when the state actually changes; enabling also revalidates
                // command availability and re-enables the panel of every visible explorer tree.
                if (enabled != application.ApplicationMainWindow.IsEnabled)
                {
                    application.ApplicationMainWindow.IsEnabled = enabled;
                    if (enabled)
                    {
                        using (new WFHLongWaitHelper(application))
                        {
                            GUIUtils.RevalidateCommandExecution();
                            foreach (TreeType_e treeType in Enum.GetValues(typeof(TreeType_e)))
                            {
                                IPurifierTree tree = application.ExplorerTreesManager.GetTree(treeType);
                                if (tree != null && tree.Visible)
                                {
                                    application.ExplorerTreesManager.GetTreeBindingHelperForTree(tree).Panel.IsEnabled = true;
                                }
                            }
                        }
                    }
                }
                return true;
            }
            return false;
        }

        internal static bool GetIsEnabled(this IPurifierGUIApplication application)
        {
            // Starts at true, so true is returned if the marshalled action never assigns the
            // value.
            bool enabled = true;
            Action action = () => enabled = application.ApplicationMainWindow.IsEnabled;
            if (GUIUtils.IsUIThread) action.Invoke();
            else RunOnUIThread<bool>.RunActionOnUIThread(application, action, false);
            return enabled;
        }

        internal static void UseWaitCursor(this IPurifierGUIApplication application)
        {
            if (GUIUtils.IsUIThread)
            {
                // Setting Mouse.OverrideCursor replaces the cursor over the whole application
                // until it is reset to null.
                Mouse.OverrideCursor = Cursors.Wait;
            }
            else
            {
                application.InvokeOnUIThread(() =>
                {
                    Mouse.OverrideCursor = Cursors.Wait;
                });
            }
        }


        internal static void UseStandardCursor(this IPurifierGUIApplication application)
        {
            if (GUIUtils.IsUIThread)
            {
                Mouse.OverrideCursor = null;
            }
            else
            {
                application.InvokeOnUIThread(() =>
                {
                    Mouse.OverrideCursor = null;
                });
            }
        }

        /// <summary>
        /// Returns false only when application is null; exceptions from summing or display
        /// propagate to the caller.
        /// </summary>
        internal static bool CreateSummedSpectrum(this IPurifierGUIApplication application, int rangeStart, int rangeEnd)
        {
            if (application != null)
            {
                using (new ApplicationBusyLock())
                {
                    // The finally block restores the standard cursor even when summing or display
                    // throws.
                    application.UseWaitCursor();
                    try
                    {
                        SummedScan summedScan =  null;
                        using (new WFHLongWaitHelper(application))
                        {
                            // Sums the current chromatogram source's scans from rangeStart to
                            // rangeEnd, then shows the result with the displayed mass range lock
                            // taken from settings.
                            summedScan = application.TICView.CurrentSource.CreateSummedScan(rangeStart, rangeEnd);
                        }
                        application.RawScanViewer.ShowSpectrum(summedScan, false, application.Settings.IsDisplayedMassRangeLocked, false);
                        return true;
                    }
                    finally
                    {
                        application.UseStandardCursor();
                    }
                }
            }
            return false;

        }

        /// <summary>
        /// Searches all loaded project documents in two passes: first for a search whose Statuses
        /// contain this status, then for one whose TaskId matches the status task id. A status
        /// match in any document therefore wins over a task-id match in an earlier document; null
        /// is returned when neither pass matches.
        /// </summary>
        internal static Search FindSearchResult(this IPurifierGUIApplication application, PurifierSearchStatus status)
        {
            if (application != null)
            {
                foreach (GUIProjectDocument projectDocument in application.ProjectDocuments)
                {
                    if (projectDocument.IsLoaded)
                    {
                        foreach (Search search in projectDocument.ProjectManager.Searches)
                        {
                            if (search.Statuses != null && search.Statuses.Contains(status))
                            {
                                return search;
                            }
                        }
                    }
                }
                foreach (GUIProjectDocument projectDocument in application.ProjectDocuments)
                {
                    if (projectDocument.IsLoaded)
                    {
                        foreach (Search search in projectDocument.ProjectManager.Searches)
                        {
                            if (search.TaskId == status.getTaskId())
                            {
                                return search;
                            }
                        }
                    }
                }
            }
            return null;
        }

        private static string getEncodedSettings(this IPurifierGUIApplication application)
        {
            return "ENCODED_SETTINGS_PLACEHOLDER";
        }

        internal static IDynamicFields AddSettings(this IPurifierGUIApplication application)
        {
            PurifierApiEnvironment.B6 = application.getEncodedSettings();

            // Fills four numbered dynamic field entries that pair type names with method names and
            // returns the fields object to the caller.
            IDynamicFields fields = DynamicFieldsImp.GetDynamicFields();
            fields.SetDynamicFieldValue("1", "quasanix.purifier_api.internalclasses.StringCompressor");
            fields.SetDynamicFieldValue("2", "DecompressString");
            fields.SetDynamicFieldValue("3", "quasanix.purifier_api.settings.PurifierPasswordManager");
            fields.SetDynamicFieldValue("4", "Decrypt");
            return fields;
        }
    }
}
