/*
 * Scopes a help string to one WinForms dialog for the length of a using block. Either constructor
 * subscribes the dialog's help event to HelpProvider.WinFormsHelp, turns on its Help button, and
 * stores the string under the component. Dispose removes that string again.
 */
using System;
using quasanix.purifier_api;
using System.ComponentModel;
using System.Windows;

namespace quasanix.purifier.gui.Help
{
    /// <summary>
    /// A class to use in using statements with WinForms dialogs to apply help strings to them.
    /// </summary>
    public class WinFormsHelpHelper : IDisposable
    {
        /// <summary>
        /// The component whose help entry is registered here and removed on Dispose.
        /// </summary>
        private Component component_;

        /// <summary>
        /// Takes the help string attached directly to parent; parents further up are not searched.
        /// </summary>
        public WinFormsHelpHelper(Component component, DependencyObject parent)
        {
            component_ = component;

            // Remove then add keeps one subscription when several helpers wrap the same dialog.
            // Removing an absent handler does nothing.
            if (this.component_ is System.Windows.Forms.CommonDialog)
            {
                (this.component_ as System.Windows.Forms.CommonDialog)!.HelpRequest -= HelpProvider.WinFormsHelp;
                (this.component_ as System.Windows.Forms.CommonDialog)!.HelpRequest += HelpProvider.WinFormsHelp;

                // FileDialog shows its Help button only when ShowHelp is true. Other common
                // dialogs are not changed here.
                if (this.component_ is System.Windows.Forms.FileDialog)
                {
                    (this.component_ as System.Windows.Forms.FileDialog)!.ShowHelp = true;
                }
            }
            else if (component is FileDialogExtenders.FileDialogControlBase)
            {
                ((component as FileDialogExtenders.FileDialogControlBase)!).HelpRequested -= HelpProvider.WinFormsHelp;
                ((component as FileDialogExtenders.FileDialogControlBase)!).HelpRequested += HelpProvider.WinFormsHelp;
                ((component as FileDialogExtenders.FileDialogControlBase)!).FileDlgShowHelp = true;
            }

            HelpProvider.SetWinFormsHelpString(this.component_, HelpProvider.GetHelpString(parent));
        }

        /// <summary>
        /// Same wiring as the other constructor, but with the help string given directly.
        /// </summary>
        public WinFormsHelpHelper(Component component, string helpString)
        {
            this.component_ = component;

            if (this.component_ is System.Windows.Forms.CommonDialog)
            {
                (this.component_ as System.Windows.Forms.CommonDialog)!.HelpRequest -= HelpProvider.WinFormsHelp;
                (this.component_ as System.Windows.Forms.CommonDialog)!.HelpRequest += HelpProvider.WinFormsHelp;

                if (this.component_ is System.Windows.Forms.FileDialog)
                {
                    (this.component_ as System.Windows.Forms.FileDialog)!.ShowHelp = true;
                }
            }
            else if (component is FileDialogExtenders.FileDialogControlBase)
            {
                ((component as FileDialogExtenders.FileDialogControlBase)!).HelpRequested -= HelpProvider.WinFormsHelp;
                ((component as FileDialogExtenders.FileDialogControlBase)!).HelpRequested += HelpProvider.WinFormsHelp;
                ((component as FileDialogExtenders.FileDialogControlBase)!).FileDlgShowHelp = true;
            }

            HelpProvider.SetWinFormsHelpString(this.component_, helpString);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the explicit Dispose path clears the entry.
                HelpProvider.ClearWinFormsHelpString(component_);
            }
        }
    }
}
