using DevExpress.Xpf.Grid;
using quasanix.msparser;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.ScanView;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Trees;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.Peptide;
using quasanix.purifier_api.progress;
using System;
using System.Threading.Tasks;
using System.Threading;
using System.Windows.Controls;
using PurifierApiExtensionMethods;
using System.Windows;
using System.Reflection;
using System.Windows.Forms;
using MenuItem = System.Windows.Controls.MenuItem;

namespace quasanix.purifier.gui.Menus
{
    public static partial class TreeAndScanViewMenuHelper
    {
        private static async void launchMSBlastSearch(object sender, RoutedEventArgs e)
        {
            IProjectManager manager = null;
            // Starts as LAUNCH_FAILED so any path that never reaches a Launch call reports a
            // launch failure.
            MSBlastServerExtensions.MSBlastLaunchRespose_e launchResponse = MSBlastServerExtensions.MSBlastLaunchRespose_e.LAUNCH_FAILED;

            // Turn off the UI stuff
            IPurifierGUIApplication gApp = PurifierGUISettings.PurifierApplication;
            // The whole application stays disabled for the launch; the finally block re-enables it
            // even if a launch throws.
            gApp.SetIsEnabled(false);

            try
            {
                using (WaitCursor c = new WaitCursor())
                {
                    using (WFHLongWaitHelper waitHelper = new WFHLongWaitHelper(gApp))
                    {
                        if (((MenuItem)sender).CommandParameter is IPeptideSource)
                        {
                            IPeptideSource source = ((MenuItem)sender).CommandParameter as IPeptideSource;
                            manager = source.GetPeptideProjectManager();
                            launchResponse = manager.DistillerData.MSBlastPrefs.DefaultServer.Launch(source);
                        }
                        else if (((MenuItem)sender).CommandParameter is ISequenceTagProvider)
                        {
                            ISequenceTagProvider source = ((MenuItem)sender).CommandParameter as ISequenceTagProvider;
                            manager = source.GetProjectDocument().ProjectManager;
                            launchResponse = manager.DistillerData.MSBlastPrefs.DefaultServer
                                .Launch(source, default(int?));
                        }
                        else if (((MenuItem)sender).CommandParameter is IDeNovoSolutionProvider)
                        {
                            IDeNovoSolutionProvider denovoSource = ((MenuItem)sender).CommandParameter as IDeNovoSolutionProvider;
                            manager = denovoSource.Document.ProjectManager;

                            CancellationTokenSource cts = new CancellationTokenSource();
                            cts.Token.ThrowIfCancellationRequested();
                            PurifierProgressPump.GetDefaultProgressPump().CreateLinkedCancellationTokenSource(cts.Token);

                            // The de novo launch runs on a worker thread so the UI thread stays
                            // free while it works; launchResponse is read only after the await
                            // completes.
                            await Task.Factory.StartNew(() =>
                            {
                                try
                                {
                                    launchResponse =
                                        manager.DistillerData.MSBlastPrefs.DefaultServer.Launch(denovoSource);
                                }
                                catch (OperationCanceledException) {}
                            }, cts.Token);
                        }
                    }

                    // The switch runs after the wait helper is disposed, so warnings appear once
                    // the long-wait display is gone. LAUNCH_SUCCEEDED-type values fall through
                    // with no message; a command parameter matching none of the three types leaves
                    // LAUNCH_FAILED and shows the launch warning.
                    switch (launchResponse)
                    {
                        case MSBlastServerExtensions.MSBlastLaunchRespose_e.LAUNCH_FAILED:
                            GUIUtils.DisplayWarningMessage(ErrorMessagesGUI.ERR_COULDNOTLAUNCH_IE, true);
                            break;
                        case MSBlastServerExtensions.MSBlastLaunchRespose_e.NAVIGATION_FAILED:
                            GUIUtils.DisplayWarningMessage(ErrorMessagesGUI.ERR_COULDNOTNAVIGATETOSITE, true);
                            break;
                        case MSBlastServerExtensions.MSBlastLaunchRespose_e.PASTE_FAILED:
                            // manager is only null when no branch matched, and then the response
                            // is LAUNCH_FAILED, so this case and the next can dereference it.
                            GUIUtils.DisplayWarningMessage(string.Format(ErrorMessagesGUI.ERR_COULDNOTPASTESEQUENCE_NOCLIP, manager.DistillerData.MSBlastPrefs.DefaultServer.HTMLField, manager.DistillerData.MSBlastPrefs.DefaultServer.Server), true);
                            break;
                        case MSBlastServerExtensions.MSBlastLaunchRespose_e.PROTECTED_MODE_ENABLED:
                            GUIUtils.DisplayWarningMessage(string.Format(ErrorMessagesGUI.ERR_IE_PROTECTED_MODE_ENABLED, manager.DistillerData.MSBlastPrefs.DefaultServer.HTMLField), true);
                            break;
                    }
                }
            }
            finally
            {
                gApp.SetIsEnabled(true);
            }
        }

#if false // No caller, and these name types that exist nowhere (DataFieldManager, PurifierProgressDialog, LogManager,
          // ContextMenuItem, GUIUtils.FindOwningWindow); the Percolator job and the digest/fragmentation deletes run through getPercolator_Click, deleteDigestNode_Click and deleteFragmentationNode_Click.
        /// <summary>
        /// Downloads rescoring files for the Search in the menu's CommandParameter and, on success,
        /// runs the regression over its data field.
        /// </summary>
        private static async void downloadPercolatorHandler( object sender, RoutedEventArgs e )
        {
            try
            {
                ErrorHandler errors = null;
                Search srch = (Search) (((MenuItem) sender).CommandParameter);

                bool downloadedFiles = await Task.Factory.StartNew( () =>
                {
                    try
                    {
                        using (new WaitCursor(PurifierGUISettings.PurifierApplication))
                        {
                            return srch.DownloadPercolatorFiles(ref errors);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation is treated as "nothing downloaded", which skips the
                        // regression step.
                        return false;
                    }
                });
                // Regression runs only when the download returned true; errors is passed by ref to
                // the download and then overwritten by the regression's out value.
                if (downloadedFiles && new DataFieldManager().PercolatorRegression(srch.GetDataField(), srch.GetSearchID(), out errors))
                {
                    (GUIUtils.FindOwningWindow() as PurifierProgressDialog)?.SetProgressReport(null, 100, null);
                }
            }
            catch ( Exception ex )
            {
                // async void handlers cannot surface exceptions to the caller, so every failure is
                // logged here instead of crashing the dispatcher.
                LogManager.LogError( ex, "downloadPercolatorHandler", MethodBase.GetCurrentMethod() );
            }
        }

        /// <summary>
        /// The menu item's parameter wraps a ContextMenuItem whose own parameter is the digest
        /// node; a node of another type gives null and fails at node.Document.
        /// </summary>
        private static void DeleteNodeEventHandler(object sender, RoutedEventArgs e)
        {
            var node = ((ContextMenuItem)((MenuItem)sender).CommandParameter).CommandParameter as PurifierCalculatorTreeDigestNode;
            var document = node.Document;

            // We can't safely modify the tree while the engine is doing a query against it
            PurifierGUISettings.PurifierApplication.ExplorerTreesManager.CalculatorTree
                .SuspendLayout();
            // Removal happens between SuspendLayout and ResumeLayout so the tree is not laid out
            // against a half-removed node.
            node.ParentNode.RemoveChildNode(node);
            PurifierGUISettings
                .PurifierApplication
                .ExplorerTreesManager
                .CalculatorTree
                .ResumeLayout();
            // Forces a layout pass after resuming so the removed node disappears straight away.
            PurifierGUISettings.PurifierApplication.ExplorerTreesManager.CalculatorTree.RecalcLayout();
            ScanViewerPane scanView;
            PurifierGUISettings.PurifierApplication.ScanViewManager.GetScanViewer(document.ProjectManager, out scanView);
            // No scan viewer may be open for this project, hence the null-conditional call.
            scanView?.RefreshPanels(document);
            // Marked modified last, after the tree and panels reflect the removal.
            document.MarkAsModified();
        }

        /// <summary>
        /// Same sequence as the digest delete, for a fragmentation node: suspend, remove, resume,
        /// relayout, refresh panels, mark modified.
        /// </summary>
        private static void DeleteFragmentationEventHandler(object sender, RoutedEventArgs e)
        {
            var node = ((ContextMenuItem)((MenuItem)sender).CommandParameter).CommandParameter as PurifierCalculatorTreeFragmentationNode;
            var document = node.Document;

            PurifierGUISettings
                .PurifierApplication
                .ExplorerTreesManager
                .CalculatorTree
                .SuspendLayout();
            node.ParentNode.RemoveChildNode(node);
            PurifierGUISettings
                .PurifierApplication
                .ExplorerTreesManager
                .CalculatorTree
                .ResumeLayout();
            PurifierGUISettings.PurifierApplication.ExplorerTreesManager.CalculatorTree.RecalcLayout();
            ScanViewerPane scanView;
            PurifierGUISettings.PurifierApplication.ScanViewManager.GetScanViewer(document.ProjectManager, out scanView);
            scanView?.RefreshPanels(document);
            document.MarkAsModified();
        }
#endif
    }
}
