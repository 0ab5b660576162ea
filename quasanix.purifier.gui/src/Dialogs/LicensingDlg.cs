/*
 * Shows a licensing dialog that offers two ways to register: open a generated HTML registration
 * page in the default browser, or preview offline registration text and save registration XML to a
 * file. The header, help and button captions come from string resources through read-only
 * properties; only CancelButtonText raises PropertyChanged. Setting MonitorClipboard to true
 * starts a DispatcherTimer that polls the clipboard for a licence every two seconds. While
 * monitoring, the register and save actions leave the dialog open, and the dialog closes from the
 * timer tick once a licence is found. Closing the window stops the timer.
 */
using System;
using System.Windows;
using System.Windows.Media;
using DevExpress.Xpf.Core;
using System.Diagnostics;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Utilities;
using System.ComponentModel;
using quasanix.msquantlib;
using System.IO;
using quasanix.purifier.gui.settings;
using quasanix.msparser;
using quasanix.purifier.gui.Help;
using System.Windows.Controls;
using System.Windows.Threading;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Dialogs
{
   public partial class LicensingDlg : Window, INotifyPropertyChanged
   {
      string message_;

      string cancelButtonTxt_;

      /// <summary>
      /// Changed only through MonitorClipboard, whose setter starts or stops timer_ only when the
      /// value actually flips; assigning the same value again does nothing.
      /// </summary>
      bool monitorClipboard_;

      /// <summary>
      /// Created on the first start and reused afterwards; null means monitoring has never been
      /// started.
      /// </summary>
      DispatcherTimer timer_;

      #region Constructors and Destructors
      public LicensingDlg( )
      {
         Message = string.Empty;
         this.InitializeComponent( );
      }
      #endregion

      #region Properties
      public string Message
      {
         get
         {
            return message_;
         }
         set
         {
            if ( message_ != value )
            {
               message_ = value;
            }
         }
      }

      public string DlgHeader
      {
         get
         {
            return Purifier.IDH_LICENSINGDLG;
         }
      }

      public string Help
      {
         get
         {
            return Purifier.TXT_HELP;
         }
      }

      public string RegisterOnline
      {
         get
         {
            return Purifier.IDH_REGISTER_ONLINE;
         }
      }

      public string PrintRegistrationForm
      {
         get
         {
            return Purifier.IDH_PRINT_REGISTRATION_FORM;
         }
      }

      /// <summary>
      /// An unset or whitespace caption falls back to the TXT_CANCEL resource and is cached in the
      /// field on first read, so the button always has a label.
      /// </summary>
      public string CancelButtonText
      {
         get
         {
            if ( cancelButtonTxt_.IsNullOrWhiteSpace( ) )
               cancelButtonTxt_ = Purifier.TXT_CANCEL;
            return cancelButtonTxt_;
         }
         set
         {
            if ( cancelButtonTxt_ != value )
            {
               cancelButtonTxt_ = value;
               raisePropertyChanged( "CancelButtonText" );
            }
         }
      }

      /// <summary>
      /// While true, registering online or saving the form keeps the dialog open so the timer can
      /// go on waiting for a licence to be pasted.
      /// </summary>
      public bool MonitorClipboard
      {
         get
         {
            return monitorClipboard_;
         }
         set
         {
            if ( monitorClipboard_ != value )
            {
               monitorClipboard_ = value;
               if ( MonitorClipboard )
                  startClipboardMonitor();
               else
                  stopClipboardMonitor();
            }
         }
      }
      #endregion

      #region INotifyPropertyChangedHandling
      public event PropertyChangedEventHandler PropertyChanged;
      private void raisePropertyChanged( string property )
      {
         if ( PropertyChanged != null )
         {
            PropertyChanged( this, new PropertyChangedEventArgs( property ) );
         }
      }
      #endregion      

      /// <summary>
      /// Writes the registration HTML to a temporary .htm file, registered for deletion, and opens
      /// it through the shell, which starts the default browser. Any failure while writing or
      /// launching reports the browser error and leaves the dialog open.
      /// </summary>
      private void registerOnline__Click( object sender, RoutedEventArgs e )
      {
         quasanix.purifier_api.TemporaryFile tempFile = new quasanix.purifier_api.TemporaryFile( ".htm" );
         PurifierApiEnvironment.RegisterTemporaryFileForDeletion( tempFile );

         try
         {
            using ( StreamWriter writer = new StreamWriter( tempFile.FilePath ) )
            {
               writer.WriteLine( PurifierApiEnvironment.GetRegistrationHTML( ) );
            }
            Process.Start( tempFile.FilePath );

            // only close the dialog if not monitoring the clipboard
            if ( !MonitorClipboard )
               DialogResult = true;
         }
         catch ( Exception )
         {
            GUIUtils.ReportError( ErrorMessagesGUI.ERR_ERRORLAUNCHINGBROWSER, true );
         }
      }

      private void getValues( out string volId, out string netBiosName, out string macPrimary )
      {
         volId = string.Empty;
         netBiosName = string.Empty;
         macPrimary = string.Empty;

         try
         {
            volId = ms_purifierlic.getSystemVolumeId( );
         }
         catch {}

         try
         {
            netBiosName = ms_purifierlic.getNetBIOSName( );
         }
         catch {}
         
         try
         {
            macPrimary = ms_purifierlic.getPrimaryMACAddress( );
         }
         catch {}
      }

      /// <summary>
      /// Shows the offline registration instructions in a preview dialog; if the user picks OK,
      /// asks for a file name and writes the registration XML there.
      /// </summary>
      private void printRegistrationForm__Click( object sender, RoutedEventArgs e )
      {
         // Fills the resource template with the OFFLINE_CASE setting and the licence database
         // directory.
         string regInfo = string.Format( Purifier.IDS_OFFLINE_REGISTRATION, PurifierSettings.GetDefaultSettings().GetStringValue( PurifierSettings.SettingsNames_e.OFFLINE_CASE ),
                                          PurifierApiEnvironment.LicDBDirectory );

         DXDialog dlg = new DXDialog( Purifier.IDS_LICENCE_INFO, DialogButtons.OkCancel, true );

         // add a text box to the dialog to contain the info
         Border b = new Border() { Padding = new Thickness( 5 ) };

         // A read-only text box, not a label, so the user can select and copy the fixed-width
         // text.
         TextBox textBox = new TextBox()
         {
            IsReadOnly = true,
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            FontFamily = new FontFamily("Courier")
         };

         textBox.Text = regInfo;
         // Matching the background and border to the control colour makes the box look like static
         // text.
         textBox.Background = SystemColors.ControlBrush;
         textBox.BorderBrush = SystemColors.ControlBrush;
         b.Child = textBox;

         dlg.Content = b;

         dlg.SizeToContent = SizeToContent.WidthAndHeight;
         dlg.Owner = this;
         dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;

         // Only OK goes on to the save step; Cancel writes nothing and keeps this dialog open.
         if ( dlg.BusyShowDialog() == true )
         {
            try
            {
               using ( new ApplicationBusyLock( ) )
               {
                  System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                  saveFileDialog.Filter = "XML Files (*.xml)|*.xml";
                  saveFileDialog.FileName = "registration.xml";

                  using( new WinFormsHelpHelper( saveFileDialog, "Documents/Reference/Toolbars.htm" ) )
                  {
                     if ( saveFileDialog.BusyShowDialog() == System.Windows.Forms.DialogResult.OK )
                     {
                        using ( StreamWriter writer = new StreamWriter( saveFileDialog.FileName ) )
                        {
                           writer.Write( PurifierApiEnvironment.GetRegistrationXML(false) );
                        }

                        // close the dialog if not intending to monitor the clipboard otherwise stay open until
                        // the licence has been saved.
                        if ( !MonitorClipboard )
                           DialogResult = true;
                     }
                  }
               }
            }
            catch ( Exception ex )
            {
               // Failures from the save dialog or from writing the file are reported to the
               // application, and this dialog stays open.
               PurifierGUISettings.PurifierApplication.ReportException( ex, (ms_loggingmonitor.Source_e)7 );
            }
         }
      }

      #region Command Handlers

      /// <summary>
      /// A second call while the timer is running does nothing. A restart after a stop reuses the
      /// existing timer, so the Tick handler is never attached twice.
      /// </summary>
      private void startClipboardMonitor()
      {
         if ( timer_ == null )
         {
            timer_ = new DispatcherTimer();
            timer_.Interval = new TimeSpan( 0, 0, 2 );
            timer_.Tick += new EventHandler( timer__Tick );
            timer_.Start();
         }
         else if ( !timer_.IsEnabled )
            timer_.Start();
      }

      /// <summary>
      /// On each tick, looks for a licence on the clipboard. Once one is found, asks whether to
      /// save it: Yes saves it and re-runs the licence check, No closes without saving, and Cancel
      /// keeps the dialog open.
      /// </summary>
      private void timer__Tick( object sender, EventArgs e )
      {
         string clip;

         if ( PurifierApiEnvironment.CheckClipboardForLic( out clip ) )
         {
            // Stopped before the message box opens, so later ticks cannot raise a second prompt
            // while this one is waiting.
            timer_.Stop();

            MessageBoxResult result = MessageBoxResult.Cancel;

            using ( new ApplicationBusyLock( ) )
            {
               result = MessageBox.Show( this, Purifier.IDS_SAVE_LICENCE, Purifier.IDH_MASCOT_DISTILLER, MessageBoxButton.YesNoCancel, MessageBoxImage.Question, MessageBoxResult.Yes );
            }

            // After Cancel the timer stays stopped and the dialog stays open.
            if ( result == MessageBoxResult.Cancel )
               return;

            if ( result == MessageBoxResult.Yes )
            {
               PurifierApiEnvironment.SaveLicence( false, true );
               string errMsg;
               bool trialExpired;
               bool demoLicence;
               PurifierApiEnvironment.CheckLicence( out errMsg, out trialExpired, out demoLicence );
            }

            // Both Yes and No end the dialog with a true result.
            DialogResult = true;
         }
      }

      /// <summary>
      /// Does nothing if the timer was never created or is already stopped; the timer is kept so it
      /// can be restarted.
      /// </summary>
      private void stopClipboardMonitor()
      {
         if ( timer_ != null )
         {
            if ( timer_.IsEnabled )
               timer_.Stop();
         }
      }

      /// <summary>
      /// Stops polling so no tick can run against a window that is closing.
      /// </summary>
      private void Window_Closing( object sender, CancelEventArgs e )
      {
         if ( timer_ != null )
            stopClipboardMonitor();
      }

      private void Window_Loaded( object sender, RoutedEventArgs e )
      {
         // when monitoring the clipboard, set the topmost false here
         // or doesn't fire the timer until the window becomes active.

         if ( MonitorClipboard )
            Topmost = false;
      }
      #endregion
   }
}
