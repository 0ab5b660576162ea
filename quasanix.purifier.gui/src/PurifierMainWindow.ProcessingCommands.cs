/*
 * Command handlers on the main window for processing work: editing processing options,
 * calibration, creating a summed spectrum, deleting peak lists, process-and-search, and peak
 * detection over all scans, one scan or the visible scan range. Each command has an Executed
 * handler and a CanExecute handler, and both act only while the routed event is not yet handled,
 * then mark it handled. Most CanExecute handlers first refuse when the window is not valid, and
 * most also refuse in viewer mode. The peak detection commands all end in
 * PeakListsManager.DoPeakDetectionPurifierApi with a start and an end scan. They differ only in
 * how that scan range is found, from the menu parameter, the explorer trees, the selected source
 * or the TIC view.
 */
namespace quasanix.purifier.gui
{
  using quasanix.purifier.gui.Lib;
  using quasanix.purifier.gui.ScanView;
  using quasanix.purifier.gui.Utilities;
  using quasanix.purifier_api;
  using quasanix.purifier_api.internalclasses;
  using mdroapi;
  using Spectrum = quasanix.purifier_api.Spectrum;
  using mdroprops;
  using PurifierApiExtensionMethods;
  using System;
  using System.IO;
  using System.Linq;
  using System.Runtime.InteropServices;
  using System.Runtime.Versioning;
  using System.Security.Principal;
  using System.Security.Permissions;
  using System.Windows;
  using System.Windows.Input;
  using PermissionSet = System.Security.PermissionSet;
  using IPrincipal = System.Security.Principal.IPrincipal;
  using Source_e = quasanix.msparser.ms_loggingmonitor.Source_e;

  
  using System.Windows.Controls;
  using DevExpress.Xpf.Core;
  using DevExpress.Xpf.Layout.Core;
  using DevExpress.Xpf.Docking;
  using DevExpress.Xpf.Grid.TreeList;
  using DevExpress.Xpf.Grid;
  using SortOrder = System.Windows.Forms.SortOrder;
  using Settings = global::quasanix.purifier.gui.settings.PurifierGUISettings;
  using File = System.IO.File;
  using Microsoft.Win32;
  using Dialogs;
  using FileDlgExtenders;
  using quasanix.purifier_api.errors;
using quasanix.purifier.gui.Trees;

