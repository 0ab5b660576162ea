/*
 * A window that builds the file list for a new multi-file project, or edits the file list of an
 * open project document. Which of the two modes applies depends only on whether a document was
 * given to the constructor. Raw files and project files are read on worker threads into the bound
 * Files collection. After each add or remove, helper methods refresh the suggested project file
 * name, the processing option files and whether the confirm button is enabled. Callers read
 * FilesToAdd, ProjectsToRemove, ProjectFile, SelectedOptFile and RovSettingsImportPath after the
 * dialog returns true.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Alphaleonis.Win32.Filesystem;
using DevExpress.Xpf.Core;
using quasanix.msparser;
using quasanix.purifier.gui.Help;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.Utils;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Dialogs
{
	/// <summary>
	/// Interaction logic for ManageMultiFileProjectDlg.xaml
	/// </summary>
	public partial class ManageMultiFileProjectDlg : Window, INotifyPropertyChanged
	{
		public enum DialogMode_e
		{
			NEW_PROJECT,
			MANAGE_PROJECT
		}
		/// <summary>
		/// Backing value for MemoryEfficient in new-project mode only; in manage mode the getter
		/// ignores it and reports true.
		/// </summary>
		private bool memoryEfficient_;
		private string header_;
		private string projectFile_ = String.Empty;
		private string rovSettingsPath_ = String.Empty;
		private IPurifierGUIApplication application_;
		private bool removeEnabled_;
		private string browseHeader_ = quasanix.purifier.gui.resources.Purifier.IDS_BROWSE;
		private string openHeader_ = quasanix.purifier.gui.resources.Purifier.TXT_OK;
		private Tuple<string, string> selectedOptFile_;
		private bool enableOptFiles_;
		private bool openEnabled_;
		private GUIProjectDocument document_;
		/// <summary>
		/// Entries for existing projects that the user removed in manage mode; it is only created
		/// by the document constructor, so it stays null in new-project mode.
		/// </summary>
		private List<MultiFileInfo> toRemoveFromExisting_;
		/// <summary>
		/// Set when a valid file is added or any entry is removed; okButton__Click reads it to
		/// decide whether to warn about existing search results.
		/// </summary>
		private bool changed_;
		/// <summary>
		/// Starts true so the memory-efficient option can be changed until a project file is added
		/// to a new project.
		/// </summary>
		private bool memoryEfficientEnabled_ = true;
		private Visibility memoryEfficientVisibility_;

		/// <summary>
		/// Looked up from this window the first time it is needed and cached after that, so later
		/// calls skip the lookup.
		/// </summary>
		private IPurifierGUIApplication application
		{
			get
			{
				if (application_ == null)
				{
					application_ = GUIExtensionMethods.FindPurifierApplication(this);
				}
				return application_;
			}
		}
		/// <summary>
		/// Becomes true once the user picks a path through the save dialog, and openButton__Click
		/// then skips the overwrite question.
		/// </summary>
		public bool WarnedAboutSavePath { get; private set; }
		/// <summary>
		/// Derived only from whether a document was passed in, so every mode-dependent getter and
		/// setter follows the constructor that was used.
		/// </summary>
		public DialogMode_e Mode
		{
			get
			{
				return document_ == null ? DialogMode_e.NEW_PROJECT : DialogMode_e.MANAGE_PROJECT;
			}
		}
		public string Header
		{
			get
			{
				return header_;
			}
			private set
			{
				if (header_ != value)
				{
					header_ = value;
					raisePropertyChanged();
				}
			}
		}
		public string SampleNameHeader => quasanix.purifier.gui.resources.Purifier.IDS_SAMPLENAME;

		public ObservableCollection<MultiFileInfo> Files { get; private set; }
		public ObservableCollection<Tuple<string, string>> OptFiles
		{
			get;
			private set;
		}
		public Tuple<string, string> SelectedOptFile
		{
			get
			{
				return selectedOptFile_;
			}
			set
			{
				if (selectedOptFile_ != value)
				{
					selectedOptFile_ = value;
					raisePropertyChanged();
				}
			}
		}
		public string AddFilesHeader => quasanix.purifier.gui.resources.Purifier.IDS_ADD_FILES;

		public string RemoveHeader => quasanix.purifier.gui.resources.Purifier.IDS_REMOVE_BUTTON;

		public string MemoryEfficientHeader => quasanix.purifier.gui.resources.Purifier.IDS_MEMORY_EFFICIENT;

		public string AddProjectHeader => quasanix.purifier.gui.resources.Purifier.IDS_ADD_PROJECT;

		public string CancelHeader => quasanix.purifier.gui.resources.Purifier.TXT_CANCEL;

		public string ProjectFileHeader => quasanix.purifier.gui.resources.Purifier.IDS_DISTILLER_PROJECT_FILE;
		public string TakeSettingsHeader => quasanix.purifier.gui.resources.Purifier.IDH_TAKE_SETTINGS_FROM;
		public string ProjectFile
		{
			get
			{
				return projectFile_;
			}
			set
			{
				if (projectFile_ != value)
				{
					projectFile_ = value != null ? value : String.Empty;
					raisePropertyChanged();
				}
			}
		}
		public string BrowseHeader
		{
			get
			{
				return browseHeader_;
			}
			set
			{
				if (browseHeader_ != value)
				{
					browseHeader_ = value;
					raisePropertyChanged();
				}
			}
		}
		public string ProcessingOptionsHeader => quasanix.purifier.gui.resources.Purifier.IDM_PROCESSING_OPTIONS;
		public string OpenHeader
		{
			get
			{
				return openHeader_;
			}
			set
			{
				if (openHeader_ != value)
				{
					openHeader_ = value;
					raisePropertyChanged();
				}
			}
		}
		public bool IsOpenEnabled
		{
			get
			{
				return openEnabled_;
			}
			set
			{
				if (openEnabled_ != value)
				{
					openEnabled_ = value;
					raisePropertyChanged();
				}
			}
		}
		public bool IsRemoveEnabled
		{
			get
			{
				return removeEnabled_;
			}
			set
			{
				if (removeEnabled_ != value)
				{
					removeEnabled_ = value;
					raisePropertyChanged();
				}
			}
		}
		/// <summary>
		/// In manage mode the getter always reports false and the setter does nothing, so the
		/// option can't be re-enabled there.
		/// </summary>
		public bool MemoryEfficientEnabled
		{
			get
			{
				return Mode == DialogMode_e.MANAGE_PROJECT ? false : memoryEfficientEnabled_;
			}
			set
			{
				if (Mode == DialogMode_e.NEW_PROJECT && memoryEfficientEnabled_ != value)
				{
					memoryEfficientEnabled_ = value;
					raisePropertyChanged();
				}
			}
		}
		public Visibility MemoryEfficientVisibility
		{
			get
			{
				return memoryEfficientVisibility_;
			}
			set
			{
				if (memoryEfficientVisibility_ != value)
				{
					memoryEfficientVisibility_ = value;
					raisePropertyChanged();
				}
			}
		}
		/// <summary>
		/// In manage mode this always reads true; setting it raises a change for NotMemoryEfficient
		/// as well, because that property is computed from this one and has no setter of its own.
		/// </summary>
		public bool MemoryEfficient
		{
			get
			{
				return Mode == DialogMode_e.MANAGE_PROJECT ? true : memoryEfficient_;
			}
			set
			{
				if (Mode == DialogMode_e.NEW_PROJECT && memoryEfficient_ != value)
				{
					memoryEfficient_ = value;
					raisePropertyChanged();
					raisePropertyChanged("NotMemoryEfficient");
				}
			}
		}
		public bool NotMemoryEfficient => !MemoryEfficient;

		/// <summary>
		/// Forced off in manage mode; otherwise updateOptFiles sets it to whether any option files
		/// are listed.
		/// </summary>
		public bool IsOptFileComboEnabled
		{
			get
			{
				return Mode == DialogMode_e.MANAGE_PROJECT ? false : enableOptFiles_;
			}
			set
			{
				if (Mode == DialogMode_e.NEW_PROJECT && enableOptFiles_ != value)
				{
					enableOptFiles_ = value;
					raisePropertyChanged();
				}
			}
		}
		//Rover settings import path
		public string RovSettingsImportPath
		{
			get
			{
				return rovSettingsPath_;
			}
			set
			{
				if (rovSettingsPath_ != value)
				{
					rovSettingsPath_ = value;
					raisePropertyChanged();
				}
			}
		}
		/// <summary>
		/// Maps each removed existing entry to the project behind its source; entries without a
		/// source were never part of the document and are skipped, and new-project mode gets an
		/// empty list.
		/// </summary>
		public IEnumerable<IProject> ProjectsToRemove
		{
			get
			{
				return Mode == DialogMode_e.MANAGE_PROJECT && toRemoveFromExisting_.Count > 0 ? toRemoveFromExisting_.Where(f => f.Source != null).Select(f => f.Source.Project) : new List<Project>();
			}
		}
		/// <summary>
		/// In manage mode only entries that are new (no source) and valid are returned; in
		/// new-project mode the whole list is returned, invalid entries included.
		/// </summary>
		public IEnumerable<MultiFileInfo> FilesToAdd
		{
			get
			{
				return Mode == DialogMode_e.MANAGE_PROJECT ? Files.Where(f => f.Source == null).Where(f => f.IsValid) : Files;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The document field is still null here, so Mode is NEW_PROJECT and the MemoryEfficient
		/// setter takes effect before the controls are built.
		/// </summary>
		public ManageMultiFileProjectDlg(bool independent = true, Visibility memoryEfficientVisibility = Visibility.Hidden)
		{
			Files = new ObservableCollection<MultiFileInfo>();
			OptFiles = new ObservableCollection<Tuple<string, string>>();
			Header = quasanix.purifier.gui.resources.Purifier.IDS_NEW_MULTIFILE_PROJ;
			MemoryEfficient = independent;
			MemoryEfficientVisibility = memoryEfficientVisibility;
			InitializeComponent();
			msInitialise();
		}
		/// <summary>
		/// Manage mode: each project already in the document becomes one row built from its first
		/// source, and that source is what later marks the row as existing.
		/// </summary>
		public ManageMultiFileProjectDlg(GUIProjectDocument document)
		{
			document_ = document;
			toRemoveFromExisting_ = new List<MultiFileInfo>();
			OptFiles = new ObservableCollection<Tuple<string, string>>();

			IProjectManager manager = document.ProjectManager;
			Files = new ObservableCollection<MultiFileInfo>();
			if (manager != null)
			{
				foreach (IProject proj in manager.Projects)
				{
					Files.Add(new MultiFileInfo(proj.Sources.First()));
				}
			}

			// msRemaster needs the named controls, so it can only run after InitializeComponent
			// and msInitialise.
			InitializeComponent();
			msInitialise();
			msRemaster();
		}
		/// <summary>
		/// Points each bound control at this window so the XAML bindings resolve against its
		/// properties, sets the grid column headers, and hooks the selection handler that drives
		/// IsRemoveEnabled.
		/// </summary>
		private void msInitialise()
		{
			filesInfo_.DataContext = this;

			sampleNameColumn_.Header = SampleNameHeader;
			statusColumn_.Header = quasanix.purifier.gui.resources.Purifier.IDS_STATUS;
			filenameColumn_.Header = quasanix.purifier.gui.resources.Purifier.IDS_FILENAME;
			pathColumn_.Header = quasanix.purifier.gui.resources.Purifier.IDS_PATH;

			addFilesButton_.DataContext = this;

			filesInfo_.SelectedCellsChanged += filesInfo__SelectedCellsChanged;

			removeButton_.DataContext = this;

			cbMemoryEfficient_.DataContext = this;

			addProjectButton_.DataContext = this;
			cancelButton_.DataContext = this;
			projectFileLabel_.DataContext = this;
			tbProjectFile_.DataContext = this;
			browseButton_.DataContext = this;
			processingOptionsLabel_.DataContext = this;
			optFileCombo_.DataContext = this;
			openButton_.DataContext = this;
			browseForRovSettingsLabel_.DataContext = this;
			settingsRov_.DataContext = this;
			browseForSettings_.DataContext = this;
			application.MenuHelper.SetupNewProjectDXMenu(addFilesMenu_, this, true);
		}
		/// <summary>
		/// Turns the new-project layout into an edit layout: project-file, option and settings
		/// controls are hidden, the browse button becomes OK and the open button becomes Cancel. It
		/// uses document_, so only the document constructor calls it.
		/// </summary>
		private void msRemaster()
		{
			MemoryEfficient = true;
			MemoryEfficientEnabled = false;
			MemoryEfficientVisibility = Visibility.Collapsed;
			cancelButton_.Visibility = Visibility.Collapsed;
			projectFileLabel_.Visibility = Visibility.Collapsed;
			tbProjectFile_.Visibility = Visibility.Collapsed;
			processingOptionsLabel_.Visibility = Visibility.Collapsed;
			optFileCombo_.Visibility = Visibility.Collapsed;
			browseForRovSettingsLabel_.Visibility = Visibility.Collapsed;
			settingsRov_.Visibility = Visibility.Collapsed;
			browseForSettings_.Visibility = Visibility.Collapsed;

			IsOpenEnabled = true;
			BrowseHeader = quasanix.purifier.gui.resources.Purifier.TXT_OK;
			// The browse handler is swapped for okButton__Click, and its enabled state is bound to
			// IsOpenEnabled, the same rule the open button follows in new-project mode.
			browseButton_.Click -= browseButton__Click;
			browseButton_.Click += okButton__Click;
			browseButton_.SetBinding(Button.IsEnabledProperty, new Binding("IsOpenEnabled") { Source = this });

			OpenHeader = quasanix.purifier.gui.resources.Purifier.TXT_CANCEL;
			openButton_.Click -= openButton__Click;
			// With no click handler left, IsCancel makes this button close the window through the
			// standard cancel path, and the Escape key triggers it too.
			openButton_.IsCancel = true;
			openButton_.IsEnabled = true;
			// When the document already has search results, the warning listing what adding or
			// removing files affects is shown up front; the quantitation line is added only if any
			// search has quantitation results.
			if (document_.ProjectManager.Searches != null && document_.ProjectManager.Searches.Count > 0)
			{
				bool anyQuant = document_.ProjectManager.Searches.AnyQuantitationResults();

				manageMultifileMessage_.Visibility = Visibility.Visible;
				string msg = String.Format(quasanix.purifier.gui.resources.Purifier.IDS_WARN_ADD_REMOVE_FILES,
					String.Format("\r\n{0}{1}{2}",
						" - Mascot Search Results",
						anyQuant ? "\r\n" : "",
						anyQuant ? " - Quantitation" : ""));
				manageMultifileMessage_.Content = msg;
			}
			else
			{
				// With no warning shown, the file grid is made 50 units taller to use the space
				// the message would take.
				filesInfo_.Height += 50;
			}
			Header = document_.ProjectManager.Title;
		}
		/// <summary>
		/// Each file is read on a worker thread while this thread polls every 100 ms and asks the
		/// main window to refresh, so the UI keeps being drawn during slow reads. A failed read is
		/// reported and skipped. A duplicate, as judged by MultiFileInfoEqualityComparer, is left
		/// out and listed in a single warning at the end. Only valid new entries set changed_.
		/// </summary>
		public void AddSourceFiles(string[] filenames, mdroapi.mdroDataSourceFormat_e format, int sampleIndex = 1)
		{
			using (new WFHLongWaitHelper(application.ScanViewManager, application.ExplorerTreesManager))
			using (new WaitCursor())
			{
				MultiFileInfoEqualityComparer comparator = new MultiFileInfoEqualityComparer();
				bool first = true;
				List<string> duplicates = null;
				foreach (string filename in filenames)
				{
					// Only the first file's parent folder is saved as the last selected path for
					// this format's file type.
					if (first)
					{
						PurifierGUISettings.PurifierApplication.Settings.SetLastSelectedPath(FileTypes.GetSupportedFileTypes().GetFileType(MDROExtensionMethods.GetFileType(format)), Directory.GetParent(filename).FullName);
						first = false;
					}
					RunOnThread<MultiFileInfo> thr = new RunOnThread<MultiFileInfo>(getRawFileInfo, filename, sampleIndex, format);
					thr.ErrorHandler = ErrorHandlerHelper.CreateErrorHandler();
					thr.Start();
					while (!thr.IsFinished)
					{
						application.ApplicationMainWindow.RequestRefresh();
						Task.Delay(100).Wait();
					}
					MultiFileInfo projectInfo = thr.Result;
					if (projectInfo == null)
					{
						application.ReportError(thr.ErrorHandler, false);
						// The error code is cast to uint before it is written to the log.
						application.LogMessage("ErrorCode=" + (uint)thr.ErrorHandler.getLastError() + " " + thr.ErrorHandler.getLastErrorString(), ms_loggingmonitor.Level_e.Error_Msg);
						continue;
					}
					else if (Files.Where(f => comparator.Equals(f, projectInfo)).FirstOrDefault() != null)
					{
						if (duplicates == null) { duplicates = new List<string>(); }
						duplicates.Add(projectInfo.FileName);
					}
					else
					{
						Files.Add(projectInfo);
						if (projectInfo.IsValid)
						{
							changed_ = true;
						}
					}
				}
				if (duplicates != null && duplicates.Count > 0)
				{
					StringBuilder displayFilenames = new StringBuilder();
					foreach(string fn in duplicates)
					{
						displayFilenames.AppendLine(fn);
					}
					// The singular or plural message is chosen by count; all duplicate names, one
					// per line, fill its placeholder.
					String warning = (duplicates.Count == 1 ? 
							quasanix.purifier.gui.resources.Purifier.TXT_DUPLICATE_RAW_FILE :
							quasanix.purifier.gui.resources.Purifier.TXT_DUPLICATE_RAW_FILES);
					warning = String.Format(warning, displayFilenames);
					PurifierGUISettings.PurifierApplication.DisplayWarningMessage(warning);
				}

				// In manage mode the project file name and option files are hidden and fixed, so
				// only the confirm button state is refreshed.
				if (Mode == DialogMode_e.NEW_PROJECT)
				{
					updateProjectFilename();
					updateOptFiles();
					updateOpenButtonStatus();
				}
				else
				{
					updateOpenButtonStatus();
				}
			}
			// Brings the dialog back to the front after the wait helpers and any message boxes.
			Activate();
		}
		/// <summary>
		/// Worker-thread body: the parameters are, in order, the file name, the sample index and
		/// the data source format passed by AddSourceFiles.
		/// </summary>
		private MultiFileInfo getRawFileInfo(params object[] parameters)
		{
			string filename = parameters[0] as string;
			int sampleIndex = (int)parameters[1];
			mdroapi.mdroDataSourceFormat_e format = (mdroapi.mdroDataSourceFormat_e)parameters[2];
			return new MultiFileInfo(filename, FileTypes.GetSupportedFileTypes().GetMdroDataFormatFileType(format), sampleIndex);
		}
		/// <summary>
		/// Worker-thread body for project files: the single parameter is the path, read as the
		/// project file type with sample index 1.
		/// </summary>
		private MultiFileInfo getRovFileInfo(params object[] parameters)
		{
			return new MultiFileInfo(parameters[0] as string, FileTypes.GetSupportedFileTypes().GetFileType(FileTypes.FileType_e.Rover), 1);
		}
		private void filesInfo__SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
		{
			IsRemoveEnabled = filesInfo_.SelectedItems != null && filesInfo_.SelectedItems.Count > 0;
		}
		/// <summary>
		/// The selection is copied into a list first, so that removing rows from Files does not
		/// change the collection being looped over. Every removed row sets changed_, even an
		/// invalid one.
		/// </summary>
		private void removeButton__Click(object sender, RoutedEventArgs e)
		{
			List<MultiFileInfo> selected = new List<MultiFileInfo>();
			foreach (object selectedItem in filesInfo_.SelectedItems)
			{
				selected.Add(selectedItem as MultiFileInfo);
			}
			foreach (MultiFileInfo info in selected)
			{
				Files.Remove(info);
				changed_ = true;
			}

			// Only rows that came from the document, which have a source, are queued for removal;
			// rows added in this session are just dropped.
			if (Mode == DialogMode_e.MANAGE_PROJECT)
			{
				foreach(MultiFileInfo info in selected)
				{
					if (info.Source != null)
					{
						toRemoveFromExisting_.Add(info);
					}
				}
				updateOpenButtonStatus();
			}
			else
			{
				// The memory-efficient option is unlocked again only when no remaining row, valid
				// or not, is a project file. Example: removing the only project row from [project,
				// raw] leaves [raw], so the option turns back on.
				if (!MemoryEfficientEnabled)
				{
					bool allowed = true;
					foreach (MultiFileInfo info in Files)
					{
						allowed &= !info.IsProject;
					}
					MemoryEfficientEnabled = allowed;
				}
				updateProjectFilename();
				updateOptFiles();
				updateOpenButtonStatus();
			}
			Activate();
		}
		/// <summary>
		/// The file dialog allows several project files and the first one's folder is saved as the
		/// last selected path. Each file is then read on a worker thread in the same polling loop
		/// as AddSourceFiles, and a failed read shows its error string as a warning. A file already
		/// in the list is ignored without a message.
		/// </summary>
		private void addProjectButton__Click(object sender, RoutedEventArgs e)
		{
			string[] filenames = null;
			bool ok = false;
			using (OpenDatasourceDlg fileDlg = new OpenDatasourceDlg(application.Settings, true))
			using (new WinFormsHelpHelper(fileDlg, "Documents/Overview/Projects.htm"))
			{
				if (fileDlg.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
				{
					filenames = fileDlg.MSDialog.FileNames;
					ok = filenames != null && filenames.Count() > 0;

					if (ok)
					{
						PurifierGUISettings.PurifierApplication.Settings.SetLastSelectedPath(FileTypes.GetSupportedFileTypes().GetFileType(FileTypes.FileType_e.Rover), Directory.GetParent(filenames[0]).FullName);
					}
				}
			}
			if (ok)
			{
				using (new WFHLongWaitHelper(application.ScanViewManager, application.ExplorerTreesManager))
				using (new WaitCursor())
				{
					MultiFileInfoEqualityComparer comparator = new MultiFileInfoEqualityComparer();
					foreach (string fn in filenames)
					{
						RunOnThread<MultiFileInfo> thr = new RunOnThread<MultiFileInfo>(getRovFileInfo, fn);
						thr.ErrorHandler = ErrorHandlerHelper.CreateErrorHandler();
						thr.Start();
						while (!thr.IsFinished)
						{
							application.ApplicationMainWindow.RequestRefresh();
							Task.Delay(100).Wait();
						}
						thr.Join();
						MultiFileInfo projectInfo = thr.Result;
						if (projectInfo == null)
						{
							application.DisplayWarningMessage(thr.ErrorHandler.getLastErrorString());
							continue;
						}
						MultiFileInfo existing = Files.Where(f => comparator.Equals(f, projectInfo)).FirstOrDefault();
						if (existing == null)
						{
							// Re-adding a project that was removed earlier in this session
							// restores the original entry, source included. It then counts as
							// existing again, so it leaves ProjectsToRemove and does not appear in
							// FilesToAdd.
							if (Mode == DialogMode_e.MANAGE_PROJECT && projectInfo.IsProject && toRemoveFromExisting_.Count > 0)
							{
								existing = toRemoveFromExisting_.Where(f => comparator.Equals(f, projectInfo)).FirstOrDefault();
								if (existing != null)
								{
									projectInfo = existing;
									toRemoveFromExisting_.Remove(projectInfo);
								}
							}
							Files.Add(projectInfo);
							if (projectInfo.IsValid)
							{
								changed_ = true;
							}
							// A project file in a new project forces memory-efficient mode on and
							// locks it; removeButton__Click unlocks it once no project rows are
							// left.
							if (Mode == DialogMode_e.NEW_PROJECT && MemoryEfficientEnabled)
							{
								if (!MemoryEfficient)
								{
									MemoryEfficient = true;
								}
								MemoryEfficientEnabled = false;
							}
						}
					}

					if (Mode == DialogMode_e.MANAGE_PROJECT)
					{
						updateOpenButtonStatus();
					}
					else
					{
						updateProjectFilename();
						updateOptFiles();
						updateOpenButtonStatus();
					}
				}
			}
			Activate();
		}
		/// <summary>
		/// Accepts a project file as the settings source only after its raw format is read. It is
		/// taken if any listed file has that same format, or if the user confirms a warning about
		/// the first listed file's format being different. When no listed file has a data format,
		/// the path is not set. The window is disabled while the format is read asynchronously and
		/// re-enabled in the finally block.
		/// </summary>
		async private void browseForSettings__Click(object sender, RoutedEventArgs e)
		{
			using (System.Windows.Forms.OpenFileDialog fileDlg = new System.Windows.Forms.OpenFileDialog()
			{
				Filter = Purifier.TXT_DISTILLER_FILE_FILTER,
			})
			using (new WinFormsHelpHelper(fileDlg, this))
			{
				System.Windows.Forms.DialogResult result = fileDlg.BusyShowDialog(null);
				if (result == System.Windows.Forms.DialogResult.OK || result == System.Windows.Forms.DialogResult.Yes)
				{
					ErrorHandler eh = ErrorHandlerHelper.CreateErrorHandler();
					// A file that is not a project is rejected; an error is shown only if the
					// error handler recorded a failure.
					if (!ProjectManager.IsProjectFile(fileDlg.FileName, eh))
					{
						if (!eh.isValid())
						{
							PurifierGUISettings.PurifierApplication.ReportError(eh, true);
						}
					}
					else
					{
						try
						{
							this.IsEnabled = false;
							int? rovFormat = await PurifierDataSourceHeader.GetRovRawFileFormat(fileDlg.FileName);
							if (rovFormat != null)
							{
								mdroapi.mdroDataSourceFormat_e ourRovFormat = (mdroapi.mdroDataSourceFormat_e)rovFormat.Value;
								MultiFileInfo match = Files.Where(f => f.DataFormat.MdroFormat.HasValue && f.DataFormat.MdroFormat.Value == ourRovFormat).FirstOrDefault();
								if (match != null ||
									Files.Where(f => f.DataFormat.MdroFormat.HasValue).FirstOrDefault() is MultiFileInfo different &&
									GUIUtils.DisplayOkCancelWarningMessage(String.Format(ErrorMessagesGUI.WRN_DIFFERENT_PROJECT_FORMAT, MDROExtensionMethods.GetDataFormatAsString(different.DataFormat.MdroFormat.Value), MDROExtensionMethods.GetDataFormatAsString(ourRovFormat)), true) == System.Windows.MessageBoxResult.OK)
								{
									RovSettingsImportPath = fileDlg.FileName;
								}
							}
							else
							{
								// A null format means the raw format could not be read from the
								// file, and it is reported as an error for that path.
								GUIUtils.ReportError(EnumerationExtensions.GetErrorString(ErrorCodes_e.E_PRODUCT_NOT_REGISTERED_ERROR, fileDlg.FileName), true);
							}
						}
						finally
						{
							this.IsEnabled = true;
						}
					}
				}
			}
		}
		/// <summary>
		/// Starts the save dialog from the current project path when one is set. The extension
		/// check ignores case, so "study.ROV" is kept as it is, while "study" becomes "study.rov".
		/// </summary>
		private void browseButton__Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.SaveFileDialog serverDlg = new System.Windows.Forms.SaveFileDialog();
			FileType rovType = FileTypes.GetSupportedFileTypes().GetFileType(FileTypes.FileType_e.Rover);
			serverDlg.Filter = rovType.FileFilter;
			if (!ProjectFile.IsNullOrWhiteSpace())
			{
				serverDlg.InitialDirectory = Path.GetDirectoryName(ProjectFile);
				serverDlg.FileName = Path.GetFileName(ProjectFile);
			}
			if (serverDlg.BusyShowDialog(PurifierGUISettings.PurifierApplication.ApplicationMainWindow.ToWin32Window()) == System.Windows.Forms.DialogResult.OK)
			{
				WarnedAboutSavePath = true;
				string filename = serverDlg.FileName;
				if (!filename.ToUpper().EndsWith(".ROV"))
				{
					filename = String.Format("{0}.rov", filename);
				}
				ProjectFile = filename;
			}
			Activate();
		}
		/// <summary>
		/// In manage mode this handler is attached to the browse button. If the file list changed
		/// and the document has searches, the user must confirm the warning, or the dialog stays
		/// open.
		/// </summary>
		private void okButton__Click(object sender, RoutedEventArgs e)
		{
			if (changed_)
			{
				if (document_.ProjectManager.Searches != null && document_.ProjectManager.Searches.Count > 0)
				{
					bool anyQuant = document_.ProjectManager.Searches.AnyQuantitationResults();

					String msg = String.Format(quasanix.purifier.gui.resources.Purifier.IDS_WARN_ADD_REMOVE_FILES,
					String.Format("\r\n{0}{1}{2}",
						" - Mascot Search Results",
						anyQuant ? "\r\n" : "",
						anyQuant ? " - Quantitation" : ""));
					if (GUIUtils.DisplayOkCancelWarningMessage(msg, true) != MessageBoxResult.OK)
					{
						return;
					}
				}
			}
			DialogResult = true;
		}
		/// <summary>
		/// New-project mode only: memory-efficient mode needs a project file name, and an existing
		/// file at that path needs an overwrite confirmation unless the path came from the save
		/// dialog.
		/// </summary>
		private void openButton__Click(object sender, RoutedEventArgs e)
		{
			if (MemoryEfficient && ProjectFile.IsNullOrWhiteSpace())
			{
				application.DisplayWarningMessage(quasanix.purifier.gui.resources.Purifier.IDS_SELECT_MASTERPROJECT_FILENAME);
				return;
			}
			if (MemoryEfficient && File.Exists(ProjectFile))
			{
				if (!WarnedAboutSavePath && GUIUtils.DisplayYesNoMessage(quasanix.purifier.gui.resources.Purifier.IDS_CONFIRM_PROJECT_OVERWRITE, true) != System.Windows.MessageBoxResult.Yes)
				{
					return;
				}
			}
			DialogResult = true;
		}
		/// <summary>
		/// Suggests a project file name from the first valid row, and only while none is set; a
		/// name already chosen is kept until the list is emptied. For a raw file with Path
		/// "C:\data" and RawFilePath "C:\data\run1.raw", the result is "C:\data\run1.rov". For a
		/// project at "D:\proj\Study", the result is "D:\proj\Study.rov".
		/// </summary>
		private void updateProjectFilename()
		{
			if (MemoryEfficient)
			{
				if (ProjectFile.IsNullOrWhiteSpace())
				{
					foreach (MultiFileInfo info in Files)
					{
						if (!info.IsValid) continue;
						string projectFileName;
						DirectoryInfo parent;
						if (info.DataFormat.FileFormat == FileTypes.FileType_e.Rover)
						{
							string dir = info.Path;
							projectFileName = new DirectoryInfo(dir).Name;
							if (!projectFileName.ToUpper().EndsWith(".ROV"))
							{
								projectFileName = String.Format("{0}.rov", projectFileName);
							}
							parent = new DirectoryInfo(dir).Parent;
							ProjectFile = Path.Combine(parent.FullName, projectFileName);
						}
						else
						{
							string dir = info.Path;
							string filename = Path.GetFileNameWithoutExtension(info.RawFilePath);
							if (!filename.ToUpper().EndsWith(".ROV"))
							{
								filename = String.Format("{0}.rov", filename);
							}
							ProjectFile = Path.Combine(dir, filename);
						}
						break;
					}
				}
				else if (Files.Count == 0)
				{
					ProjectFile = String.Empty;
				}
			}
		}
		/// <summary>
		/// Lists option files only when no valid row is a project. The list comes from the first
		/// valid row's data format, and that format must have a value. When the new list matches
		/// the current one by path, the method returns early and the user's selection is kept.
		/// Otherwise the default file, matched by name ignoring case, is selected, or else the
		/// first entry. The finally block also runs on the early return.
		/// </summary>
		private void updateOptFiles()
		{
			try
			{
				bool safe = true;
				MultiFileInfo first = null;
				foreach (MultiFileInfo info in Files)
				{
					if (info.IsValid)
					{
						safe &= !info.IsProject;
						if (first == null)
						{
							first = info;
						}
					}
				}
				if (safe)
				{
					if (first != null)
					{
						string[] files = MDROExtensionMethods.GetOptFiles(first.DataFormat.MdroFormat.Value);
						if (OptFiles.Count == files.Length)
						{
							//Check whether files are the same
							bool same = true;
							foreach (string file in files)
							{
								same &= OptFiles.Where(f => f.Item1 == file).FirstOrDefault() != null;
								if (!same)
									break;
							}
							if (same)
								return;
						}
						OptFiles.Clear();
						string defaultFile = MDROExtensionMethods.GetDefaultOptFileName(first.DataFormat.MdroFormat.Value);
						Tuple<string, string> selectedOptType = null;
						foreach (string file in files)
						{
							Tuple<string, string> option = new Tuple<string, string>(file, Path.GetFileName(file));

							OptFiles.Add(option);

							if (Path.GetFileName(file).EqualsIgnoreCase(defaultFile))
							{
								selectedOptType = option;
							}
						}
						if (selectedOptType != null)
						{
							SelectedOptFile = selectedOptType;
						}
						else if (OptFiles.Count > 0)
						{
							SelectedOptFile = OptFiles[0];
						}
					}
					else
					{
						OptFiles.Clear();
					}
				}
				else
				{
					OptFiles.Clear();
				}
			}
			finally
			{
				IsOptFileComboEnabled = OptFiles.Count > 0;
			}
		}
		/// <summary>
		/// More than one valid row is required. Example: two valid rows and one invalid row give a
		/// count of 2, which enables the button; a single valid row does not.
		/// </summary>
		private void updateOpenButtonStatus()
		{
			int count = 0;
			foreach (MultiFileInfo info in Files)
			{
				if (info.IsValid)
				{
					count++;
				}
			}
			IsOpenEnabled = count > 1;
		}

		/// <summary>
		/// CallerMemberName fills in the calling property's name, so property setters can call this
		/// with no argument.
		/// </summary>
		private void raisePropertyChanged([CallerMemberName] string property = "")
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(property));
			}
		}
	}
}
