using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using Alphaleonis.Win32.Filesystem;
using quasanix.msparser;

// GUI stuff
using quasanix.purifier.gui.resources;
using quasanix.purifier_api.errors;
using ApiTasks = quasanix.purifier_api.tasks;
using ApiProg = quasanix.purifier_api.progress;
using ApiIdent = quasanix.purifier_api;
using quasanix.purifier_api.Utils;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier.gui.Trees;
using quasanix.purifier.gui.Menus;
using quasanix.purifier.gui.Dialogs;
using quasanix.purifier.gui.Help;

// api library
using quasanix.purifier_api;
using quasanix.purifier_api.distillerdata;

using PurifierApiExtensionMethods;


namespace quasanix.purifier.gui {
	/// <summary>
	/// Interaction logic for the main window, whose layout InitializeComponent builds in code
	/// </summary>
	public partial class PurifierMainWindow : Window, IDisposable, IPurifierGUIApplication, INotifyPropertyChanged, IDynamicFields {
#region general utilities
		private void setupNewProjectMenu() {
			MenuHelper.SetupNewProjectDXMenu(this.dxNewProjectMenu_, this, false);
			this.dxNewMultiFileProjectMenu_.Content = MenuHelper.NewMultiFileProjHeader;
			this.dxManageMultiFileProjectMenu_.Content = MenuHelper.ManageMultiFileProjHeader;
		}