  public partial class PurifierMainWindow : Window, IPurifierGUIApplication
  {
    /// <summary>
    /// Event handler. Called by EditProcessingOptionsCommand for executed events. Handles editing the
    /// processing options.
    /// </summary>
    /// <param name="sender">Source of the event.</param>
    /// <param name="e">Routed event information.</param>
    internal void EditProcessingOptionsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      // Everything below runs inside this try, so any failure, including one while reading the
      // project or opening a dialog, is logged and reported to the user rather than propagated.
      try
      {
        if (!e.Handled)
        {
          e.Handled = true;

          // The built-in dialog is the default. It is replaced by the mdroprops sheet only when
          // the PurifierUseWLapProcOptsDlg setting can be read and is true.
          bool launchProcOptsDlg = true;
          bool bUsecProcOptsDlg = false;
          if (PurifierSettings.GetDefaultSettings().TryGetBoolValue(PurifierSettings.SettingsNames_e.PurifierUseWLapProcOptsDlg, out bUsecProcOptsDlg))
            launchProcOptsDlg = !bUsecProcOptsDlg;

          // Set only when a dialog is accepted. Whether the options really differ is decided
          // later, against the copy.
          bool bProcessingOptionsChanged = false;

          // Both dialogs receive ProcOpts itself, so a copy is taken first. It is the baseline
          // that AreProcessingOptionsIdentical compares the edited options against.
          var ProcOpts = ActiveProjectManager.GetProcessingOptions();
          var pNonMDROProcOpts = (ProcOpts as IProcessingOptions3).Copy() as IProcessingOptions3;
          // The vendor options of the baseline are passed to the comparison below along with the
          // copy.
          var pv = pNonMDROProcOpts.GetActiveVendorOptions();

          {
            if (launchProcOptsDlg)
            {
              // The format comes from the data source spec at index 1 of the first project. It
              // supplies the dynamic field name under which this document remembers the last
              // folder used for option files.
              var format = ActiveProjectManager.Projects[0].MdroDataSourceSpecCollection[1].Format;
              var fieldname = format.GetOptFileLastDirectoryFieldName();
              // The document's own remembered folder wins. Only when the field is absent does the
              // ProcessingOptionFolder from the settings apply.
              var defaultoptfolder = this.ActiveProjectDocument.IsDynamicFieldPresent(fieldname) ? this.ActiveProjectDocument.GetDynamicFieldValue<string>(fieldname) : this.Settings.ProcessingOptionFolder;

              // In viewer mode SaveEnabled is false, so options can be loaded but not saved from
              // the dialog.
              var procOptsDlgWindow = new global::quasanix.purifier.gui.ProcOptsDlg.ProcessingOptionsDlg(ProcOpts)
              {
                Owner = this,
                Format = format,
                SaveLoadDefaultDirectory = defaultoptfolder,
                Title = ActiveProjectDocument.GetProcOptsDialogTitle(),
                OptFilename = ActiveProjectDocument.ProcessingOptionsPath,
                SaveEnabled = !Settings.IsViewerMode
              };
              // BusyShowDialog returns a nullable bool. Only true counts as acceptance, and false
              // or null leaves every flag untouched.
              var retProcOpts = procOptsDlgWindow.BusyShowDialog();
              if (true == retProcOpts)
              {
                // The folder chosen in the dialog is written back to the document, so the next
                // opening of the dialog starts there.
                bProcessingOptionsChanged = true;
                // On dialog close successful
                // Assign updated path if any
                ActiveProjectDocument.SetDynamicFieldValue(fieldname, procOptsDlgWindow.SaveLoadDefaultDirectory);
                // A blank file name from the dialog keeps the existing ProcessingOptionsPath
                // instead of clearing it.
                if (!string.IsNullOrWhiteSpace(procOptsDlgWindow.OptFilename))
                  ActiveProjectDocument.ProcessingOptionsPath = procOptsDlgWindow.OptFilename;
              }
            }
            else
            {
              // Alternative editor, used when the setting asks for it. It reports acceptance
              // through the return value of DoShowStdModalDialogEx.
              ISelectProcessingOptionsStandardModalDialogWindow testProcOptsDlg = new mdroprops.ProcOptsSheetClass();
              if (MDROExtensionMethods.DoShowStdModalDialogEx(testProcOptsDlg, ActiveProjectDocument.GetProcOptsDialogTitle(), ProcOpts))
                bProcessingOptionsChanged = true;
            }
          }

          // Changes are applied only when all three conditions hold: the dialog was accepted, the
          // window is not in viewer mode, and the options differ from the baseline. Accepting
          // without edits therefore does nothing further.
          if (bProcessingOptionsChanged &&
            !Settings.IsViewerMode &&
            false == ProcOpts.AreProcessingOptionsIdentical((IProcessingOptions)pNonMDROProcOpts, pv) )
          {
            LogMessage("Processing options have been updated");
            bool bContinue = true;
            // Existing peak lists were made with the old options, so the user must agree to lose
            // them. Any answer other than OK stops the new options from being applied.
            if (ActiveProjectDocument != null && ActiveProjectDocument.HasPeaklists)
            {
              // Report peak lists may remain
              var choice = ActiveProjectDocument.QuestionDeletePeakLists();
              bContinue = choice == MessageBoxResult.OK;
            }

            // The lockspray warning only informs the user and does not change bContinue. Its
            // DismissableDlg key lets the user turn it off for later.
            string sLocksprayMessage = "";
            if (bContinue && ActiveProjectDocument.ProjectManager.AnyLocksprayWarning(ProcOpts, out sLocksprayMessage))
              new DismissableDlg("DontDisplayLocksprayWarning", DismissableDlg.DismissableDlgMode_e.Ok)
              {
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Owner = global::quasanix.purifier.gui.settings.PurifierGUISettings.PurifierApplication.ApplicationMainWindow,
                Message = sLocksprayMessage
              }.DoShowDialog();

            if (bContinue)
            {
              // The order matters: the distiller gets the options, stale peak lists are deleted,
              // the options are stored in the project manager, the document is flagged as edited,
              // and the menu header is refreshed to match.
              ActiveProjectManager.Distiller.ProcessingOptions = ProcOpts;

              // Delete PeakLists if any
              if (ActiveProjectDocument != null &&
                  ActiveProjectDocument.HasPeaklists
                  )
                PeakListsManager.DeletePeakLists();
              // Store new processing options
              ActiveProjectManager.SetProcessingOptions(ProcOpts);
              // Mark processing options as edited
              ActiveProjectDocument.ProcessingOptionsEdited = true;
              
              updateProcessingOptionsMenuHeader();
            }
          }
        }
      }
      catch (Exception excep)
      {
        // COM exceptions are logged with the default Source_e value and all others with
        // SOURCE_GUI. The same choice is made when the exception is reported to the user.
        PurifierApiEnvironment.LoggingMonitor.LogException(excep, excep is System.Runtime.InteropServices.COMException ? default(Source_e) : Source_e.SOURCE_GUI, PurifierApiEnvironment.IsLogExceptionStackTrace);
        GUIUtils.ReportException(excep, excep is System.Runtime.InteropServices.COMException ? default(Source_e) : Source_e.SOURCE_GUI);
      }
    }

