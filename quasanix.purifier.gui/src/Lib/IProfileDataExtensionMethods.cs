/*
 * Exports an IProfileData as text, either to a file the user picks or to the clipboard. Both paths
 * use the active project's NumDeciScan preference and the default progress pump. Export shows a
 * save dialog and suggests a ".txt" name when the project is an existing file, then reports
 * success through the application's message display. Errors raised by the export call itself are
 * logged and reported against the project source. Any other error in Export, and any error in the
 * clipboard copy, is converted to a purifier exception, then reported and logged against the
 * source-files source.
 */
using System;
using System.Windows;
using System.Windows.Forms;

using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Utilities;

using quasanix.purifier.gui.Help;
using quasanix.purifier.gui.settings;
using quasanix.purifier_api;
using quasanix.purifier_api.internalclasses;
using MUtils = System.Windows.MessageBox;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.progress;

using static PurifierApiExtensionMethods.MsParserExtensionMethods;
using quasanix.msparser;
using static PurifierApiExtensionMethods.ExtensionMethods;
using Path = Alphaleonis.Win32.Filesystem.Path;

namespace quasanix.purifier.gui.Lib {
  /// <summary>
  /// Extension methods for IProfileData
  /// </summary>
  public static class IProfileDataExtensionMethods {
    /// <summary>
    /// Exports profile data.
    /// </summary>
    /// <param name="profileData">The profile data</param>
    public static void Export(this IProfileData profileData) {
      try {
        // A null profile returns at once, so no dialog is ever shown for it.
        if (profileData == null) return;
        SaveFileDialog saveFileDlg = new SaveFileDialog();
        saveFileDlg.Filter = Purifier.IDS_PROFILE_FILTER;

        // Only a saved project supplies a suggested name. GetFileNameWithoutExtension drops both
        // folder and extension, so a project file "run1" in any folder, with any extension,
        // suggests "run1.txt".
        if (PurifierGUISettings.PurifierApplication.ActiveProjectManager.IsExistingProjectFile) {
          string outputFilename = PurifierGUISettings.PurifierApplication.ActiveProjectManager.Filename;
          if (!outputFilename.IsNullOrWhiteSpace()) {
            outputFilename = Path.GetFileNameWithoutExtension(outputFilename) + ".txt";
            saveFileDlg.FileName = outputFilename;
          }
        }

        // The helper ties the dialog to a help topic and is disposed when the dialog work ends,
        // including after a failed export.
        using (WinFormsHelpHelper helpHelper = new WinFormsHelpHelper(saveFileDlg, @"Documents/Reference/Toolbars.htm")) {
          if (saveFileDlg.BusyShowDialog() == DialogResult.OK) {
            using (new WaitCursor()) {
              // An OK result with a blank file name writes nothing and shows no message.
              if (!saveFileDlg.FileName.IsNullOrWhiteSpace()) {
                try {
                  // The decimal count for exported scan values comes from GeneralPrefs.NumDeciScan
                  // of the active project's DistillerData.
                  profileData.ExportProfileData(saveFileDlg.FileName,
                                                PurifierGUISettings.PurifierApplication.
                                                                   ActiveProjectManager.DistillerData.GeneralPrefs.NumDeciScan,
                                                PurifierProgressPump.GetDefaultProgressPump());
                  // This line is reached only when ExportProfileData returned without throwing, so
                  // the message always means the file was written by that call.
                  PurifierGUISettings.PurifierApplication.DisplayMessage(
                      string.Format(Purifier.TXT_PROFILE_DATA_EXPORTED, saveFileDlg.FileName));
                } catch (Exception e) {
                  // Write Log
                  PurifierGUISettings.PurifierApplication.LoggingMonitor.LogException(
                                                                                      e,
                                                                                      ms_loggingmonitor.Source_e.ms_SourceFiles,
                                                                                      true);

                  // This inner handler logs with the stack trace always included and then reports
                  // against the project source. It swallows the error, so the outer handler never
                  // sees export failures.
                  PurifierGUISettings.PurifierApplication.ReportException(
                                                                          e,
                                                                          ms_loggingmonitor.Source_e.ms_Project);
                }
              }
            }
          }
        }
      } catch (Exception ex) {
        // The outer handler covers everything else in Export, such as building the dialog and
        // reading the project settings. It reports first and logs second, and it includes the
        // stack trace only when IsLogExceptionStackTrace allows it.
        PurifierApiInternalException exception = ex.ToPurifierException();
        PurifierGUISettings.PurifierApplication.ReportException(
                                                                exception,
                                                                ms_loggingmonitor.Source_e.ms_SourceFiles);

        PurifierGUISettings.PurifierApplication.LoggingMonitor.LogException(
                                                                            ex,
                                                                            ms_loggingmonitor.Source_e.ms_SourceFiles,
                                                                            PurifierApiEnvironment.IsLogExceptionStackTrace);
      }
    }

    /// <summary>
    /// Copies profile data to the Clipboad
    /// </summary>
    /// <param name="profileData">The profile data</param>
    public static void CopyProfileDataToClipboad(this IProfileData profileData) {
      // A null profile does nothing and leaves the clipboard as it was.
      if (profileData != null) {
        try {
          // The long-wait helper and the wait cursor are both disposed, in reverse order, even
          // when the export throws.
          using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
          using (new WaitCursor()) {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            // The writer fills the builder, and the text is read from the builder only after the
            // writer has been disposed.
            using (System.IO.StringWriter sw = new System.IO.StringWriter(sb)) {
              profileData.ExportProfileData(sw, PurifierGUISettings.PurifierApplication.ActiveProjectManager.
                                                                             DistillerData.GeneralPrefs.NumDeciScan,
                                                   PurifierProgressPump.GetDefaultProgressPump());
            }
            // The clipboard is set only after the whole export succeeded, so a failure leaves the
            // previous clipboard content in place.
            System.Windows.Clipboard.SetText(sb.ToString());
          }
        }
        catch (Exception e) {
          PurifierGUISettings.PurifierApplication.ReportException(e.ToPurifierException(),ms_loggingmonitor.Source_e.ms_SourceFiles);
          PurifierGUISettings.PurifierApplication.LoggingMonitor.LogException(
                                                                              e,
                                                                              ms_loggingmonitor.Source_e.ms_SourceFiles,
                                                                              PurifierApiEnvironment.
                                                                                                IsLogExceptionStackTrace);
        }
      }
    }
  }
}