		/// <summary>
		/// This public method adds a new project having gathered/validated a set of items
		/// through a (project building) modal dialog.  Very nearly the same as the project addition
		/// when the user brings in files through the "file -> new project -> ... -> ..." menu hierarchy.
		/// </summary>
		/// <param name="definition">A previously gathered and validated (using LoadFilesDlgResult.
		///                          GetProjectDefinition()) list of files/directories suitable for
		///                          submitting to the project building process</param>
		public async void AddNewProject(NewProjectDefinition definition) {
			// Without the asynchronous environment flag the project is built synchronously on the
			// calling thread; otherwise creation is awaited so the window stays responsive while
			// it is disabled.
			if (PurifierApiEnvironment.IsMDRONTA != true) {
				addNewProjectSTA(definition);
			} else {
				//------------------------------------------------------------------------------------------
				if (IsBusy) {
					return;
				}
				//------------------------------------------------------------------------------------------

				this.SetIsEnabled(false);

				// use helper to allow cancellation if merging multifile project from a server
				using (ServerLoginCancellationHelper serverCancelHelper = new ServerLoginCancellationHelper()) {
					using (new ApplicationBusyLock()) {
						try {
							using (new WFHLongWaitHelper(this)) {
								// Remembers the parent folder of each data file per file type so
								// the next open dialog starts there; project files are skipped.
								foreach (var pf in definition) {
									if (!pf.IsRovProjectFile) {
										Settings.SetLastSelectedPath(FileTypes.GetSupportedFileTypes().GetMdroDataFormatFileType(pf.DataSourceFormat),
											Directory.GetParent(pf.Path).FullName);
									}
								}
								// now create a new project manager
								IProjectManager manager = null;
								// Only the first entry's path names the timer, so the definition
								// must hold at least one entry.
								using (var timer = new WaitAndTaskTimer("Creating new project for " + definition[0].Path, LoggingMonitor, ErrorCodes_e.ADD_NEW_PROJECT_FROM_EXTERNAL)) {
									using (new ApiProg.PurifierAggregatingProgressWrapper(1, ApiTasks.TaskNames.TASK_CREATENEWPROJECT, true, false)) {
										manager = await IProjectManagerFactory.CreateNewProjectManagerAsync(definition, serverCancelHelper.Token);
									}
								}
								// A null manager is treated as nothing to add; an invalid one is
								// reported and not added.
								if (manager != null) {
									if (!manager.IsValid) {
										ReportError(manager, false);
										return;
									}
									handleValidNewManager(manager, definition);
								}
								return;
							}
						} catch (Exception x) {
							ReportException(x, ms_loggingmonitor.Source_e.LOGGING_SOURCE_DISTILLER_GUI);
							ms_loggingmonitor.getDefaultMonitor().LogException(x, ms_loggingmonitor.Source_e.LOGGING_SOURCE_DISTILLER_GUI, PurifierApiEnvironment.IsLogExceptionStackTrace);
						} finally {
							// Runs on every exit, including the early returns and exceptions, so
							// the window is never left disabled.
							this.SetIsEnabled(true);
						}
					}
				}
			}
		}
		/// <summary>
		/// This public method adds a new project having gathered/validated a set of items
		/// through a (project building) modal dialog.  Very nearly the same as the project addition
		/// when the user brings in files through the "file -> new project -> ... -> ..." menu hierarchy.
		/// </summary>
		/// <param name="definition">A previously gathered and validated (using LoadFilesDlgResult.
		///                          GetProjectDefinition()) list of files/directories suitable for
		///                          submitting to the project building process</param>
		private void addNewProjectSTA(NewProjectDefinition definition) {
			using (new WFHLongWaitHelper(this)) {
				foreach (var pf in definition) {
					if (!pf.IsRovProjectFile) {
						Settings.SetLastSelectedPath(FileTypes.GetSupportedFileTypes().GetMdroDataFormatFileType(pf.DataSourceFormat),
							Directory.GetParent(pf.Path).FullName);
					}
				}

				using (var timer = new WaitAndTaskTimer("Creating new project for " + definition[0].Path, LoggingMonitor, ErrorCodes_e.ADD_NEW_PROJECT_FROM_EXTERNAL)) {

					// if we already have an active manager, then log a warning
					if (ActiveProjectManager != null) {
						LogMessage("@TODO - Check if the active project should actually unload when adding a separate, new, project to the system", ms_loggingmonitor.Level_e.WARNING);
					}

					// grab the screen-shots of the current tree(s) before removing them and returning to the home page
					ExplorerTreesManager.ReplaceTreesWithScreenshots();

					// now create a new project manager
					IProjectManager manager = null;
					using (new ApiProg.PurifierAggregatingProgressWrapper(1, ApiTasks.TaskNames.TASK_CREATENEWPROJECT, true, false)) {
						manager = ApiIdent.Utils.IProjectManagerFactory.CreateNewProjectManager(definition, (ServerLoginCancellationToken)null);
					}

					// The synchronous factory result is used without a null check, so it must
					// return a manager.
					if (!manager.IsValid) {
						ReportError(manager, false);
						if (null != LoggingController.LastErrorStrackTrace) {
							LoggingMonitor.logMessage(ms_loggingmonitor.Level_e.ERROR, ms_loggingmonitor.Source_e.datasource, 0, LoggingController.LastErrorStrackTrace);
						}
						return;
					}
					handleValidNewManager(manager, definition);
				}
			}
		}
		/// <summary>
		/// This internal method deals with the validation of a project manager created from
		/// a given project definition.  It covers the dialog boxes the user is presented with
		/// for getting further information about the project and deals with either cancelling
		/// the adding of the new project to the GUI, or if validated, adding the project to
		/// the GUI.
		/// </summary>
		/// <param name="manager"></param>
		/// <param name="definition"></param>
		private void handleValidNewManager(IProjectManager manager, NewProjectDefinition definition) {
			string msg = null;
			// Existing project files and invalid managers get none of the setup below.
			if (!manager.IsValid || manager.IsExistingProjectFile) {
				return;
			}

			// during new smart project creation we might need to log onto
			// the mascot server. do this politely, setting wait cursor
			using (var w = new WaitCursor()) {
				if (manager.MascotServer != null) {
					LogOnToMascotServer(manager.MascotServer, w, true, false,
						manager.MascotServer.Connection != null ? (int)manager.MascotServer.Connection.LastLoginResultCode : -1);
					// if the login was unsuccessful, the user is asked how they wish to proceed before
					// the manager is added to the gui.
					if (manager.MascotServer.Connection.LastLoginResultCode != quasanix.msparser.ms_http_client.LoginResultCode.E_MHORC__OK) {
						// The wait cursor is paused while the modal dialog is up and restored even
						// if the dialog throws.
						w.PauseWait();
						try {
							int options = (int)ApiIdent.distillerdata.IConfigFilesSource.
								ConfigSourceOptions.MSCONFIG | (int)ApiIdent.distillerdata.IConfigFilesSource.ConfigSourceOptions.USER;

							// The ad hoc configuration source is offered only for independent
							// definitions that include at least one project file.
							if (definition.Independent) {
								// possibility of configfile data, so option to get them from the adhoc file format names 
								if (definition.Where(p => p.IsRovProjectFile).Count() > 0) {
									options |= (int)ApiIdent.distillerdata.IConfigFilesSource.
									ConfigSourceOptions.ADHOCCONFIG;
								}
							}

							var response = manager.ShowConfigFilesSourceDlg(options);
							if (response == false) {
								return;
							}
						} finally {
							w.UnpauseWait();
						}
					}
				}
			}

			// init the recent files list with a record for the given path
			if (definition.Count == 1) {
				int sampleIndex = definition[0].SampleIndex ?? 0;
				RecentFiles.Add(new settings.RecentFile(
					definition[0].Path,
					definition[0].DataSourceFormat.GetFileType(),
					definition.ProcessingOptionsPath,
					sampleIndex), true);
			}

			if (manager.ProjectType == quasanix.msquantlib.QuantlibProject.PRJ_TYPE.PrjType_MasterProject) {
				//  likely that we'll need to save the file path-based project settings
				if (!definition.ProjectFilename.IsNullOrWhiteSpace()) {
					manager.GetAllSources().First().IsLoaded = true;
					bool bError = false;
					using (new PurifierRedirectingProgressWrapper(1, Purifier.IDH_SAVING_MASTER_PROJECT, true, false, null)) {
						if (!manager.SaveAs(definition.ProjectFilename)) {
							manager.clearAllErrors();
							bError = true;
						}
					}
					if (bError) {
						if (ProgressDialog != null) ProgressDialog.RequestClose();
						ApiProg.PurifierProgressPump.GetDefaultProgressPump().CancelAllActiveProgressTasks();
					}
				}
			}

			// Setting the active manager is what adds the project to the window; the lockspray
			// warning is checked against its options afterwards.
			ActiveProjectManager = manager;

			var po = ActiveProjectManager.GetProcessingOptions();
			if (ActiveProjectManager.AnyLocksprayWarning(po, out msg)) {
				new DismissableDlg("DontDisplayLocksprayWarning", DismissableDlg.DismissableDlgMode_e.Ok) {
					WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner,
					Owner = PurifierGUISettings.PurifierApplication.ApplicationMainWindow,
					Message = msg
				}.DoShowDialog();
			}
		}
		
