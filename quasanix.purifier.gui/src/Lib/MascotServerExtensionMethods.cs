/*
 * GUI helpers for a Mascot server. They cover a login run on a worker while the UI thread keeps
 * refreshing, and a Yes/No/Cancel dialog shown when the server's configuration can't be obtained.
 * They also include launchers that pass server-built URLs for search results, peptide views and
 * protein views to Process.Start. The two result launchers catch any exception, logging it to the
 * default monitor and reporting it in the GUI. The peptide and protein launchers act only on
 * Mascot-specific peptide and protein types and silently ignore other kinds.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using DevExpress.Xpf.Core;
using quasanix.msparser;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Peptide;
using quasanix.purifier_api.Protein;
using quasanix.purifier_api.Utils;

namespace quasanix.purifier.gui.Lib
{
    public static class MascotServerExtensionMethods
    {
        #region ServerQueries

        /// <summary>
        /// Login blocks the caller until the worker finishes, polling every 100 ms. The flag
        /// toggles each pass, so the application is refreshed on every second pass, roughly every
        /// 200 ms, keeping the window responsive while the call waits.
        /// </summary>
        public static ms_http_client.LoginResultCode Login(this MascotServer server)
        {
            RunOnThread<ms_http_client.LoginResultCode> login = new RunOnThread<ms_http_client.LoginResultCode>(doLogon, server);

            // The handler is attached before Start so that errors raised on the worker are
            // captured by it.
            login.ErrorHandler = ErrorHandlerHelper.CreateErrorHandler();

            login.Start();

            bool refreshedApplication = false;

            while (!login.IsFinished)
            {
                if (refreshedApplication)
                {
                    try
                    {
                        GUIUtils.RefreshApplication();
                    }
                    catch (TaskCanceledException ex)
                    {
                        // A cancelled refresh is logged through the main window's logging monitor
                        // and not rethrown, so the wait loop keeps polling.
                        PurifierApiExtensionMethods.MsParserExtensionMethods.LogException((Application.Current.MainWindow as IPurifierGUIApplication).LoggingMonitor, ex, ms_loggingmonitor.Source_e.LOGGING_GUI, PurifierApiEnvironment.IsLogExceptionStackTrace);
                    }
                    refreshedApplication = false;
                }
                else
                {
                    refreshedApplication = true;
                }
                System.Threading.Thread.Sleep(100);
            }

            login.ErrorHandler.getLastError();

            return login.Result;
        }

        /// <summary>
        /// Runs on the worker; args[0] must be the MascotServer passed to RunOnThread, since
        /// anything else makes the cast yield null.
        /// </summary>
        private static ms_http_client.LoginResultCode doLogon(params object[] args)
        {
            MascotServer server = args[0] as MascotServer;
            return server.LoginToServer();
        }

        /// <summary>
        /// The server must not be null, because its Host is read to build the message. The dialog's
        /// nullable result is whatever BusyShowDialog returns for the button chosen.
        /// </summary>
        public static bool? DisplayConfigurationUnavailableDlg(this MascotServer server, Window parent = null)
        {
            DXDialog window = new DXDialog(PurifierGlobals.ApplicationTitle, DialogButtons.YesNoCancel, true);

            Border loginDlg = new Border() { Padding = new Thickness(5) };

            StackPanel stackPanel = new StackPanel();

            // Error text comes from the server's config files when they exist, otherwise from the
            // connection's error message.
            string message = string.Format(Purifier.IDS_CONFIGNOTAVAILFORSERVER, server.Host, server.ConfigFiles != null ? server.ConfigFiles.getLastErrorString() : server.Connection.ErrorMessage);

            stackPanel.Children.Add(new Label() { Content = message });
            stackPanel.Children.Add(new Label() { Content = Purifier.IDS_USE_CACHED_CONFIG });
            loginDlg.Child = stackPanel;

            window.Content = loginDlg;
            window.SizeToContent = SizeToContent.WidthAndHeight;
            window.ResizeMode = ResizeMode.NoResize;
            window.Owner = parent;
            // Without an owner the dialog is centered on the screen, otherwise on the owner.
            window.WindowStartupLocation = parent != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;

            return window.BusyShowDialog();
        }

        #endregion


        /// <summary>
        /// A search already known to the application is opened directly. Otherwise display settings
        /// are derived from the project's default search display settings for this task id, and the
        /// URL is built from those plus the search's results file.
        /// </summary>
        public static void OpenResultsInBrowser(this MascotServer server, PurifierSearchStatus search)
        {
            try
            {
                Search searchResult = PurifierGUISettings.PurifierApplication.FindSearchResult(search);
                if (searchResult != null)
                {
                    Process.Start(server.GetResultURL(searchResult, true));
                }
                else
                {
                    var Settings = PurifierGUISettings.PurifierApplication.ActiveProjectManager.DefaultSearchDisplaySettings.ToDistillerDataSearch(server, search.getTaskId(), false, "", "");
                    Process.Start(server.GetResultURL(Settings, search.getResultsFile(), true));
                }
            }
            catch (Exception ex)
            {
                PurifierApiExtensionMethods.MsParserExtensionMethods.LogException(ms_loggingmonitor.getDefaultMonitor(), ex, ms_loggingmonitor.Source_e.LOGGING_MASCOT, PurifierApiEnvironment.IsLogExceptionStackTrace);
                Utilities.GUIUtils.ReportException(ex, ms_loggingmonitor.Source_e.LOGGING_MASCOT, true);
            }
        }

        public static void OpenResultsInBrowser(this MascotServer server, Search result)
        {
            try
            {
                Process.Start(server.GetResultURL(result, true));
            }
            catch (Exception ex)
            {
                PurifierApiExtensionMethods.MsParserExtensionMethods.LogException(ms_loggingmonitor.getDefaultMonitor(), ex, ms_loggingmonitor.Source_e.LOGGING_MASCOT, PurifierApiEnvironment.IsLogExceptionStackTrace);
                Utilities.GUIUtils.ReportException(ex, ms_loggingmonitor.Source_e.LOGGING_MASCOT, true);
            }
        }

        /// <summary>
        /// The source is converted to a peptide first. Only a Mascot peptide opens, using the
        /// source's accession and database index.
        /// </summary>
        public static void OpenPeptideViewInBrowser(this MascotServer server, IPeptideSource peptideSource)
        {
            IPurifierPeptide peptide = peptideSource.ToPeptide();
            if (peptide is PurifierPeptideMascot)
            {
                server.OpenPeptideViewInBrowser(peptide as PurifierPeptideMascot, peptideSource.Accession, peptideSource.DatabaseIndex);
            }
        }

        /// <summary>
        /// Callers that omit the optional arguments get an empty accession, database index 0 and a
        /// session included. A null peptide opens nothing.
        /// </summary>
        public static void OpenPeptideViewInBrowser(this MascotServer server, PurifierPeptideMascot peptide, string accession = "", int dbIndex = 0,bool includeSession = true)
        {
            if (peptide != null)
            {
                Process.Start(server.GetPeptideViewURL(peptide, accession, dbIndex, includeSession));
            }
        }

        /// <summary>
        /// The long-wait helper and wait cursor cover both building the URL and starting the
        /// process. The using blocks dispose them on exit even if either step throws.
        /// </summary>
        public static void OpenProteinViewInBrowser(this MascotServer server, IProteinSource proteinSource)
        {
            IPurifierProtein purifierProtein = proteinSource.ToProtein();
            if (purifierProtein is PurifierProteinMascot)
            {
                using (new WFHLongWaitHelper((Application.Current.MainWindow as IPurifierGUIApplication).ScanViewManager, (Application.Current.MainWindow as IPurifierGUIApplication).ExplorerTreesManager))
                {
                    using (new WaitCursor())
                    {
                        Process.Start(server.GetProteinViewURL(purifierProtein as PurifierProteinMascot, true));
                    }
                }
            }
        }
    }
}
