using System.Windows;

namespace quasanix.purifier.gui.ProcOptsDlg
{
    /// <summary>
    /// A tab of the processing options dialog: checks its values when left and writes them to the
    /// options when the dialog is confirmed.
    /// </summary>
    public interface IProcOptsPropertyPage
    {
        bool ValidatePage(out UIElement errorElement);
        void ApplyChanges();
    }
}