		public void OpenExistingProject(string path) {

			// Opening is deferred to the UI thread. A busy application ignores the request, and
			// only a missing file is reported.
			if (File.Exists(path) && !IsBusy) {
				InvokeOnUIThread(new Action(() => {
					addExistingProject(path);
				}));
			} else {
				if (!File.Exists(path)) {
					ReportError(EnumerationExtensions.GetErrorString(ErrorCodes_e.UNABLE_TO_OPEN_PROJECT_FILE, path));
				}
			}
		}
#endregion

#region export stuffs
		private void setupExportProfileData() {
			// bind the export profile menu item's header and enabled state to the menu helper
			BindingOperations.SetBinding(this.dxMenuExportProfileData_, DevExpress.Xpf.Bars.BarButtonItem.ContentProperty, new Binding("ExportProfileDataHeader") {
				Source = this.MenuHelper
			});
			BindingOperations.SetBinding(this.dxMenuExportProfileData_, DevExpress.Xpf.Bars.BarButtonItem.IsEnabledProperty, new Binding("IsExportProfileMenuItemEnabled") {
				Source = this.MenuHelper
			});
			this.dxMenuExportProfileData_.ItemClick += ExportProfileData__Click;
		}

		public async void ExportProfileData__Click(object sender, RoutedEventArgs e) {

			using (new ApplicationBusyLock()) {
				IProfileData profileData = null;
				// A tree node passed as a menu command parameter is exported; otherwise the active
				// document is used. A non-node parameter exports nothing.
				if (sender is System.Windows.Controls.MenuItem && (sender as System.Windows.Controls.MenuItem).CommandParameter != null) {
					var node = (sender as System.Windows.Controls.MenuItem).CommandParameter;
					if (node is IPurifierTreeNode) {

						Action cmd = new Action(() => {
							profileData = (node as IPurifierTreeNode).GenerateProfileData();
						});

						// In the asynchronous environment profile generation runs on a worker task
						// with the window disabled; the busy lock is held across the await.
						if (PurifierApiEnvironment.IsMDRONTA == true) {

							PurifierGUISettings.PurifierApplication.SetIsEnabled(false);
							await Task.Factory.StartNew(cmd);
							PurifierGUISettings.PurifierApplication.SetIsEnabled(true);

						} else {
							cmd();
						}
					}
				} else {
					profileData = this.ActiveProjectDocument.GenerateProfileData();
				}
				// Generation may yield no data, in which case nothing is exported.
				if (profileData != null) { profileData.Export(); }
			}
		}
#endregion		

#region pre and post drill stuff
		internal void ExportAllDenovoCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
			if (this.ActiveProjectDocument != null) { this.ActiveProjectDocument.ExportDenovoSolutions(0); }
		}

