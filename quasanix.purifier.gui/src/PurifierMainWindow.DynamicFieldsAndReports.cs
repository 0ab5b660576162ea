namespace quasanix.purifier.gui
{
  using System;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Diagnostics;
  using System.Threading.Tasks;
  using System.Windows;
  using System.Windows.Input;
  using System.Windows.Threading;
  using DevExpress.Xpf.Bars;
  using global::quasanix.purifier.gui.Dialogs;
  using global::quasanix.purifier.gui.Lib;
  using global::quasanix.purifier.gui.resources;
  using global::quasanix.purifier.gui.settings;
  using global::quasanix.purifier.gui.Utilities;
  using global::quasanix.purifier_api;
  using global::quasanix.purifier_api.internalclasses;
  using global::quasanix.purifier_api.Results;
  using global::quasanix.purifier_api.Settings;
  using global::quasanix.purifier_api.Utils;
  using PurifierApiExtensionMethods;

  /// <summary>
    /// Interaction logic for the main window, whose layout InitializeComponent builds in code
    /// </summary>
  public partial class PurifierMainWindow : Window, IDisposable, IPurifierGUIApplication, INotifyPropertyChanged, IDynamicFields
  {
    #region Methods
    /// <summary>
    /// The dispose.
    /// </summary>
    /// <param name="disposing">
    /// The disposing.
    /// </param>
    protected virtual void Dispose(bool disposing)
    {
      // Free the managed ressources...
      if (disposing)
      {
        if (this.purifierTICView_ != null)
          this.purifierTICView_.Dispose();

        if (this.purifierRawScanViewer_ != null)
          this.purifierRawScanViewer_.Dispose();

        if (this.activeMDIPanelChangedNotifier_ != null)
          this.activeMDIPanelChangedNotifier_.Dispose();

        if (this.activeTreePanelChangedNotifier_ != null)
          this.activeTreePanelChangedNotifier_.Dispose();

        // This is the only disposal here done without a null check, because the shared preferences
        // object is assumed to exist. It is released together with this window's resources.
        PurifierApiEnvironment.RSTPreferences.Dispose();

        if (this.MdiViewBindingHelper != null)
          this.MdiViewBindingHelper.Dispose();

        if (this.TT != null)
          this.TT.Dispose();

        if (this.logPanelBindingHelper_ != null)
          this.logPanelBindingHelper_.Dispose();

        if (this.defaultMascotConfigFiles_ != null)
          this.defaultMascotConfigFiles_.Dispose();
      }
    }

    /// <summary>
    ///     The clear dynamic fields.
    /// </summary>
    public void ClearDynamicFields()
    {
      this.dynamicFields.ClearDynamicFields();
    }

    /// <summary>
    ///     The set dynamic field value.
    /// </summary>
    /// <param name="name">
    ///     The name.
    /// </param>
    /// <param name="value">
    ///     The value.
    /// </param>
    /// <typeparam name="T">
    /// </typeparam>
    public void SetDynamicFieldValue<T>(string name, T value)
    {
      this.dynamicFields.SetDynamicFieldValue(name, value);
    }

    /// <summary>
    ///     The delete dynamic field.
    /// </summary>
    /// <param name="name">
    ///     The name.
    /// </param>
    /// <returns>
    ///     The <see>
    ///         <cref>bool?</cref>
    ///     </see>
    ///     .
    /// </returns>
    public bool? DeleteDynamicField(string name)
    {
      return this.dynamicFields.DeleteDynamicField(name);
    }

    /// <summary>
    ///     The get dynamic field value.
    /// </summary>
    /// <param name="name">
    ///     The name.
    /// </param>
    /// <param name="result">
    ///     The result.
    /// </param>
    /// <typeparam name="T">
    ///     The type
    /// </typeparam>
    /// <returns>
    ///     The <see cref="bool" />.
    /// </returns>
    public bool GetDynamicFieldValue<T>(string name, ref T result)
    {
      return this.dynamicFields.GetDynamicFieldValue(name, ref result);
    }

    /// <summary>
    ///     The get dynamic field value.
    /// </summary>
    /// <param name="name">
    ///     The name.
    /// </param>
    /// <typeparam name="T">
    ///     The type
    /// </typeparam>
    /// <returns>
    ///     If the specified field is dynamic, it returns the value cast to the appropriate type or it raises error,
    ///     If it is not, it returns base type's field value.
    /// </returns>
    public T GetDynamicFieldValue<T>(string name)
    {
      return this.dynamicFields.GetDynamicFieldValue<T>(name);
    }

    /// <summary>
    ///     The is dynamic field present.
    /// </summary>
    /// <param name="name">
    ///     The name.
    /// </param>
    /// <returns>
    ///     The <see cref="bool" />.
    /// </returns>
    public bool IsDynamicFieldPresent(string name)
    {
      return this.dynamicFields.IsDynamicFieldPresent(name);
    }

    /// <summary>
    ///     Gets the type of the dynamic field.
    /// </summary>
    /// <param name="name">
    ///     The name.
    /// </param>
    /// <param name="type">
    ///     The type.
    /// </param>
    /// <returns>
    /// </returns>
    public bool GetDynamicFieldType(string name, out Type type)
    {
      return this.dynamicFields.GetDynamicFieldType(name, out type);
    }

    /// <summary>
    ///     Gets the dynamic field names.
    /// </summary>
    /// <returns>
    ///     The <see cref="IEnumerable{T}" />.
    /// </returns>
    public IEnumerable<string> GetDynamicFieldNames()
    {
      return this.dynamicFields.GetDynamicFieldNames();
    }

    /// <summary>
    /// The dynamic fields dynamic property changed.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="property">
    /// The property.
    /// </param>
    private void DynamicFields__DynamicPropertyChanged(object sender, string property)
    {
      if (this.DynamicPropertyChanged != null)
      {
        // The dynamic-field event is re-raised with the original sender and property name, so
        // subscribers see the field container as the source.
        this.DynamicPropertyChanged(sender, property);
      }
    }

    /// <summary>
    ///     The copy protein table command_ executed.
    /// </summary>
    /// <param name="sender">
    ///     The sender.
    /// </param>
    /// <param name="e">
    ///     The e.
    /// </param>
    internal void CopyQuantitationTableCommand_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      // The first handler to see the event marks it handled, which stops the copy from running
      // twice through another binding.
      if (!e.Handled)
      {
        e.Handled = true;

        if (this.ActiveProjectDocument != null)
        {
          this.ActiveProjectDocument.CopyQuantitationTablesToClipboard();
        }
      }
    }

    /// <summary>
    ///     The command binding_ can execute copy protein table.
    /// </summary>
    /// <param name="sender">
    ///     The sender.
    /// </param>
    /// <param name="e">
    ///     The e.
    /// </param>
    internal void CommmandBinding_CanExecuteCopyQuantitationTable(object sender, CanExecuteRoutedEventArgs e)
    {
      if (!e.Handled)
      {
        try
        {
          e.Handled = true;
          // The short-circuit order matters: each null test guards the member access after it.
          // Both the search and its quantitation results must report Loaded before copying is
          // offered.
          e.CanExecute = (this.ActiveProjectDocument != null)
                         && (this.ActiveProjectDocument.ProjectManager.LoadedSearch != null)
                         && this.ActiveProjectDocument.ProjectManager.LoadedSearch.Loaded
                         && (this.ActiveProjectDocument.ProjectManager.LoadedSearch.QuantitationResults != null)
                         && this.ActiveProjectDocument.ProjectManager.LoadedSearch.QuantitationResults.Loaded;
        }
        catch
        {
          // Do nothing.
        }
      }
    }

    /// <summary>
    ///     The enter licence data command_ executed.
    /// </summary>
    /// <param name="sender">
    ///     The sender.
    /// </param>
    /// <param name="e">
    ///     The e.
    /// </param>
    internal void EnterLicenceDataCommand_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      string licenceFileContents;

      // The licence text is only checked on the clipboard here. SaveLicence is then called without
      // it, so the contents read into licenceFileContents go unused by this method.
      if (PurifierApiEnvironment.CheckClipboardForLic(out licenceFileContents))
      {
        PurifierApiEnvironment.SaveLicence(true, true);
      }
    }

    /// <summary>
    /// The command binding can execute enter licence data.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The e.
    /// </param>
    internal void CommandBinding_CanExecuteEnterLicenceData(object sender, CanExecuteRoutedEventArgs e)
    {
      if (!e.Handled)
      {
        e.Handled = true;
        string liceneceFileContents;
        // Entering licence data is enabled only while the clipboard holds something that
        // CheckClipboardForLic accepts, and that check runs on every CanExecute query.
        e.CanExecute = PurifierApiEnvironment.CheckClipboardForLic(out liceneceFileContents);
      }
    }

    /// <summary>
    /// The enter serial number command_ executed.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The e.
    /// </param>
    internal void EnterSerialNumberCommand_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      new LicensingDlg { Owner = this, Message = Purifier.IDS_ENTERSERIALNUMBER }.BusyShowDialog();
    }

    internal void CommandBinding_CanExecuteEnterSerialNumber(object sender, CanExecuteRoutedEventArgs e)
    {
      // Following IsEnabled keeps the command off while the window is disabled, for example during
      // cache clearing.
      e.CanExecute = this.IsEnabled;
    }

    /// <summary>
    ///     The check for updates command_ executed.
    /// </summary>
    /// <param name="sender">
    ///     The sender.
    /// </param>
    /// <param name="e">
    ///     The e.
    /// </param>
    internal void CheckForUpdatesCommand_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      new CheckUpdateDlg { Owner = this }.BusyShowDialog();
    }

    /// <summary>
    /// The command binding can execute check for updates.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The e.
    /// </param>
    internal void CommandBinding_CanExecuteCheckForUpdates(object sender, CanExecuteRoutedEventArgs e)
    {
      e.CanExecute = this.IsEnabled;
    }

    /// <summary>
    /// The update server_ check update server.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The e.
    /// </param>
    internal void UpdateServer_CheckUpdateServer(object sender, EventArgs e)
    {
      // The sender must be an UpdateServer. Any other sender leaves server null, and the next line
      // then throws NullReferenceException.
      var server = sender as UpdateServer;

      Action toDo = null;

      // no popup box for background updates
      if (server.IsBackgroundCheck)
      {
        if (server.IsUpdateAvailable)
        {
          toDo = () =>
                 {
                   string message;
                   // The Yes/No prompt is evaluated first, so the server is only queried for the
                   // download target once the user agrees. Process.Start then opens the string
                   // that UpdateAvailable returned in message.
                   if (GUIUtils.DisplayYesNoMessage(Purifier.IDS_UPDATEAVAILABLE, false) == MessageBoxResult.Yes && server.UpdateAvailable(out message))
                   {
                     Process.Start(message);
                   }
                 };
        }
      }

      // user set up manual check but there is no other checkupdate dlg open
      else if (this.autoCheckUpdateDlg_ == null)
      {
        toDo = () =>
               {
                 // The field is set while the modal dialog is open and cleared when it closes. Any
                 // further manual-check notification that arrives in the meantime sees a non-null
                 // field and opens no second dialog.
                 this.autoCheckUpdateDlg_ = new CheckUpdateDlg { Owner = this };
                 this.autoCheckUpdateDlg_.BusyShowDialog();
                 this.autoCheckUpdateDlg_ = null;
               };
      }

      if (toDo != null)
      {
        // Queued at ApplicationIdle so the message box or dialog appears only after pending UI
        // work is done, never from inside the update-server callback. InvokeOnUIThread wraps the
        // action in case the queued call runs off the UI thread.
        this.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => this.InvokeOnUIThread(toDo)));
      }
    }
    #endregion

    internal void FormatOptionsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      if (!e.Handled)
      {
        e.Handled = true;

        if (this.ActiveProjectDocument != null)
        {
          this.ActiveProjectDocument.HandleFormatOptionsClicked();
        }
      }
    }

    internal void CommandBinding_CanExecuteFormatOptions(object sender, CanExecuteRoutedEventArgs e)
    {
      try
      {
        // Unlike the quantitation-table check, this one also requires CanLoad on the loaded
        // search.
        e.CanExecute = (this.ActiveProjectDocument != null) && (this.ActiveProjectDocument.LoadedSearch != null)
                       && this.ActiveProjectDocument.LoadedSearch.Loaded && this.ActiveProjectDocument.LoadedSearch.CanLoad;
      }
      catch
      {
        // Do nothing
      }
    }

    /// <summary>
    /// The update title.
    /// </summary>
    internal void UpdateTitle()
    {
      // The title can be updated from any thread, so the change is marshalled onto the UI thread.
      PurifierGUISettings.PurifierApplication.InvokeOnUIThread(
        () =>
          {
            if ((this.ActiveProjectManager == null) || !this.ActiveProjectManager.IsLoaded)
            {
              this.Title = this.defaultTitle_;
            }
            else
            {
              this.Title = Purifier.IDH_MASCOT_DISTILLER + " - " + this.ActiveProjectManager.GetWindowTitle();
            }
          });
    }

    /// <summary>
    /// The purifier main window_ activated.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The e.
    /// </param>
    private void purifierMainWindow__Activated(object sender, EventArgs e)
    {
      // Activating the main window passes activation on to any open progress dialog so that it
      // stays in front.
      if (this.ProgressDialog != null)
      {
        this.ProgressDialog.ActivateDlg();
      }
    }

    /// <summary>
    /// The command binding can execute run report.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The e.
    /// </param>
    internal void CommandBinding_CanExecuteRunReport(object sender, CanExecuteRoutedEventArgs e)
    {
      try
      {
        // Disabled is the default. Every early return below leaves the report disabled, and only
        // the protocol checks further down can enable it.
        e.CanExecute = false;

        if (this.ActiveProjectDocument == null || this.ActiveProjectDocument.LoadedSearch == null
            || !this.ActiveProjectDocument.LoadedSearch.Loaded || !this.ActiveProjectDocument.LoadedSearch.CanLoad)
        {
          return;
        }
        // The command parameter carries the ReportScript to test. A null or non-script parameter
        // keeps the command disabled.
        if (e.Parameter == null || !(e.Parameter is ReportScript))
        {
          return;
        }

        var sReport = e.Parameter as ReportScript;

        // User has deleted a file
        if (!sReport.isValid())
        {
          e.CanExecute = false;
          return;
        }
        // A script can only run if the interpreter path for its language is configured. A blank
        // Python path blocks only Python scripts, and a blank R path blocks only xR scripts.
        if ((PurifierApiEnvironment.PythonExecutablePath.IsNullOrWhiteSpace() && sReport.Language == ReportScript.ReportLanguages_e.Python)
            || (PurifierApiEnvironment.RExecutablePath.IsNullOrWhiteSpace() && sReport.Language == ReportScript.ReportLanguages_e.xR))
        {
          e.CanExecute = false;
          return;
        }
        // With MinimumNoRatios set, the report needs at least that many ratios. For example, a
        // minimum of 3 against 2 ratio names disables it. When there are no quantitation results,
        // this check is skipped rather than failing.
        if (sReport.MinimumNoRatios.HasValue && (this.ActiveProjectDocument.LoadedSearch != null)
            && (this.ActiveProjectDocument.LoadedSearch.QuantitationResults != null))
        {
          if (this.ActiveProjectDocument.LoadedSearch.QuantitationResults.GetRatioNames().Length
              < sReport.MinimumNoRatios.Value)
          {
            e.CanExecute = false;
            return;
          }
        }
        // The report kinds are tried in order, and the first one whose protocol section exists
        // enables the command. A script that matches no present protocol section stays disabled.
        if (sReport.IsAverage && (this.ActiveProjectDocument.LoadedSearch != null)
            && (this.ActiveProjectDocument.LoadedSearch.QuantitationResults != null)
            && this.ActiveProjectDocument.LoadedSearch.QuantitationResults.Loaded
            && (this.ActiveProjectDocument.LoadedSearch.QuantitationMethod.getProtocol().getAverage() != null))
        {
          e.CanExecute = true;
          return;
        }
        if (sReport.IsMultiplex && (this.ActiveProjectDocument.LoadedSearch != null)
            && (this.ActiveProjectDocument.LoadedSearch.QuantitationResults != null)
            && this.ActiveProjectDocument.LoadedSearch.QuantitationResults.Loaded
            && (this.ActiveProjectDocument.LoadedSearch.QuantitationMethod.getProtocol().getMultiplex() != null))
        {
          e.CanExecute = true;
          return;
        }
        if (sReport.IsPrecursor && (this.ActiveProjectDocument.LoadedSearch != null)
            && (this.ActiveProjectDocument.LoadedSearch.QuantitationResults != null)
            && this.ActiveProjectDocument.LoadedSearch.QuantitationResults.Loaded
            && (this.ActiveProjectDocument.LoadedSearch.QuantitationMethod.getProtocol().getPrecursor() != null))
        {
          e.CanExecute = true;
          return;
        }
        if (sReport.IsReplicate && (this.ActiveProjectDocument.LoadedSearch != null)
            && (this.ActiveProjectDocument.LoadedSearch.QuantitationResults != null)
            && this.ActiveProjectDocument.LoadedSearch.QuantitationResults.Loaded
            && (this.ActiveProjectDocument.LoadedSearch.QuantitationMethod.getProtocol().getReplicate() != null))
        {
          e.CanExecute = true;
          return;
        }
        if (sReport.IsReporter && (this.ActiveProjectDocument.LoadedSearch != null)
            && (this.ActiveProjectDocument.LoadedSearch.QuantitationResults != null)
            && this.ActiveProjectDocument.LoadedSearch.QuantitationResults.Loaded
            && (this.ActiveProjectDocument.LoadedSearch.QuantitationMethod.getProtocol().getReporter() != null))
        {
          e.CanExecute = true;
        }
      }
      catch (Exception ex)
      {
        // Any exception, such as a null protocol from QuantitationMethod, is logged. CanExecute
        // stays false in that case unless it was already set to true.
        PurifierApiEnvironment.LoggingMonitor.LogException(ex);
      }
    }

    /// <summary>
    /// The reporting options command executed.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The e.
    /// </param>
    internal void ReportingOptionsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      var dlg = new ReportingSettingsDlg { Owner = this };
      var results = dlg.BusyShowDialog();
      // ShowDialog-style results are bool?, and only an explicit true saves the changes.
      // Cancelling or closing the dialog, which gives false or null, discards them.
      if (results == true)
      {
        dlg.SaveChanges();
      }
    }

    /// <summary>
    /// Command Binding_ reporting options.
    /// </summary>
    /// <param name="sender">
    /// The sender.
    /// </param>
    /// <param name="e">
    /// The e.
    /// </param>
    internal void CommandBinding_CanExecuteReportingOptions(object sender, CanExecuteRoutedEventArgs e)
    {
      if (!e.Handled)
      {
        e.CanExecute = true;
      }
    }

    private void purifierMainWindow__Drop(object sender, DragEventArgs e)
    {
      if (e.Data.GetDataPresent(DataFormats.FileDrop))
      {
        // For the FileDrop format the data is an array of file paths, one entry per dropped file.
        var fileNames = (string[])e.Data.GetData(DataFormats.FileDrop);
        this.HandleFilesDragAndDrop(fileNames);
      }
    }

    private async void clearCaches_clicked(object sender, ItemClickEventArgs e)
    {
      // The window is disabled before the busy lock and wait cursor are taken, and the finally
      // block re-enables it even if cleaning the caches throws.
      this.SetIsEnabled(false);

      try
      {
        using (new ApplicationBusyLock())
        using (new WaitCursor())
        {
          // Cache cleaning runs on a worker task so the UI thread stays responsive. The busy lock
          // and wait cursor are held until the await completes.
          await Task.Factory.StartNew(() => FileUtils.CleanPurifierCaches());
        }
      }
      finally
      {
        this.SetIsEnabled(true);
      }
    }
  }
}
