/*
 * Dialog that lets the user check for a newer version now or postpone, and choose the check
 * interval and whether checks run in the background. The UpdateServer property lazily takes the
 * environment's update server, whose interval options and stored interval feed the bound frequency
 * choice, while raisePropertyChanged notifies the view. Check now disables the application,
 * queries the server on a worker thread under a wait cursor, opens the returned address if an
 * update exists, then saves the settings and re-enables the application. Both buttons close the
 * dialog with a true result only if the server reports itself valid afterwards.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Settings;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Dialogs
{
  public partial class CheckUpdateDlg : Window, INotifyPropertyChanged
  {
    #region Var

    private UpdateServer server_;

    private string updateFrequency_;

    private bool backgroundCheck_;

    #endregion

    #region Helpers

    private void raisePropertyChanged(string property)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(property));
    }
    #endregion

    #region Properties


    #region Resources
    public string Message
    {
      get{ return resources.Purifier.TXT_UPDATE_DLG_MESSAGE;}
    }

    public string CheckEvery
    {
      get { return Purifier.IDH_CHECKEVERY;}
    }

    public string CheckNowHeader
    {
      get { return Purifier.IDS_CHECKNOW; }
    }

    public string CheckInBackground
    {
      get { return Purifier.IDH_CHECKINBACKGROUND; }
    }

    public string RemindMeLater
    {
      get { return Purifier.IDH_REMINDLATER; }
    }

    #endregion
    #endregion

    public event PropertyChangedEventHandler PropertyChanged;

    #region Property
    public System.Collections.Generic.IEnumerable<string> UpdateCheckFrequencyOptions
    {
      get{ return UpdateServer.UpdateIntervalCV; }
    }

    public string UpdateCheckFrequency
    {
      get
      {
        // An empty or whitespace field falls back to the server's stored interval and caches it,
        // so the first read shows the saved setting.
        if(updateFrequency_.IsNullOrWhiteSpace())
          updateFrequency_ = UpdateServer.UpdateCheckInterval;

        return updateFrequency_;
      }
      set
      {
        // Compares against the getter rather than the field, so the fallback is applied first and
        // assigning the stored interval raises no change.
        if(UpdateCheckFrequency != value)
        {
          updateFrequency_ = value;
          raisePropertyChanged("UpdateCheckFrequency");
        }
      }
    }


    public bool IsCheckInBackground
    {
      get{ return backgroundCheck_ ;}

      set
      {
        if(backgroundCheck_ != value)
        {
          backgroundCheck_ = value;
          raisePropertyChanged("IsCheckInBackground");
        }
      }
    }

    public UpdateServer UpdateServer
    {
      get
      {
        if(server_ == null)
          server_ = PurifierApiEnvironment.UpdateServer;

        return server_;
      }
      set
      {
        if(server_ != value)
        {
          server_ = value;
          // Replacing the server re-syncs the background flag and makes bindings re-read options
          // and interval; the interval field is not cleared, so a value chosen earlier still wins
          // over the new server's stored one.
          IsCheckInBackground = server_.IsBackgroundCheck;

          raisePropertyChanged("UpdateCheckFrequencyOptions");
          raisePropertyChanged("UpdateCheckFrequency");
        }
      }
    }
    #endregion

    #region Construktor

    public CheckUpdateDlg()
    {
      InitializeComponent();

      // Reading UpdateServer here performs the lazy load from the environment.
      IsCheckInBackground = UpdateServer.IsBackgroundCheck;

      Title = resources.Purifier.IDH_MASCOT_DISTILLER;
    }
    #endregion

    #region Event Handlers
    private async void checkNowButton__Click(object sender, RoutedEventArgs e)
    {
      // The application stays disabled for the whole check; the finally block re-enables it even
      // if the check throws.
      PurifierGUISettings.PurifierApplication.SetIsEnabled(false);
      try
      {
        bool updateAvailable = false;

        using (var wait = new WaitCursor(PurifierGUISettings.PurifierApplication))
        {
          updateAvailable = await doCheckForUpdates(wait);
        }
        
        if(!updateAvailable)
        {
          // With no update found, an invalid server means the query itself failed, so its error is
          // reported instead of the no-update message.
          if(UpdateServer.isValid())
            PurifierGUISettings.PurifierApplication.DisplayMessage(Purifier.IDS_NOUPDATEAVAILABLE);
          else
            PurifierGUISettings.PurifierApplication.ReportError(UpdateServer, false);
        }
      }
      finally
      {
        // The chosen interval and background updateAvailable are saved even when the check fails.
        UpdateServer.UpdateServerSettings(UpdateCheckFrequency, IsCheckInBackground);
        
        PurifierGUISettings.PurifierApplication.SetIsEnabled(true);
      }

      // Runs only if nothing escaped the try block; with an invalid server the dialog stays open.
      if(UpdateServer.isValid())
        DialogResult = true;
    }

    private async Task<bool> doCheckForUpdates(WaitCursor wait)
    {
      // The blocking server query runs on a thread-pool thread so the UI thread is free while it
      // is awaited.
      return await Task.Run(() => 
      { 
        string url;

        var updateAvailable = UpdateServer.UpdateAvailable(out url);
        
        if(updateAvailable)
        {
          try{Process.Start(url);}
          catch
          { 
            // UI work is marshalled back to the UI thread: the wait cursor is paused before the
            // launch error is shown, and true is still returned so no no-update message follows.
            PurifierGUISettings.PurifierApplication.InvokeOnUIThread(() => 
            { 
              wait.PauseWait();
              GUIUtils.ReportError(resources.ErrorMessagesGUI.ERR_ERRORLAUNCHINGBROWSER, true);
            });
          }
        }

        return updateAvailable;
      });
    }


    private void checkLater_Click(object sender, RoutedEventArgs e)
    {
      // Records the postponement first, then saves the chosen interval and background flag.
      UpdateServer.SkipCheck();
      UpdateServer.UpdateServerSettings(UpdateCheckFrequency, IsCheckInBackground);

      if(UpdateServer.isValid())
        DialogResult = true;
    }
    #endregion
  }

}