    /// <summary>
    /// Event handler. Called by CommandBinding for can execute events.
    /// </summary>
    /// <param name="sender">Source of the event.</param>
    /// <param name="e">Can execute routed event information.</param>
    internal void CommandBinding_CanExecuteEditProcessingOptions(object sender, CanExecuteRoutedEventArgs e)
    {
      // This handler does not return here. Setting Handled is enough to skip the block below, so
      // CanExecute stays false.
      if (!IsValid)
      {
        e.Handled = true;
        e.CanExecute = false;
      }
      // Enabled only while an open document exists. An exception in the check is swallowed and
      // leaves CanExecute at false, its default.
      if (!e.Handled)
      {
        e.Handled = true;
        try
        {
          if (ActiveProjectDocument != null && !ActiveProjectDocument.IsClosed)
          {
            e.CanExecute = true;
          }
        }
        catch
        {
        }
      }
    }

    /// <summary>
    /// Shows the calibration dialog. Only when the user accepts are the lockspray settings saved.
    /// </summary>
    private void callibrationCommand_Executed( object sender, ExecutedRoutedEventArgs e )
    {
      if ( !e.Handled )
      {
        e.Handled = true;

        CalibrationDlg window = new CalibrationDlg();
        window.Owner = this;
        bool? ret = window.BusyShowDialog();

        if ( true == ret )
        {
          // A failed save is not thrown; the settings object's LastErrorString is shown to the
          // user.
          if ( !window.LockSpraySettings.Save() )
            ReportError( window.LockSpraySettings.LastErrorString );
        }
      }
    }

    /// <summary>
    /// Calibration needs nothing beyond a valid window; viewer mode is not checked here.
    /// </summary>
    private void commandBinding_CanExecuteCallibration(object sender, CanExecuteRoutedEventArgs e)
    {
      if (!IsValid)
      {
        e.Handled = true;
        e.CanExecute = false;
        return;
      }
      if (!e.Handled)
      {
        e.Handled = true;
        e.CanExecute = true;
      }
    }

