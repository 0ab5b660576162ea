/*
 * Hosts a tabbed dialog where five option panels edit one shared processing-options object. The
 * ProcessingOptions setter hands that object to every panel. Changing tabs validates the page
 * being left and keeps or copies the MS/MS peak-picking settings. applyChanges validates all
 * panels and writes their values into the object, and Save and Save As wrap it with a
 * copy-and-restore, so only OK leaves the edits in place. Load copies file contents into the same
 * object and rebinds the panels.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using quasanix.msparser;
using quasanix.purifier.gui.Help;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Utilities;

using quasanix.purifier_api;
using quasanix.purifier_api.errors;

using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.ProcOptsDlg
{
	/// <summary>
	/// Interaction logic for ProcessingOptionsDlg.xaml
	/// </summary>
	public partial class ProcessingOptionsDlg : Window
	{
		#region Public properties
		public string MSProcessingHeader
		{
			get { return purifier.gui.resources.ProcOptsProps.IDS_MS_PROCESSING; }
		}

		public string MSMSProcessingHeader
		{
			get { return purifier.gui.resources.ProcOptsProps.IDS_MSMS_PROCESSING; }
		}

		public string TimeDomainHeader
		{
			get { return purifier.gui.resources.ProcOptsProps.IDS_TIME_DOMAIN; }
		}

		public string MSPeakPickingHeader
		{
			get { return purifier.gui.resources.ProcOptsProps.IDS_MS_PEAK_PICKING; }
		}

		public string MSMSPeakPickingHeader
		{
			get { return purifier.gui.resources.ProcOptsProps.IDS_MSMS_PEAK_PICKING; }
		}

		public string SaveTxt
		{
			get { return purifier.gui.resources.ProcOptsProps.IDS_SAVE; }
		}

		public string HelpTxt
		{
			get { return purifier.gui.resources.ProcOptsProps.IDS_HELP; }
		}

		public string CancelTxt
		{
			get { return purifier.gui.resources.ProcOptsProps.IDS_CANCEL; }
		}

		public string OkTxt
		{
			get { return purifier.gui.resources.ProcOptsProps.IDS_OK; }
		}

		public string LoadTxt
		{
			get { return purifier.gui.resources.ProcOptsProps.IDS_LOAD; }
		}
		#endregion


		#region Fields
		/// <summary>
		/// Shared options instance that all five panels edit in place; save, restore and load keep
		/// this reference and change only its contents.
		/// </summary>
		private mdroapi.IProcessingOptions procOpts_;

		/// <summary>
		/// Set by Window_Loaded; until then tabControl__SelectionChanged ignores selection events,
		/// so the initial tab selection does not validate anything.
		/// </summary>
		private bool loaded_ = false;

		private string processingOptionsFilename_ = null;

		/// <summary>
		/// Used to prevent tab selection when moving away from a tab after validation failure.
		/// </summary>
		private bool suppressTabSelection_ = false;

		/// <summary>
		/// The value of MS/MS is the same as MS peak picking options cached when MSMS peak picking options tab is selected.
		/// Used to provide a warning iff the value of MS/MS is the same as MS changes.
		/// </summary>
		private bool msmsIsSameAsMS_ = true;

		/// <summary>
		/// Suppress updating msmsIsSameAsMS_ for the first time the MS/MS peak picking tab is selected after MS peak picking validation failure.
		/// </summary>
		private bool suppressUpdateMSMSIsSameAsMS_ = false;

		#endregion

		#region Public properties related to processing options
		/// <summary>
		/// Assigning pushes the instance to all five panels, but only when the reference differs,
		/// so reassigning the same object does nothing.
		/// </summary>
		public mdroapi.IProcessingOptions ProcessingOptions
		{
			get
			{
				return procOpts_;
			}
			set
			{
				if (!ReferenceEquals(procOpts_, value))
				{
					procOpts_ = value;
					msmsProcessingOptionsPanel_.ProcessingOptions = ProcessingOptions;
					msProcessingOptionsPanel_.ProcessingOptions = ProcessingOptions;
					timeDomainOptionsPanel_.ProcessingOptions = ProcessingOptions;
					msPeakPickingOptionsPanel_.ProcessingOptions = ProcessingOptions;
					msmsPeakPickingOptionsPanel_.ProcessingOptions = ProcessingOptions;
				}
			}
		}
		/// <summary>
		/// The title is changed only when a project document is active, its project file does not
		/// already exist, and the name is not blank. It then shows the path shortened by
		/// EllipsisFilePath with a limit of 100.
		/// </summary>
		public String OptFilename
		{
			set
			{
				if (processingOptionsFilename_ != value)
				{
					processingOptionsFilename_ = value;
					if ((PurifierGUISettings.PurifierApplication.ActiveProjectDocument != null)
						&& !PurifierGUISettings.PurifierApplication.ActiveProjectDocument.ProjectManager.IsExistingProjectFile
						&& !processingOptionsFilename_.IsNullOrWhiteSpace())
					{
						string windowTitle = processingOptionsFilename_.EllipsisFilePath(100, '\\', true);
						if (Title != windowTitle)
						{
							Title = windowTitle;
						}
					}
				}
			}

			get { return processingOptionsFilename_; }
		}

		/// <summary>
		/// When set, the file dialogs list this format's option-file filter first and Save As uses
		/// its extension; when null, only the generic filters appear.
		/// </summary>
		public mdroapi.mdroDataSourceFormat_e? Format { get; set; }

		private bool saveEnabled_ = true;
		/// <summary>
		/// Also sets the enabled state of saveOkButton_, but only when the value actually changes.
		/// </summary>
		public bool SaveEnabled
		{
			set
			{
				if (saveEnabled_ != value)
				{
					saveEnabled_ = value;
					saveOkButton_.IsEnabled = SaveEnabled;
				}
			}
			get
			{
				return saveEnabled_;
			}
		}

		/// <summary>
		/// Holds the Save and Save As menu items built in msInitialise; it stays empty when the
		/// parameterless constructor is used.
		/// </summary>
		public StackPanel SavePopupContents { get; private set; } = new StackPanel();

		public static Version MinimumMDROVersion { get; } = new Version(2, 7);
		#endregion

		#region Public properties related to File load and save
		public string SaveLoadDefaultDirectory { get; set; }
		#endregion

		#region Public methods
		/// <summary>
		/// Does not call msInitialise, so no options are bound, no panel events are wired and the
		/// save popup has no items until ProcessingOptions is set from outside.
		/// </summary>
		public ProcessingOptionsDlg()
		{
			InitializeComponent();
		}

		public ProcessingOptionsDlg(mdroapi.IProcessingOptions procOptions)
		{
			InitializeComponent();
			msInitialise(procOptions);
		}
		#endregion

		#region Form Initialisation

		/// <summary>
		/// Wires the MS/MS processing and time-domain panels to react to MS/MS peak-picking
		/// property changes before the options are bound. It then builds the save popup items.
		/// Assigning ProcessingOptions last hands the instance to every panel.
		/// </summary>
		private void msInitialise(mdroapi.IProcessingOptions procOptions)
		{
			msmsPeakPickingOptionsPanel_.PropertyChanged += new PropertyChangedEventHandler(msmsProcessingOptionsPanel_.MSMSPeakPickingPropertyChanged);
			msmsPeakPickingOptionsPanel_.PropertyChanged += new PropertyChangedEventHandler(timeDomainOptionsPanel_.MSMSPeakPickingPropertyChanged);

			MenuItem saveItem = new MenuItem();
			saveItem.Header = SaveTxt;
			saveItem.Click += save__Click;
			SavePopupContents.Children.Add(saveItem);

			MenuItem saveAsItem = new MenuItem();
			saveAsItem.Header = ProcOptsProps.IDS_SAVE_AS;
			saveAsItem.Click += saveAs_Click;
			SavePopupContents.Children.Add(saveAsItem);

			ProcessingOptions = procOptions;

			HelpProvider.SetHelpString(this, "Documents/Reference/msprocessingtab.htm");
		}

		#endregion

		#region Event handling

		private void Window_Closing(object sender, CancelEventArgs e)
		{
		}

		/// <summary>
		/// Runs on every tab change to validate the page being left. If validation fails or the
		/// user cancels, it reselects the old tab, which raises this event again;
		/// suppressTabSelection_ makes that reentrant call return at once and then clears itself.
		/// </summary>
		private void tabControl__SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (suppressTabSelection_)
			{
				e.Handled = true;
				suppressTabSelection_ = false;
				return;
			}

			if (!e.Handled && loaded_)
			{
				e.Handled = true;

				// Entering the MS/MS peak-picking tab records its current same-as-MS state, so
				// leaving later can tell whether the user has just turned it on.
				if ((e.AddedItems.Count > 0) && (e.AddedItems[0] is TabItem) && (((TabItem)e.AddedItems[0]).Content == this.msmsPeakPickingOptionsPanel_)
					&& (msmsPeakPickingOptionsPanel_.IsSameAsMS != null) && !suppressUpdateMSMSIsSameAsMS_)
				{
					msmsIsSameAsMS_ = msmsPeakPickingOptionsPanel_.IsSameAsMS.Value;
				}

				if ((e.RemovedItems.Count > 0) && (e.RemovedItems[0] is TabItem) && (((TabItem)e.RemovedItems[0]).Content is IProcOptsPropertyPage))
				{
					System.Windows.UIElement errorElement = null;
					IProcOptsPropertyPage oldPage = (((TabItem)e.RemovedItems[0]).Content as IProcOptsPropertyPage);

					bool bOk;
					if (ReferenceEquals(oldPage, this.msPeakPickingOptionsPanel_))
					{
						// Leaving the MS peak-picking page while MS/MS is set to match MS copies
						// the MS values across, so the MS/MS page shows them.
						if (this.msmsPeakPickingOptionsPanel_.IsSameAsMS == true)
						{
							msmsPeakPickingOptionsPanel_.CopySettings(msPeakPickingOptionsPanel_);
						}
					}
					else if (ReferenceEquals(oldPage, this.msmsPeakPickingOptionsPanel_))
					{
						if (msmsPeakPickingOptionsPanel_.IsSameAsMS == true)
						{
							// Asks for confirmation only when same-as-MS changed from off to on
							// during this visit. OK copies the MS settings over. Cancel reselects
							// the MS/MS tab and returns before validation.
							if (msmsPeakPickingOptionsPanel_.IsSameAsMS != msmsIsSameAsMS_)
							{
								if (GUIUtils.DisplayOkCancelWarningMessage(purifier.gui.resources.ProcOptsProps.IDS_CONFIRM_USE_SAME_AS_MS, true) == MessageBoxResult.OK)
								{
									suppressUpdateMSMSIsSameAsMS_ = false;
									msmsPeakPickingOptionsPanel_.CopySettings(msPeakPickingOptionsPanel_);
								}
								else
								{
									if (tabControl_.Items.Contains(e.RemovedItems[0]))
									{
										this.suppressTabSelection_ = true;
										suppressUpdateMSMSIsSameAsMS_ = false;
										tabControl_.SelectedIndex = tabControl_.Items.IndexOf(e.RemovedItems[0]);
									}
								}

								// Focus is returned to the window after the message box closes.
								// Input priority defers the call until the current event has
								// finished.
								this.Dispatcher.BeginInvoke(new Action(() => { this.Focus(); }), System.Windows.Threading.DispatcherPriority.Input);

								if (suppressTabSelection_)
								{
									return;
								}
							}
						}
					}

					bOk = oldPage.ValidatePage(out errorElement);
					// Leaving either peak-picking page also validates the time-domain page. In
					// that case errorElement comes from the time-domain page, and its control is
					// the one focused.
					if (!bOk || (((ReferenceEquals(oldPage, msPeakPickingOptionsPanel_) || ReferenceEquals(oldPage, msmsPeakPickingOptionsPanel_)) && !timeDomainOptionsPanel_.ValidatePage(out errorElement))))
					{
						this.suppressTabSelection_ = true;

						if (tabControl_.Items.Contains(e.RemovedItems[0]))
						{
							tabControl_.SelectedIndex = tabControl_.Items.IndexOf(e.RemovedItems[0]);
						}

						(tabControl_.SelectedItem as TabItem).Focus();

						// Focusing the invalid control is deferred so it runs after the tab switch
						// back has taken effect; a TextBox also has its text selected so the value
						// can be retyped.
						errorElement.Dispatcher.BeginInvoke(new Action(
						 () =>
						 {
							 errorElement.Focus();
							 if (errorElement is System.Windows.Controls.TextBox) (errorElement as System.Windows.Controls.TextBox).SelectAll();
						 }), System.Windows.Threading.DispatcherPriority.Input);
					}
				}

				if ((e.AddedItems.Count > 0) && (e.AddedItems[0] is TabItem) && (((TabItem)e.AddedItems[0]).Content is IProcOptsPropertyPage))
				{
					// The help topic follows the newly selected page, replacing the default set in
					// msInitialise.
					gui.Help.HelpProvider.SetHelpString(this, ((e.AddedItems[0] as TabItem).Content as DependencyObject).FindHelp());
				}
			}
		}
		#endregion

		#region Event handling - Window
		private void Window_Loaded(object sender, RoutedEventArgs e)
		{
			loaded_ = true;
		}

		#endregion

		#region Event handling - Controls
		/// <summary>
		/// With no file name, or a name whose file no longer exists, Save acts as Save As.
		/// </summary>
		private void save__Click(object sender, RoutedEventArgs e)
		{
			if (string.IsNullOrWhiteSpace(OptFilename) || !Alphaleonis.Win32.Filesystem.File.Exists(OptFilename))
			{
				saveAs_Click(sender, e);
				return;
			}

			try
			{
				// applyChanges writes the panel values into procOpts_ so they can be saved. The
				// field's values are then restored from the untouched copy, so saving alone does not
				// commit edits to the options the caller reads. The same instance is kept, so the
				// panels stay bound to it.
				mdroapi.IProcessingOptions2 savedOptions = (ProcessingOptions as mdroapi.IProcessingOptions2).Copy();
				if (!applyChanges())
				{
					restoreProcessingOptions(savedOptions);
					return;
				}

				using (WaitCursor cursor = new WaitCursor())
				{
					ProcessingOptions.SaveToFile(OptFilename);
				}

				restoreProcessingOptions(savedOptions);
			}
			catch (Exception exception)
			{
				PurifierGUISettings.PurifierApplication.LogMessage(exception.Message, ms_loggingmonitor.Level_e.Error);
				GUIUtils.ReportException(exception, ms_loggingmonitor.Source_e.GUI, true);
			}
		}

		/// <summary>
		/// Panel values are written into the options only for the file write. savedOptions puts the
		/// old contents back at the end, whether the dialog was confirmed, cancelled or the save
		/// failed.
		/// </summary>
		private void saveAs_Click(object sender, RoutedEventArgs e)
		{
			mdroapi.IProcessingOptions2 savedOptions = (ProcessingOptions as mdroapi.IProcessingOptions2).Copy();
			if (!applyChanges())
			{
				restoreProcessingOptions(savedOptions);
				return;
			}

			System.Windows.Forms.SaveFileDialog saveAsDlg = new System.Windows.Forms.SaveFileDialog();
			saveAsDlg.AddExtension = true;
			using (new WinFormsHelpHelper(saveAsDlg, "Documents/Reference/Processing_Options.htm"))
			{
				// The format filter, when present, is first, so FilterIndex 1 (the index is
				// 1-based) means the user picked it.
				saveAsDlg.Filter = Format != null ? (Format.Value.GetOptFileFilter() + '|' + purifier.gui.resources.Purifier.TXT_LOAD_ALL_PROC_OPTS + '|' + purifier.gui.resources.Purifier.TXT_ALL_FILES) : (purifier.gui.resources.Purifier.TXT_LOAD_ALL_PROC_OPTS + '|' + purifier.gui.resources.Purifier.TXT_ALL_FILES);

				if (string.IsNullOrWhiteSpace(SaveLoadDefaultDirectory))
				{
					saveAsDlg.InitialDirectory = Alphaleonis.Win32.Filesystem.Path.Combine(
						Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
						"Example Vendor\\Mascot Distiller\\processing options");
				}
				else
				{
					saveAsDlg.InitialDirectory = SaveLoadDefaultDirectory;
				}

				if (saveAsDlg.BusyShowDialog(null) != System.Windows.Forms.DialogResult.Cancel)
				{
					string fileName = saveAsDlg.FileName;
					string dirname = Alphaleonis.Win32.Filesystem.Directory.GetParent(fileName).FullName;
					// The chosen folder becomes the default for later Save As and Load dialogs in
					// this window.
					SaveLoadDefaultDirectory = dirname;
					if (Format != null && saveAsDlg.FilterIndex == 1)
					{
						// With the format filter selected, a name without the format extension is
						// rebuilt in the same folder. Any existing extension is dropped, so
						// "run1.old" becomes "run1" plus the format's extension.
						if (!fileName.EndsWith(Format.Value.GetOptFileExtension()))
						{
							fileName = Alphaleonis.Win32.Filesystem.Path.Combine(dirname, Alphaleonis.Win32.Filesystem.Path.GetFileNameWithoutExtension(fileName) + "." + Format.Value.GetOptFileExtension());
						}
					}

					try
					{
						ProcessingOptions.SaveToFile(fileName);
						// The name is remembered only after a successful write, so later Save
						// clicks overwrite this file.
						OptFilename = fileName;
					}
					catch (Exception exception)
					{
						PurifierGUISettings.PurifierApplication.LogMessage(exception.Message, ms_loggingmonitor.Level_e.Error);
						GUIUtils.ReportException(exception, ms_loggingmonitor.Source_e.GUI, true);
					}
				}
			}

			restoreProcessingOptions(savedOptions);
		}

		/// <summary>
		/// DialogResult is set only after every page validates and all changes are applied; setting
		/// it closes the window with a true result.
		/// </summary>
		private void ok__Click(object sender, RoutedEventArgs e)
		{
			try
			{
				if (!applyChanges())
				{
					return;
				}

				DialogResult = true;
			}
			catch (Exception ex)
			{
				GUIUtils.DisplayWarningMessage(ex.Message, true);
				quasanix.msparser.ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.Warning, ms_loggingmonitor.Source_e.HostApplication, 0, ex.Message + "\n" + ex.StackTrace, "ProcessingOptionsDialog.xml.cs", 283);

				this.Dispatcher.BeginInvoke(new Action(() => { this.Focus(); }), System.Windows.Threading.DispatcherPriority.Input);
			}
		}

		/// <summary>
		/// Validation stops at the first failing page, in tab order, and that page's control
		/// receives the deferred focus. Nothing is applied unless all five pages pass.
		/// </summary>
		private bool applyChanges()
		{
			System.Windows.UIElement errorElement;
			if (!msProcessingOptionsPanel_.ValidatePage(out errorElement)
				|| !msmsProcessingOptionsPanel_.ValidatePage(out errorElement) || !timeDomainOptionsPanel_.ValidatePage(out errorElement) || !msPeakPickingOptionsPanel_.ValidatePage(out errorElement) || !msmsPeakPickingOptionsPanel_.ValidatePage(out errorElement))
			{
				errorElement.Dispatcher.BeginInvoke(new Action(
				 () =>
				 {
					 errorElement.Focus();
					 if (errorElement is System.Windows.Controls.TextBox) (errorElement as System.Windows.Controls.TextBox).SelectAll();
				 }), System.Windows.Threading.DispatcherPriority.Input);
				return false;
			}

			// The MS values are copied into the MS/MS panel before applying, so with same-as-MS
			// on, the MS/MS settings written out equal the MS ones.
			if (msmsPeakPickingOptionsPanel_.IsMSMSSameAsMS == true)
			{
				msmsPeakPickingOptionsPanel_.CopySettings(msPeakPickingOptionsPanel_);
			}

			msProcessingOptionsPanel_.ApplyChanges();
			msmsProcessingOptionsPanel_.ApplyChanges();
			timeDomainOptionsPanel_.ApplyChanges();
			msPeakPickingOptionsPanel_.ApplyChanges();
			msmsPeakPickingOptionsPanel_.ApplyChanges();

			return true;
		}

		/// <summary>
		/// Copies the saved contents back into procOpts_ through a temporary file instead of
		/// replacing the reference, so the panels stay bound to the same instance.
		/// </summary>
		private void restoreProcessingOptions(mdroapi.IProcessingOptions2 savedOptions)
		{
			using (var tmpFile = new TemporaryFile(".tmp"))
			{
				savedOptions.SaveToFile(tmpFile.FilePath);
				procOpts_.LoadFromFile(tmpFile.FilePath);
			}
		}

		private void load__Click(object sender, RoutedEventArgs e)
		{
			System.Windows.Forms.OpenFileDialog openDlg = new System.Windows.Forms.OpenFileDialog();

			using (new WinFormsHelpHelper(openDlg, "Documents/Reference/Processing_Options.htm"))
			{
				openDlg.Filter = Format != null ? (Format.Value.GetOptFileFilter() + '|' + purifier.gui.resources.Purifier.TXT_LOAD_ALL_PROC_OPTS + '|' + purifier.gui.resources.Purifier.TXT_DISTILLER_FILE_FILTER + '|' + purifier.gui.resources.Purifier.TXT_ALL_FILES) : (purifier.gui.resources.Purifier.TXT_LOAD_ALL_PROC_OPTS + '|' + purifier.gui.resources.Purifier.TXT_DISTILLER_FILE_FILTER + '|' + purifier.gui.resources.Purifier.TXT_ALL_FILES);
				openDlg.InitialDirectory = SaveLoadDefaultDirectory;

				if (openDlg.BusyShowDialog(null) != System.Windows.Forms.DialogResult.Cancel)
				{
					if (Alphaleonis.Win32.Filesystem.File.Exists(openDlg.FileName))
					{
						var options = new mdroapi.ProcessingOptions();
						string fileName = openDlg.FileName;
						string dirname = Alphaleonis.Win32.Filesystem.Directory.GetParent(fileName).FullName;
						SaveLoadDefaultDirectory = dirname;

						// A project file supplies its stored processing options. A null result
						// means none could be extracted, and the current options are left
						// untouched.
						if (ProjectManager.IsProjectFile(fileName, null))
						{
							try
							{
								options = ProjectManager.LoadProjectProcessingOptions(fileName);
								if (options == null)
								{
									GUIUtils.DisplayWarningMessage(string.Format(ErrorMessagesGUI.ERR_CANT_EXTRACT_OPTS, Alphaleonis.Win32.Filesystem.Path.GetFileName(fileName)), true);
									return;
								}
							}
							catch (Exception ex)
							{
								PurifierGUISettings.PurifierApplication.LogMessage(ex.Message, ms_loggingmonitor.Level_e.Error);
								GUIUtils.ReportException(ex, ms_loggingmonitor.Source_e.GUI, true);
								return;
							}
						}
						else
						{
							try
							{
								options.LoadFromFile(fileName);
							}
							catch (Exception ex)
							{
								PurifierGUISettings.PurifierApplication.LogMessage(ex.Message, ms_loggingmonitor.Level_e.Error);
								GUIUtils.ReportException(ex, ms_loggingmonitor.Source_e.GUI, true);
								return;
							}
							// The ion-mobility grouping tolerance is ensured only for options read
							// from a plain file, not for those taken from a project.
							options.EnsureIonMobilityGroupingTol(0.026);

							// The file name is recorded only for plain option files, so a later
							// Save never writes over the project file that options were loaded
							// from.
							OptFilename = fileName;
						}

						// The loaded values are copied into the existing instance through a
						// temporary file. Assigning the new object and then the original reference
						// makes the setter run twice, rebinding every panel to the original
						// instance so they show the new contents.
						using (var tmpFile = new TemporaryFile(".tmp"))
						{
							options.SaveToFile(tmpFile.FilePath);
							mdroapi.IProcessingOptions tmpOptions = ProcessingOptions;
							ProcessingOptions.LoadFromFile(tmpFile.FilePath);
							ProcessingOptions = options;
							ProcessingOptions = tmpOptions;
						}
					}
				}
			}
		}
		#endregion
	}
}
