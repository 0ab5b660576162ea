/*
 * Hides the application's progress dialog, if one exists, when constructed, and asks it to unhide
 * on Dispose, for use around a using block.
 */
using quasanix.purifier.gui.settings;
using System;

namespace quasanix.purifier.gui.Utilities
{
    class HideProgressDialogHelper : IDisposable
    {
        public HideProgressDialogHelper()
        {
            if (PurifierGUISettings.PurifierApplication.ProgressDialog != null)
            {
                PurifierGUISettings.PurifierApplication.ProgressDialog.RequestHide();
            }
        }

        private bool disposedValue = false;

        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // The dialog is looked up again here, so the unhide goes to whichever dialog is
                // current at dispose time, and nothing happens if there is none.
                if (disposing && PurifierGUISettings.PurifierApplication.ProgressDialog != null)
                {
                    PurifierGUISettings.PurifierApplication.ProgressDialog.RequestUnhide();
                }

                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