    /// <summary>
    /// Builds a summed spectrum from the scans currently visible in the TIC viewer.
    /// </summary>
    private void createSummedSpectrumCommand_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      if (!e.Handled)
      {
        int start = -1;
        int end = -1;
        // The -1 initial values are overwritten by GetViewRange through the ref arguments.
        this.ScanViewerTic.GetViewRange(ref start, ref end);

        this.CreateSummedSpectrum(start, end);
        // Handled is set only after CreateSummedSpectrum returns, so an exception from it leaves
        // the event unhandled.
        e.Handled = true;
      }
    }

    private void commandBinding_CanExecuteCreateSummedSpectrum(object sender, CanExecuteRoutedEventArgs e)
    {
      if (!IsValid)
      {
        e.Handled = true;
        e.CanExecute = false;
        return;
      }
      // Viewer mode is checked twice, through Settings.IsViewerMode here and through
      // PurifierApiEnvironment.IsViewerMode below.
      if(Settings.IsViewerMode)
      { 
        e.Handled = true;
        e.CanExecute = false;
        return;
      }
      
      if (!e.Handled)
      {
        e.Handled = true;
        try
        {
          // The TIC layout panel must be visible and not closed, since the range comes from that
          // view.
          if (!PurifierApiEnvironment.IsViewerMode && ActiveProjectDocument != null && !ActiveProjectDocument.IsClosed && TICView.LayoutPanel.IsVisible && !TICView.LayoutPanel.IsClosed)
          {
            e.CanExecute = true;
          }
        }
        catch
        {
        }
      }
    }

    /// <summary>
    /// Event handler. Called by DeletePeakListsCommand for executed events. Deletes the peak lists
    /// after confirmation.
    /// </summary>
    /// <param name="sender">Source of the event.</param>
    /// <param name="e">Routed event information.</param>
    internal void DeletePeakListsCommand_Executed( object sender, ExecutedRoutedEventArgs e )
    {
      if ( !e.Handled )
      {
        e.Handled = true;

        // Deletion runs only after the user confirms with OK, and the wait cursor is shown for as
        // long as it takes.
        if (ActiveProjectDocument.QuestionDeletePeakLists() == MessageBoxResult.OK)
          using (new WaitCursor())
            PeakListsManager.DeletePeakLists();
      }
    }

    /// <summary>
    /// Event handler called by the "Delete Peak Lists Command" can execute event.
    /// </summary>
    /// <param name="sender">Source of the event.</param>
    /// <param name="e">Can execute routed event information.</param>
    internal void CommandBinding_CanExecuteDeletePeakLists( object sender, CanExecuteRoutedEventArgs e )
    {
      if (!IsValid)
      {
        e.Handled = true;
        e.CanExecute = false;
        return;
      }
      if (Settings.IsViewerMode)
      {
        e.Handled = true;
        e.CanExecute = false;
        return;
      }

      if (!e.Handled)
      {
        e.Handled = true;
        try
        {
          // Enabled only when the project manager reports that peak lists exist.
          if (!PurifierApiEnvironment.IsViewerMode && ActiveProjectDocument != null && ActiveProjectDocument.ProjectManager.HasPeakLists)
          {
            e.CanExecute = true;
          }
        }
        catch
        {
        }
      }
    }

    /// <summary>
    /// Handles executed events from processAndSearchCommand. Searches the active database
    /// </summary>
    /// <param name="sender">Source of the event.</param>
    /// <param name="e">Routed event information.</param>
    private void processAndSearchCommand_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      if( !e.Handled )
      {
        e.Handled = true;
        // With no manager, or one that is not valid, the manager itself is passed to ReportError
        // instead of starting the search.
        if(ActiveProjectManager != null && ActiveProjectManager.IsValid)
          ActiveProjectDocument.doProcessAndSearch();
        else
          Settings.PurifierApplication.ReportError(ActiveProjectManager);
      }
    }

    private void commandBinding_CanExecuteProcessAndSearch(object sender, CanExecuteRoutedEventArgs e)
    {
      if (!IsValid)
      {
        e.Handled = true;
        e.CanExecute = false;
        return;
      }
      // Unlike most handlers here, Handled is set only after the check succeeds. An exception
      // inside leaves the event unhandled, so it can route on.
      if ( !e.Handled )
      {
        try
        {
          // The manager is tested for null, but the closed state is read from
          // ActiveProjectDocument. Any exception from that chain is absorbed by the catch.
          if (!PurifierApiEnvironment.IsViewerMode && ActiveProjectManager != null && !ActiveProjectDocument.IsClosed)
          {
            e.CanExecute = true;
          }  
          e.Handled = true;
        }
        catch
        {
        }
      }
    }

    internal void ProcessAllScansCommand_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      if ( !e.Handled )
      {
        e.Handled = true;
        // The busy lock is held for the whole detection run. Both bounds are -1 here, whereas
        // single-scan and range commands pass real scan numbers.
        using (new ApplicationBusyLock())
        {
          PeakListsManager.DoPeakDetectionPurifierApi(-1, -1, null, true);
        }
      }
    }

    internal void CommandBinding_CanExecuteProcessAllScans(object sender, CanExecuteRoutedEventArgs e)
    {
      if (!IsValid)
      {
        e.Handled = true;
        e.CanExecute = false;
        return;
      }
      if (!e.Handled)
      {
        try
        {
          // The rule itself lives in the public CanExecuteProcessAllScans, so other code can test
          // it without a routed event.
          e.CanExecute = this.CanExecuteProcessAllScans();
          e.Handled = true;
        }
        catch
        {
        }
      }
    }

    public bool CanExecuteProcessAllScans()
    {
      if (!IsValid)
      {
        return false;
      }
      if (!PurifierApiEnvironment.IsViewerMode && ActiveProjectManager != null && !ActiveProjectDocument.IsClosed)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Finds a single scan or a scan range, trying in turn the menu parameter, then the active
    /// tree's selection, then its focused node, and finally a source that has exactly one scan.
    /// Range nodes are processed at once and set rangeProcessed, while single-scan nodes only
    /// record peakListScanNo for the call at the end. The busy lock is taken before the Handled
    /// test.
    /// </summary>
    internal void ProcessScanCommand_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      using (new ApplicationBusyLock())
      {
        if (!e.Handled)
        {
          e.Handled = true;
          int peakListScanNo = -1;
          bool rangeProcessed = false;

          // A context menu's CommandParameter takes precedence over anything selected in the
          // trees.
          if (sender is MenuItem && (sender as MenuItem).CommandParameter != null)
          {
            if ((sender as MenuItem).CommandParameter is IPurifierTreeNode)
            {
              IPurifierTreeNode node = (sender as MenuItem).CommandParameter as IPurifierTreeNode;
              if (node is SourceTreeScanNode)
              {
                // Source, precursor and peak list scan nodes all resolve to the same MdroScanId.
                peakListScanNo = (node as SourceTreeScanNode).Scan.MdroScanId;
              }
              else if (node is PrecursorTreeScanNode)
              {
                peakListScanNo = (node as PrecursorTreeScanNode).Scan.MdroScanId;
              }
              else if (node is PeakListTreeScanNode)
              {
                peakListScanNo = (node as PeakListTreeScanNode).Scan.MdroScanId;
              }
              else if (node is SourceTreeSummedScanNode)
              {
                // A summed scan node is processed over its Start to End range right away.
                int start = ((sender as MenuItem).CommandParameter as SourceTreeSummedScanNode).SummedScan.Start;
                int end = ((sender as MenuItem).CommandParameter as SourceTreeSummedScanNode).SummedScan.End;

                this.PeakListsManager.DoPeakDetectionPurifierApi(start, end, null, true);
                rangeProcessed = true;
              }
            }
            else if ((sender as MenuItem).CommandParameter is ISpectrumSource)
            {
              // Any spectrum source is turned into a Spectrum, and its range runs from
              // MinScanNumber to MaxScanNumber.
              Spectrum selectedSpectrum = ((sender as MenuItem).CommandParameter as ISpectrumSource).ToSpectrum();
              int start = selectedSpectrum.MinScanNumber;
              int end = selectedSpectrum.MaxScanNumber;

              this.PeakListsManager.DoPeakDetectionPurifierApi(start, end, null, true);
              rangeProcessed = true;
            }
          }
          else if (ActiveTree != null)
          {
            // Only the source, precursors and peak lists trees are considered; any other active
            // tree yields nothing.
            if (ActiveTree == ExplorerTreesManager.SourceTree || ActiveTree == ExplorerTreesManager.PrecursorsTree || ActiveTree == ExplorerTreesManager.PeakListsTree)
            {
              IPurifierTreeNodesSelection selection = ActiveTree.SelectedNodes;
              // Only the first selected node is used, so a multi-selection processes one item. The
              // focused node is tried only when nothing is selected.
              if (selection != null && selection.Count > 0)
              {
                if (selection[0] is SourceTreeScanNode)
                {
                  peakListScanNo = (selection[0] as SourceTreeScanNode).Scan.MdroScanId;
                }
                else if (selection[0] is PrecursorTreeScanNode)
                {
                  peakListScanNo = (selection[0] as PrecursorTreeScanNode).Scan.MdroScanId;
                }
                else if (selection[0] is PeakListTreeScanNode)
                {
                  peakListScanNo = (selection[0] as PeakListTreeScanNode).Scan.MdroScanId;
                }
                else if (selection[0] is SourceTreeSummedScanNode)
                {
                  int start = ((selection[0] as SourceTreeSummedScanNode).SummedScan.Start);
                  int end = ((selection[0] as SourceTreeSummedScanNode).SummedScan.End);

                  this.PeakListsManager.DoPeakDetectionPurifierApi(start, end, null, true);
                  rangeProcessed = true;

                }
              }
              else if (ActiveTree.FocusedTreeNode != null)
              {
                if (ActiveTree.FocusedTreeNode is SourceTreeScanNode)
                {
                  peakListScanNo = (ActiveTree.FocusedTreeNode as SourceTreeScanNode).Scan.MdroScanId;
                }
                else if (ActiveTree.FocusedTreeNode is PrecursorTreeScanNode)
                {
                  peakListScanNo = (ActiveTree.FocusedTreeNode as PrecursorTreeScanNode).Scan.MdroScanId;
                }
                else if (ActiveTree.FocusedTreeNode is PeakListTreeScanNode)
                {
                  peakListScanNo = (ActiveTree.FocusedTreeNode as PeakListTreeScanNode).Scan.MdroScanId;
                }
                else if (ActiveTree.FocusedTreeNode is SourceTreeSummedScanNode)
                {
                  int start = ((ActiveTree.FocusedTreeNode as SourceTreeSummedScanNode).SummedScan.Start);
                  int end = ((ActiveTree.FocusedTreeNode as SourceTreeSummedScanNode).SummedScan.End);

                  this.PeakListsManager.DoPeakDetectionPurifierApi(start, end, null, true);
                  rangeProcessed = true;
                }
              }
            }
          }
          // Fallback when nothing was resolved: a selected source with exactly one scan supplies
          // that scan. Unlike CanExecuteProcessScan, this path does not check IsLoaded.
          if (peakListScanNo == -1 && !rangeProcessed && ActiveProjectDocument != null && ActiveProjectDocument.SelectedSource != null && ActiveProjectDocument.SelectedSource.ScanCount == 1)
          {
            peakListScanNo = ActiveProjectDocument.SelectedSource.First().MdroScanId;
          }
          // A single scan is passed as a range of one. For scan id 42 the call is
          // DoPeakDetectionPurifierApi(42, 42, null, true).
          if (peakListScanNo > -1)
          {
            PeakListsManager.DoPeakDetectionPurifierApi(peakListScanNo, peakListScanNo, null, true);
          }
        }
      }
    }

    /// <summary>
    /// The window validity check happens inside CanExecuteProcessScan, not here.
    /// </summary>
    internal void CommandBinding_CanExecuteProcessScan(object sender, CanExecuteRoutedEventArgs e)
    {
      if (!e.Handled)
      {
        try
        {
          e.CanExecute = this.CanExecuteProcessScan(sender);
          e.Handled = true;
        }
        catch
        {
        }
      }
    }

    /// <summary>
    /// Follows the same search order as the Executed handler, but also accepts the tree's HitNode,
    /// tried between the selection and the focused node. Any positive result is overridden to false
    /// in viewer mode.
    /// </summary>
    public bool CanExecuteProcessScan(object sender)
    {
      if (!IsValid)
      {
        return false;
      }
      bool res = false;
      if (sender != null && sender is MenuItem && (sender as MenuItem).CommandParameter != null && (sender as MenuItem).CommandParameter is IPurifierTreeNode)
      {
        IPurifierTreeNode node = (sender as MenuItem).CommandParameter as IPurifierTreeNode;
        if (node is SourceTreeScanNode || node is PrecursorTreeScanNode || node is PeakListTreeScanNode || node is SourceTreeSummedScanNode)
        {
          res = true;
        }
      }
      // Any spectrum source given as the menu parameter is enough to enable the command.
      if (!res && sender != null && sender is MenuItem && (sender as MenuItem).CommandParameter != null && (sender as MenuItem).CommandParameter is ISpectrumSource)
      {
        res = true;
      }
      if (!res && ActiveTree != null)
      {
        if (ActiveTree == ExplorerTreesManager.SourceTree || ActiveTree == ExplorerTreesManager.PrecursorsTree || ActiveTree == ExplorerTreesManager.PeakListsTree)
        {
          IPurifierTreeNodesSelection selection = ActiveTree.SelectedNodes;
          if (selection != null && selection.Count > 0)
          {
            if (selection[0] is SourceTreeScanNode || selection[0] is PrecursorTreeScanNode || selection[0] is PeakListTreeScanNode || selection[0] is SourceTreeSummedScanNode)
            {
              res = true;
            }
          }
          else if (ActiveTree.HitNode != null)
          {
            IPurifierTreeNode node = ActiveTree.HitNode;
            if (node is SourceTreeScanNode || node is PrecursorTreeScanNode || node is PeakListTreeScanNode || node is SourceTreeSummedScanNode)
            {
              res = true;
            }
          }
          else if (ActiveTree.FocusedTreeNode != null)
          {
            IPurifierTreeNode node = ActiveTree.FocusedTreeNode;
            if (node is SourceTreeScanNode || node is PrecursorTreeScanNode || node is PeakListTreeScanNode || node is SourceTreeSummedScanNode)
            {
              res = true;
            }
          }
        }
      }
      // Here the one-scan source must also be loaded before it enables the command.
      if (!res && ActiveProjectDocument != null && ActiveProjectDocument.SelectedSource != null && ActiveProjectDocument.SelectedSource.IsLoaded && ActiveProjectDocument.SelectedSource.ScanCount == 1)
      {
        res = true;
      }
      return res && !PurifierApiEnvironment.IsViewerMode;
    }

    /// <summary>
    /// Handled is set even when TICView is null. In that case nothing is processed and the command
    /// is simply consumed.
    /// </summary>
    internal void ProcessScanRangeCommand_Executed(object sender, ExecutedRoutedEventArgs e)
    {
      if (!e.Handled)
      {
        if (TICView != null)
        {
          using (new ApplicationBusyLock())
          {
            int start = -1;
            int end = -1;
            // The range is read from ScanViewerTic, although the null test above is made on
            // TICView.
            this.ScanViewerTic.GetViewRange(ref start, ref end);
            PeakListsManager.DoPeakDetectionPurifierApi(start, end, null, true);
          }
        }
        e.Handled = true;
      }
    }

    internal void CommandBinding_CanExecuteProcessScanRange(object sender, CanExecuteRoutedEventArgs e)
    {
      if (!IsValid)
      {
        e.Handled = true;
        e.CanExecute = false;
        return;
      }
      // The inner catch absorbs failures of the check itself. The outer one logs anything else
      // with SOURCE_GUI instead of letting it escape.
      try
      {
        if (!e.Handled)
        {
          try
          {
            e.CanExecute = this.CanExecuteProcessScanRange();
            e.Handled = true;
          }
          catch
          {
          }
        }
      }
      catch (Exception excep)
      {
        LoggingMonitor.LogException(excep, Source_e.SOURCE_GUI, true);
      }
    }

    

    #region ProcessScan
    public bool CanExecuteProcessScanRange()
    {
      if (!IsValid)
      {
        return false;
      }
      // A missing TIC view, or one whose current source is absent or not loaded, disables the
      // range command.
      PurifierTICView ticView = TICView;
      if (ticView == null || ticView.CurrentSource == null || !ticView.CurrentSource.IsLoaded)
      {
        return false;
      }

      // The view and source tests repeat the ones above, so at this point only viewer mode decides
      // the result.
      if (ticView != null && !PurifierApiEnvironment.IsViewerMode && ticView.CurrentSource != null && ticView.CurrentSource.IsLoaded)
      {
        return true;
      }
      return false;
    }
    #endregion // ProcessScan
  }
}
