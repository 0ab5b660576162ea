/*
 * Shows a message with Yes/No or a single OK button and a check box that suppresses future
 * showings. The suppression lives as an integer under the "Settings" registry section, keyed by
 * the name given to the constructor. DoShowDialog shows the window only while that value reads 0,
 * and either button writes 1 when the box is ticked. A SourceInitialized handler strips the
 * system-menu style from the window.
 */
using quasanix.msparser;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.settings;
using PurifierApiExtensionMethods;
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
namespace quasanix.purifier.gui.Dialogs
{
   public partial class DismissableDlg : Window, INotifyPropertyChanged
   {
      /// <summary>
      /// YesNo shows both buttons; Ok hides the No button, relabels Yes and centres it.
      /// </summary>
      public enum DismissableDlgMode_e
      {
         YesNo,
         Ok
      }

      /// <summary>
      /// Win32 calls used to read and rewrite the window style bits once a handle exists.
      /// </summary>
      [System.Runtime.InteropServices.DllImport("user32.dll")]
      private static extern int SetWindowLong(IntPtr hwnd, int index, int value);
      [DllImport("user32.dll")]
      private static extern int GetWindowLong(IntPtr hwnd, int index);
      /// <summary>
      /// GWL_STYLE (-16) selects the window style word, and WS_SYSMENU is the bit that gives the
      /// title bar its system menu and close button.
      /// </summary>
      private const int GWL_STYLE = -16;
      private const int WS_SYSMENU = 0x00080000;

      private String yesTxt_;
      public String YesHeader
      {
         // Falls back to the resource text only while nothing has been assigned, so the Ok-mode
         // assignment in the constructor takes precedence.
         get { if (yesTxt_ == null) { yesTxt_ = Purifier.TXT_YES; } return yesTxt_; }
         set { if (yesTxt_ != value) { yesTxt_ = value; raisePropertyChanged("YesHeader"); } }
      }

      private String noText_;
      public String NoHeader
      {
         get { if (noText_ == null) { noText_ = Purifier.TXT_NO; } return noText_; }
         set { if (noText_ != value) { noText_ = value; raisePropertyChanged("NoHeader"); } }
      }

      public String DoNoShowAgainHeader { get { return Purifier.TXT_DO_NOT_DISPLAY_AGAIN; } }

      public bool? IsDoNoShowAgain
      {
         // Reads the check box directly, so it is nullable like CheckBox.IsChecked.
         get { return checkBox_.IsChecked; }
      }

      private String message_;

      public String Message
      {
         get { return message_; }
         set { if (message_ != value) { message_ = value; raisePropertyChanged("Message"); } }
      }

      private String registryKey_;
      public bool IsShowDialog
      {
         // Any nonzero stored value suppresses the dialog; a missing value reads as the default 0,
         // so it is shown.
         get { return RegistryHelper.ReadInt("Settings", registryKey_, 0) == 0; }
      }

      public DismissableDlg(String registryKey, DismissableDlgMode_e mode)
      {
         // Subscribed before InitializeComponent so the handler is attached before the window
         // handle is created.
         this.SourceInitialized += new EventHandler(dismissableDlg_SourceInitialized);
         InitializeComponent();

         registryKey_ = registryKey;
         if (mode == DismissableDlgMode_e.Ok)
         {
            noButton_.Visibility = System.Windows.Visibility.Collapsed;
            YesHeader = Purifier.TXT_OK;
            // Centres the remaining button on the window width; for example, a 400-wide window and
            // an 80-wide button give a left of 160.
            Canvas.SetLeft(yesButton_, Width / 2 - yesButton_.Width / 2);
         }

         Title = Purifier.IDH_MASCOT_DISTILLER;
      }

      void dismissableDlg_SourceInitialized(object sender, EventArgs e)
      {
         var helper = new WindowInteropHelper(this);
         var value = GetWindowLong(helper.Handle, GWL_STYLE);
         // Clearing the bit removes the system menu and with it the title-bar close button,
         // leaving the dialog's own buttons as the ways to answer.
         SetWindowLong(helper.Handle, GWL_STYLE, value & ~WS_SYSMENU);
      }

      public bool? DoShowDialog()
      {
         bool? returnValue = null;
         // A null result means the dialog was suppressed; otherwise the value from BusyShowDialog
         // is passed back.
         if(IsShowDialog)
         {
            returnValue = this.BusyShowDialog();
         }
         return returnValue;
      }
      

      public event PropertyChangedEventHandler PropertyChanged;

      private void raisePropertyChanged(String property)
      {
         if (PropertyChanged != null)
         {
            PropertyChanged(this, new PropertyChangedEventArgs(property));
         }
      }

      #region EventHandlers

      private void yesButton__Click(object sender, RoutedEventArgs e)
      {
         // With a blank key nothing is written, so the dialog is never suppressed. Only the flag
         // is stored, not which button was pressed.
         if (checkBox_.IsChecked == true && !registryKey_.IsNullOrWhiteSpace())
         {
            RegistryHelper.WriteInt("Settings", registryKey_, 1);
         }

         DialogResult = true;
      }

      private void noButton__Click(object sender, RoutedEventArgs e)
      {
         // Ticking the box and pressing No suppresses later showings too; future calls then return
         // null rather than false.
         if (checkBox_.IsChecked == true && !registryKey_.IsNullOrWhiteSpace())
         {
            RegistryHelper.WriteInt("Settings", registryKey_, 1);
         }

         DialogResult = false;
      }

      #endregion
   }
}