		internal void CommandBinding_CanExecuteExportAllDenovo(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e) {
			// The first handler to see the event decides; later handlers leave it alone.
			if (e.Handled) {
				return;
			}
			e.Handled = true;
			// Any exception while querying the document leaves CanExecute false.
			try {
				e.CanExecute = this.ActiveProjectDocument != null && this.ActiveProjectDocument.HasDenovoSolutions;
			} catch {
			}
		}
#endregion

#region	processing menu stuff
		private void setupProcessingMenu() {
			this.dxMenuProcessing_.Content = MenuHelper.ProcessingHeader;
			this.dxMenuProcessScan_.Content = MenuHelper.ProcessScanHeader;
			this.dxMenuProcessScan_.Glyph = Scan16NormalImages.GetWpfImage((int)System_Drawing_ScanView.ScanViewControl.ScanViewIcons.ScanView16NormalIndex_ProcessScan, Magenta).Source;
			this.dxMenuProcessScan_.LargeGlyph = Scan16NormalImages.GetWpfImage((int)System_Drawing_ScanView.ScanViewControl.ScanViewIcons.ScanView16NormalIndex_ProcessScan, Magenta).Source;
			this.dxMenuProcessRange_.Content = MenuHelper.ProcessRangeHeader;
			this.dxMenuProcessRange_.Glyph = Scan16NormalImages.GetWpfImage((int)System_Drawing_ScanView.ScanViewControl.ScanViewIcons.ScanView16NormalIndex_ProcessRange, Magenta).Source;
			this.dxMenuProcessRange_.LargeGlyph = Scan24NormalImages.GetWpfImage((int)System_Drawing_ScanView.ScanViewControl.ScanViewIcons.ScanView24NormalIndex_ProcessRange, Magenta).Source;
			this.dxMenuPeakDetectionAllScans_.Content = MenuHelper.ProcessAllScansHeader;
			this.dxMenuPeakDetectionAllScans_.Glyph = Scan16NormalImages.GetWpfImage((int)System_Drawing_ScanView.ScanViewControl.ScanViewIcons.ScanView16NormalIndex_ProcessAll, Magenta).Source;
			this.dxMenuPeakDetectionAllScans_.LargeGlyph = Scan24NormalImages.GetWpfImage((int)System_Drawing_ScanView.ScanViewControl.ScanViewIcons.ScanView24NormalIndex_ProcessAll, Magenta).Source;
			this.dxMenuProcessAndSearch_.Content = MenuHelper.ProcessAndSearchHeader;
			this.dxMenuDeletePeakListCollection_.Content = MenuHelper.DeletePeakListsCollectionHeader;
			this.dxMenuCreateSummedSpectrum_.Content = MenuHelper.CreateSummedSpectrumHeader;
			this.dxMenuProcessingOptionsGroup_.Content = MenuHelper.ProcessingOptionsHeader;
			this.dxMenuProcessingOptions_.Content = MenuHelper.EditProcessingOptionsHeader;
			this.dxMenuProcessingOptions_.Glyph = Scan16NormalImages.GetWpfImage((int)System_Drawing_ScanView.ScanViewControl.ScanViewIcons.ScanView16NormalIndex_EditProcessingOpts, Magenta).Source;
			this.dxMenuProcessingOptions_.LargeGlyph = Scan24NormalImages.GetWpfImage((int)System_Drawing_ScanView.ScanViewControl.ScanViewIcons.ScanView24NormalIndex_EditProcessingOpts, Magenta).Source;
			this.dxMenuEditProcessingOptions_.Content = MenuHelper.EditProcessingOptionsHeader;
			this.dxMenuEditProcessingOptions_.Glyph = Scan16NormalImages.GetWpfImage((int)System_Drawing_ScanView.ScanViewControl.ScanViewIcons.ScanView16NormalIndex_EditProcessingOpts, Magenta).Source;
			this.dxMenuEditProcessingOptions_.LargeGlyph = Scan24NormalImages.GetWpfImage((int)System_Drawing_ScanView.ScanViewControl.ScanViewIcons.ScanView24NormalIndex_EditProcessingOpts, Magenta).Source;
			var showProcOptsInToolbar = false;
			// When the setting asks for processing options in the toolbar, the single edit item is
			// swapped for the options group; if the setting is absent the defaults from the markup
			// stay.
			if (PurifierSettings.GetDefaultSettings().TryGetBoolValue(PurifierSettings.SettingsNames_e.VISIBLE_TOOLBAR_PROCESSING_OPTIONS, out showProcOptsInToolbar)) {
				if (showProcOptsInToolbar) {
					this.dxMenuEditProcessingOptions_.IsVisible = false;
					this.dxMenuProcessingOptionsGroup_.IsVisible = true;
				}
			}
			
			this.dxMenuLoadProcOpts_.Content = MenuHelper.LoadProcessingOptionsHeader;
			this.dxMenuSaveProcOpts_.Content = MenuHelper.SaveProcessingOptionsHeader;
			this.dxMenuCallibration_.Content = MenuHelper.CalibrationHeader;
		}

