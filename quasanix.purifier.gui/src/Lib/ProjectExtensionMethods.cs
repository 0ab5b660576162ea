/*
 * Runs scan processing for a project, finds a scan across its sources, names cached peak-list
 * files, and exports peak lists to a file. CallProcessScans runs the project's ProcessScans inline
 * when running as MDRONTA or already on the UI thread. Otherwise it hands the call to the UI
 * thread under a wait cursor. ExportPeakListsToFile returns an existing peak-list file when it
 * finds one. Otherwise it may load the first source, exports to a temp file through the
 * application's peak-lists manager, then moves that file into place, and unloads the source again
 * only if it loaded it.
 */
using System;
using System.Linq;
using Alphaleonis.Win32.Filesystem;
using quasanix.msparser;
using quasanix.purifier;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.tasks;
using mdroapi;
using Scan = quasanix.purifier_api.Scan;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Lib
{
	public static class ProjectExtensionMethods
	{
		#region IProject / Project
		/// <summary>
		/// The out status starts as Unknown so the caller gets a value even for a null project,
		/// which returns null; the delegate writes result and status through captured locals so
		/// both branches fill the same variables.
		/// </summary>
		public static PeakLists CallProcessScans(this IProject project, out mdroProcessingStatus_e status
											, int minScanNumber = -1, int maxScanNumber = -1
											, Worker sender = null, bool updateProjectSettingsRange = true)
		{
			status = mdroProcessingStatus_e.mdroProcessingStatusUnknown;
			if (project != null)
			{
				PeakLists result = null;
				mdroProcessingStatus_e resultStatus = mdroProcessingStatus_e.mdroProcessingStatusUnknown;
				Action processFunction =
					delegate
					{
						result = project.ProcessScans(out resultStatus, minScanNumber, maxScanNumber, sender, updateProjectSettingsRange);
					};
				// Both outputs are read right after this branch, so the UI-thread path relies on
				// RunActionOnUIThread having run the delegate before it returns.
				if (PurifierApiEnvironment.IsMDRONTA == true || GUIUtils.IsUIThread)
				{
					processFunction();
				}
				else
				{
					using (new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
					using (new WaitCursor())
					{
						RunOnUIThread<bool>.RunActionOnUIThread(PurifierGUISettings.PurifierApplication, processFunction);
					}
				}
				status = resultStatus;
				return result;
			}
			return null;
		}

		/// <summary>
		/// Searches the sources in the order Sources gives them and returns the first hit, or null
		/// when no source holds the scan.
		/// </summary>
		internal static Scan FindScan(this IProject project, IScan scan)
		{
			foreach (var item in project.Sources)
			{
				Scan result = (item as Source).FindScan(scan);
				if (result != null)
				{
					return result;
				}
			}
			return null;
		}

		/// <summary>
		/// Built from the processing-options hash and the scan range, so the same options and range
		/// give the same name; for example, hash 12345 with the default range gives
		/// "12345_-1_-1.pob" in the project cache folder.
		/// </summary>
		public static string GetTempPeakListsFilename(this IProject project, int startScan = -1, int endScan = -1)
		{
			return Path.Combine(project.ProjectCachePath, $"{project.ProjectProcessingOptions.GetStaticHashCode()}_{startScan}_{endScan}.pob");
		}

		/// <summary>
		/// Returns the peak-list file path, or an empty string when the project has no peak lists,
		/// the export fails, or no file exists at the end.
		/// </summary>
		internal static string ExportPeakListsToFile(this IProject project, IPeakListFormatOptions pklOptions
													, IPurifierGUIApplication application
													, mdroPeakListFormat_e format = mdroPeakListFormat_e.mdroPeakListFormatMGF
													, string file = null)
		{
			bool ownDataSource = false;
			try
			{
				// This writes the requested format into the caller's options object, so the change
				// is still there after the call.
				if (pklOptions.Format != format)
				{
					pklOptions.Format = format;
				}
				if (!project.HasPeaklists)
				{
					application.LogMessage($"Project {project.Title} does not have peaklists", ms_loggingmonitor.Level_e.LOG_WARN);
					return string.Empty;
				}
				// The project's format options are swapped in only for GetCacheFileName, so the
				// cache name matches the requested format, and they are put back straight after.
				var pklOptions0 = project.PeakLists.PeakListFormatOptions;
				project.PeakLists.PeakListFormatOptions = pklOptions as PeakListFormatOptions;
				string pklFilename = file.IsNullOrWhiteSpace() // Locate the pkl file in the project cache folder
					? Path.Combine(project.ProjectCachePath, project.PeakLists.GetCacheFileName(format))
					: file;
				project.PeakLists.PeakListFormatOptions = pklOptions0;
				GUIProjectDocument projDoc = application.GetProjectDocument(project.ProjectManager);
				// Exports only when the target file is missing and the peak lists are not loaded
				// in memory.
				if (!File.Exists(pklFilename) && !project.PeakLists.Loaded)
				{
					string tempPeakLists = project.GetTempFileName();
					// ownDataSource records that this method loaded the source, so the finally
					// block unloads it even when a later step returns early or throws.
					if (!project.Sources.First().IsLoaded)
					{
						ownDataSource = true;
						using (new WFHLongWaitHelper(application.ScanViewManager, application.ExplorerTreesManager))
						{
							using (new PurifierProgressWrapper(1, TaskNames.TASK_OPENINGDATASOURCES))
							{
								using (new PurifierMdroProgressPump(PurifierProgressPump.GetDefaultProgressPump(), project.MdroDataSourceCollection.ProgressMonitor
									, TaskNames.TASK_OPENINGDATASOURCES, false, 1, false, true, false, false, false))
								{
									if (project.Sources.First() is Source)
									{
										(project.Sources.First() as Source).SilentLoad();
									}
								}
							}
						}
					}

					// On failure both the target and the temp file are deleted and the error is
					// reported, so no partial file is left behind.
					if (!application.PeakListsManager.DoExportPeakLists(projDoc, tempPeakLists
						, pklOptions as PeakListFormatOptions
						, project.ProjectManager.GetProjectIndex(project) - 1
						, 0))
					{
						if (File.Exists(pklFilename)) File.Delete(pklFilename);
						if (File.Exists(tempPeakLists)) File.Delete(tempPeakLists);
						application.ReportError(project.ProjectManager, false);
						return string.Empty;
					}
					using (var rtm = new PurifierProgressWrapper(1, TaskNames.TASK_EXPORTPEAKLISTS))
					{
						// Processes the temp export and moves it to pklFilename, which the
						// existence check below then finds.
						PeakListsHelper.ProcessAndMovePeakListsFile(
							project.ProjectManager
							, pklFilename
							, tempPeakLists
							, false
							, project.ProjectManager.GetProjectIndex(project)
							, pklOptions as PeakListFormatOptions
							, rtm.ProgressID
							);
					}
				}
				// When the peak lists were already loaded but no file exists, no export runs and
				// an empty string is returned.
				if (File.Exists(pklFilename))
				{
					return pklFilename;
				}
				return string.Empty;
			}
			finally
			{
				if (ownDataSource) project.Sources.First().IsLoaded = false;
			}
		}

		#endregion
	}
}
