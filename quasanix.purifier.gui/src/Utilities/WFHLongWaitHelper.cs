/*
 * Puts WinForms-hosted views into a shared wait state while long work runs. A static counter
 * tracks live helpers. Each constructor increments it and, through InvokeOnUIThread, sets the
 * redirection visibility of every WinForms tree and of the scan view to AloDisable. Dispose
 * decrements the counter, and only when the last helper goes does it restore normal visibility,
 * record a redraw timestamp and restore the scan viewers and trees from screenshots.
 */
using Microsoft.DwayneNeed.Interop;
using quasanix.purifier.gui.Trees.Managers;
using quasanix.purifier.gui.Trees;
using quasanix.purifier.gui.ScanView;
using System;
using System.Windows;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.Utils;
namespace quasanix.purifier.gui.Utilities
{
    public class WFHLongWaitHelper : IDisposable
    {        

        private PurifierExplorerTreesManager treesManager_;
        private ScanViewManager scanViewManager_;
        /// <summary>
        /// Static, so nested or concurrent helpers share one count.
        /// </summary>
        private static object lock_ = new object();
        private static int count_ = 0;

        private static void registerHelper()
        {
            lock (lock_)
            {
                count_++;
            }
        }

        private static void unregisterHelper()
        {
            lock (lock_)
            {
                count_--;
                // Clamped at zero. Without the clamp, one extra unregister leaves -1; an outer
                // helper would then count 0 and an inner one 1, and the inner Dispose would
                // restore while the outer one is still alive.
                if (count_ < 0)
                {
                    count_ = 0;
                }
            }
        }

        internal static int GetHelperCount()
        {       
            lock (lock_)
            {
                return count_;
            }
        }

        public WFHLongWaitHelper(IPurifierGUIApplication application)
        {
            registerHelper();
            scanViewManager_ = application.ScanViewManager;
            treesManager_ = application.ExplorerTreesManager;
            initialise();
        }

        public WFHLongWaitHelper(ScanViewManager scanViewManager, PurifierExplorerTreesManager explorerTreesManager)
        {
            registerHelper();
            scanViewManager_ = scanViewManager;
            treesManager_ = explorerTreesManager;
            initialise();
        }

        private void initialise()
        {
            scanViewManager_.Application.InvokeOnUIThread(delegate
            {
                // Every TreeType_e value is looked up; trees that are absent or not WinForms are
                // skipped.
                foreach (var val in Enum.GetValues(typeof(TreeType_e)))
                {
                    IPurifierTree tree = treesManager_.GetTree((TreeType_e)val);
                    if (tree != null && tree.IsWinForms())
                    {
                        (tree as IPurifierWinFormsTree).AirspaceDecorator.RedirectionVisibility = RedirectionVisibility.AloDisable;
                    }

                }
                scanViewManager_.SetAirspaceRedirectionVisibility(RedirectionVisibility.AloDisable);
            }
            );
        }

        public void Dispose()
        { 
            Dispose(true); 
        }

        /// <summary>
        /// Example: an outer helper takes the count to 1 and an inner one to 2. The inner Dispose
        /// drops it to 1 and restores nothing; the outer Dispose reaches 0 and restores. The
        /// restored visibility is Hidden in a remote session whose airspace mode is
        /// PREVENT_CLIENT_REDIRECTION, and LocalOnly otherwise.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            unregisterHelper();

            if (GetHelperCount() <= 0)
            {
                scanViewManager_.Application.InvokeOnUIThread(delegate
                {
                    scanViewManager_.SetAirspaceRedirectionVisibility(PurifierMainWindow.IsRemoteSession 
                        && PurifierGlobals.RemoteSessionAirspaceMode == global::RemoteDesktopAirspaceMode.PREVENT_CLIENT_REDIRECTION ? RedirectionVisibility.Hidden : RedirectionVisibility.LocalOnly);

                    foreach (TreeType_e val in Enum.GetValues(typeof(TreeType_e)))
                    {
                        IPurifierTree tree = treesManager_.GetTree(val);
                        if (tree != null && tree.IsWinForms())
                        {
                            (tree as IPurifierWinFormsTree).AirspaceDecorator.RedirectionVisibility= PurifierMainWindow.IsRemoteSession
                        && PurifierGlobals.RemoteSessionAirspaceMode == global::RemoteDesktopAirspaceMode.PREVENT_CLIENT_REDIRECTION ? RedirectionVisibility.Hidden : RedirectionVisibility.LocalOnly;
                        }

                    }
                    // Seconds since the Unix epoch in UTC, as a fractional double.
                    AsdGlobals.LastRedrawTimestamp = (DateTime.UtcNow - new System.DateTime(1970, 1, 1)).TotalSeconds;
                    scanViewManager_.RestoreScanViewers();
                    scanViewManager_.Application.ExplorerTreesManager.RestoreTreeUIFromScreenshots();
                }
            );
            }
        }
    }
}