		/// <summary>
		/// This private procedure updates the processing options menu options display
		/// header to display the user-friendly processing options file name (without
		/// the .opt file extension) of the current project's processing options
		/// file path.
		/// </summary>
		private void updateProcessingOptionsMenuHeader() {
			// The header is hidden with no document or for an existing project file; otherwise it
			// shows the options file name without extension, and both name and tooltip gain a
			// trailing asterisk once the options were edited.
			if ( activeProjectDocument_ == null || activeProjectDocument_.ProjectManager.IsExistingProjectFile ) {
				this.dxMenuProcessingOptionsHeader_.IsVisible = false;
				this.dxProcessingOptionsHeaderSepatator_.IsVisible = false;
			} else {
				this.dxMenuProcessingOptionsHeader_.IsVisible = true;
				this.dxProcessingOptionsHeaderSepatator_.IsVisible = true;
				this.dxMenuProcessingOptionsHeader_.Content = Path.GetFileNameWithoutExtension(
					activeProjectDocument_.ProcessingOptionsPath);
				this.dxMenuProcessingOptionsHeader_.ToolTip = activeProjectDocument_.ProcessingOptionsPath;
				if (ActiveProjectDocument.ProcessingOptionsEdited) {
					this.dxMenuProcessingOptionsHeader_.Content += "*";
					dxMenuProcessingOptionsHeader_.ToolTip += "*";
				}
			}
		}

