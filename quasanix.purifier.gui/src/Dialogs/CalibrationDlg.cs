/*
 * Dialog window that exposes localized captions for binding, hands out the calibration lock-spray
 * settings held by its lockspraySettings_ element, and enables that element only while the
 * application has no active project document; the save handler closes the dialog with a true
 * result.
 */
using System.Windows;
using quasanix.purifier.gui.settings;
namespace quasanix.purifier.gui.Dialogs
{
  /// <summary>
  /// Interaction logic for CalibrationDlg.xaml
  /// </summary>
  public partial class CalibrationDlg : Window
  {
    #region Properties
 
    public string LocksprayHeader { get { return resources.Purifier.TXT_LOCKSPRAY_TAB;} }

    public string SaveTxt{get{return resources.Purifier.TXT_SAVE;}}

    public string CancelTxt{get{return resources.Purifier.TXT_CANCEL;}}

    public string HelpTxt{get{ return resources.Purifier.TXT_HELP;}}

    public string WindowHeader { get { return resources.Purifier.IDS_CALIBRATION; } }

    public purifier_api.Calibration.LockSpraySettings LockSpraySettings
    {
      get
      {
        return lockspraySettings_.CalibrationSettings;
      }
    }

    public bool IsLocksprayEnabled
    {
      get 
      {
        // True only when no project document is active, so the lock-spray element is disabled
        // whenever a project is open.
        return PurifierGUISettings.PurifierApplication.ActiveProjectDocument == null;
      }
    }
    #endregion

    #region Event Handlers

    public CalibrationDlg()
    {
      InitializeComponent();
      Help.HelpProvider.SetHelpString(this, "Documents/Calibration.htm");
      // Evaluated once, after InitializeComponent has created the element; opening or closing a
      // project later does not change it.
      lockspraySettings_.IsEnabled = IsLocksprayEnabled;
    }

  private void save__Click(object sender, RoutedEventArgs e)
  {
    DialogResult = true;
  }
    #endregion
  }
}