		private void loadProcessingOptionsCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
			if (e.Handled) {
				return;
			}
			e.Handled = true;
			if (this.ActiveProjectDocument != null && ! this.ActiveProjectDocument.IsClosed) {
				var format = this.ActiveProjectManager.Projects[0].MdroDataSourceSpecCollection[1].Format;
				var dlg = new System.Windows.Forms.OpenFileDialog();
				var opt_data_field = format.GetOptFileLastDirectoryFieldName(); 
				using (new WinFormsHelpHelper(dlg,"Documents/Reference/Processing_Options.htm")) {
					dlg.Filter = $"{format.GetOptFileFilter()}|{Purifier.TXT_LOAD_ALL_PROC_OPTS}|{Purifier.TXT_DISTILLER_FILE_FILTER}|{Purifier.TXT_ALL_FILES}";
					dlg.InitialDirectory = this.ActiveProjectDocument.IsDynamicFieldPresent(opt_data_field) ? this.ActiveProjectDocument.GetDynamicFieldValue<string>(opt_data_field) : Settings.ProcessingOptionFolder;
					// Proceeds only if the dialog was not cancelled and the chosen file exists; a
					// typed name for a missing file is ignored without a message.
					if (dlg.BusyShowDialog(null) != System.Windows.Forms.DialogResult.Cancel && Alphaleonis.Win32.Filesystem.File.Exists(dlg.FileName)) {
						bool can_continue = true;
						mdroapi.ProcessingOptions pnew = new mdroapi.ProcessingOptions();
						var new_opts = dlg.FileName;
						var new_opts_dir = Alphaleonis.Win32.Filesystem.Directory.GetParent(new_opts).FullName;
						// The chosen folder is remembered on the document even if the load is
						// later cancelled, so the next dialog opens there.
						this.ActiveProjectDocument.SetDynamicFieldValue<string>(opt_data_field, new_opts_dir);
						// A project file carries its own embedded options, which are extracted;
						// any other file is read directly as an options file. A null result means
						// the project held no readable options, and the load stops before any path
						// is changed.
						if (ApiIdent.ProjectManager.IsProjectFile(new_opts, null)) {
							try {
								pnew = ApiIdent.ProjectManager.LoadProjectProcessingOptions(new_opts);
								if (null == pnew) {
									GUIUtils.DisplayWarningMessage(String.Format(ErrorMessagesGUI.ERR_CANT_EXTRACT_OPTS, Alphaleonis.Win32.Filesystem.Path.GetFileName(new_opts)), true);
									return;
								}
							} catch (COMException cex) {
								ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.WARNING, ms_loggingmonitor.Source_e.datasource, cex.HResult, cex.Message);
								GUIUtils.ReportException(cex, ms_loggingmonitor.Source_e.LOGGING_SOURCE_DISTILLER_GUI, true);
								return;
							}
						} else {
							pnew.LoadFromFile(new_opts);
							// The ion mobility grouping tolerance is ensured only for options read
							// from a plain file, not for options extracted from a project.
							pnew.EnsureIonMobilityGroupingTol(0.026);
						}

						mdroprops.ProcOptsSheet new_rov_proc_opts_gui = new mdroprops.ProcOptsSheetClass();
						var old_opts_path = this.ActiveProjectDocument.ProcessingOptionsPath;
						// The document path is switched to the new file before the sheet is shown,
						// so the old path is kept here and written back below if the user cancels
						// the sheet or declines to delete peak lists.
						this.ActiveProjectDocument.ProcessingOptionsPath = new_opts;

						if (new_rov_proc_opts_gui.DoShowStdModalDialogEx(this.ActiveProjectDocument.GetProcOptsDialogTitle(), pnew)) {
							// Options identical to the distiller's current ones leave the
							// distiller and its peak lists untouched, even when the sheet was
							// confirmed.
							if (!pnew.AreProcessingOptionsIdentical(this.ActiveProjectManager.Distiller.ProcessingOptions, null)) {
								// If identical opts, then do nothing
								if (this.ActiveProjectManager.HasPeakLists) {
									if (this.ActiveProjectDocument.QuestionDeletePeakLists() != MessageBoxResult.OK) {
										can_continue = false;
									} else {
										PeakListsManager.DeletePeakLists(null);
									}
								}
								if (can_continue) {
									this.ActiveProjectManager.Distiller.ProcessingOptions = pnew;
									Settings.ProcessingOptionFolder = Alphaleonis.Win32.Filesystem.Directory.GetParent(new_opts).FullName;
								}
							}
						} else {
							can_continue = false;
						}

						// If we didn't proceed past the MessageBox, then set the paths/sheet options back
						if (!can_continue) {
							this.ActiveProjectDocument.ProcessingOptionsPath = old_opts_path;
						} else {
							this.ActiveProjectDocument.ProcessingOptionsEdited = false;
						}
					}
				}
				this.updateProcessingOptionsMenuHeader();
			}
		}
		private void commandBinding_CanExecuteLoadProcessingOptions(object sender, CanExecuteRoutedEventArgs e) {
			// Viewer mode can never load options; otherwise loading follows the same rule as
			// editing.
			if (PurifierGUISettings.IsViewerMode)
			{
				e.CanExecute = false;
				return;
			}

			// we can load processing options if we can edit them
			try {
				this.CommandBinding_CanExecuteEditProcessingOptions(sender,e);
			} catch {}
		}
		private void saveProcessingOptionsCommand_Executed(object sender, ExecutedRoutedEventArgs e) {
			if (e.Handled) {
				return;
			}
			e.Handled = true;
			if (this.ActiveProjectDocument != null && !this.ActiveProjectDocument.IsClosed)
			{
				var format = this.ActiveProjectManager.Projects[0].MdroDataSourceSpecCollection[1].Format; 
				var opt_data_field = format.GetOptFileLastDirectoryFieldName();
				System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
				dlg.AddExtension = true;
				using (new WinFormsHelpHelper(dlg,"Documents/Reference/Processing_Options.htm")) {
					dlg.Filter = $"{format.GetOptFileFilter()}|{Purifier.TXT_LOAD_ALL_PROC_OPTS}|{Purifier.TXT_ALL_FILES}";
					// Without a remembered folder for this format, the dialog starts in the shared
					// application data options folder rather than the user's last options folder.
					dlg.InitialDirectory = this.ActiveProjectDocument.IsDynamicFieldPresent(opt_data_field) ? this.ActiveProjectDocument.GetDynamicFieldValue<string>(opt_data_field) : Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),"QuasaNix\\Mascot Distiller\\processing options");
					if (dlg.BusyShowDialog(null) != System.Windows.Forms.DialogResult.Cancel) {
						var new_opts = dlg.FileName;
						var new_opts_dir = Alphaleonis.Win32.Filesystem.Directory.GetParent(new_opts).FullName;
						this.ActiveProjectDocument.SetDynamicFieldValue<string>(opt_data_field, new_opts_dir);
						// Only the first filter, the format's own options filter, forces that
						// format's extension; with the other filters the name is saved as typed.
						if (dlg.FilterIndex == 1) {
							// Ensure the file has the processing options extension.
							new_opts = Alphaleonis.Win32.Filesystem.Path.ChangeExtension(new_opts, format.GetOptFileExtension());
						}
						this.ActiveProjectManager.Distiller.ProcessingOptions.SaveToFile(new_opts);
						this.ActiveProjectDocument.ProcessingOptionsPath = new_opts;
						this.ActiveProjectDocument.ProcessingOptionsEdited = false;
					}
				}
				this.updateProcessingOptionsMenuHeader();
			}
		}
		/// <summary>
		/// Saving is allowed whenever editing is allowed; exceptions from that check are swallowed.
		/// </summary>
		private void commandBinding_SaveProcessingOptionsCommand(object sender, CanExecuteRoutedEventArgs e) {
			// we can save processing options if we can edit them
			try {
				this.CommandBinding_CanExecuteEditProcessingOptions(sender, e);
			} catch {}
		}
#endregion
	}
}
