/*
 * Edits the Python and R executable paths used for reporting and binds them to the window through
 * PropertyChanged. The constructor loads both paths from PurifierApiEnvironment, and because
 * RVisibility is always Hidden, it shortens the window and moves the buttons up by 50. The Browse
 * buttons open a file picker filtered to .exe files and accept only a file that exists, while the
 * Clear buttons empty a path. ok_Click checks the version of each path that has changed, asks for
 * confirmation if both paths end up blank, and then sets DialogResult. It does not store the
 * paths. SaveChanges writes them back to PurifierApiEnvironment when it is called.
 */
using System.Windows;
using System.Windows.Controls;
using quasanix.purifier.gui.Help;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Settings;
using System.ComponentModel;

namespace quasanix.purifier.gui.Dialogs
{
	/// <summary>
	/// Interaction logic for ReportingSettingsDlg.xaml
	/// </summary>
	public partial class ReportingSettingsDlg : Window, INotifyPropertyChanged
	{
		#region properties

		public string Browse
		{
			get
			{
				return resources.Purifier.IDS_BROWSE;
			}
		}
		public string Ok
		{
			get
			{
				return resources.Purifier.TXT_SAVE;
			}
		}

		public string Cancel
		{
			get
			{
				return resources.Purifier.TXT_CANCEL;
			}
		}
		public string Clear
		{
			get
			{
				return resources.Purifier.TXT_CLEAR;
			}
		}
		public string PythonHeading
		{
			get
			{
				return resources.Purifier.IDH_PYTHON_PATH;
			}
		}
		public string RHeading
		{
			get
			{
				return resources.Purifier.IDH_R_PATH;
			}
		}

		/// <summary>
		/// Editing is allowed only outside viewer mode and when the application has no active
		/// project document.
		/// </summary>
		public bool IsEditingEnabled
		{
			get
			{
				return !PurifierApiEnvironment.IsViewerMode && PurifierGUISettings.PurifierApplication.ActiveProjectDocument == null;
			}
		}

		private string pythonPath_;
		public string PythonPath
		{
			get { return pythonPath_; }
			set
			{
				// Skipping equal values means the binding is notified only on a real change.
				if (pythonPath_ != value)
				{
					pythonPath_ = value;
					raisePropertyChanged("PythonPath");
				}
			}
		}

		private string rPath_;
		public string RPath
		{
			get { return rPath_; }
			set
			{
				if (rPath_ != value)
				{
					rPath_ = value;
					raisePropertyChanged("RPath");
				}
			}
		}

		/// <summary>
		/// This returns Hidden in every case, so the constructor's 50-unit layout shrink always
		/// runs.
		/// </summary>
		public Visibility RVisibility
		{
			get
			{
				return Visibility.Hidden;
			}

		}

		#endregion

		public ReportingSettingsDlg()
		{
			InitializeComponent();
			Title = resources.Purifier.IDH_REPORT_EXECUTABLES_DLG;

			PythonPath = PurifierApiEnvironment.PythonExecutablePath;
			RPath = PurifierApiEnvironment.RExecutablePath;

			if (RVisibility != Visibility.Visible)
			{
				// The window loses 50 units of height, and each button moves up by the same 50,
				// for example from a top of 120 to 70.
				Height -= 50.0;
				Canvas.SetTop(okButton_, Canvas.GetTop(okButton_) - 50.0);
				Canvas.SetTop(cancelButton_, Canvas.GetTop(cancelButton_) - 50.0);
			}

		}

		/// <summary>
		/// ok_Click never calls this. It copies both edited paths, blank ones included, into the
		/// environment settings.
		/// </summary>
		internal void SaveChanges()
		{
			PurifierApiEnvironment.PythonExecutablePath = PythonPath;
			PurifierApiEnvironment.RExecutablePath = RPath;
		}

		#region INotifyPropertyChanged members

		/// <summary>
		/// Occurs when a property in this object changes its value.
		/// This event is required for a binding to indicate that a value changed.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Used internally. This method is called when a property
		/// in this object has changed.
		/// </summary>
		/// <param name="property">Name of the property that changed.</param>
		private void raisePropertyChanged(string property)
		{
			// With no subscribers the event is null, so the check avoids invoking a null delegate.
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(property));
			}
		}
		#endregion

		private void browsePython_Click(object sender, RoutedEventArgs e)
		{
			// Marking the event as handled stops the same routed click from opening a second file
			// picker.
			if (e.Handled)
				return;
			e.Handled = true;
			System.Windows.Forms.OpenFileDialog fd = new System.Windows.Forms.OpenFileDialog();
			using (new WinFormsHelpHelper(fd, this))
			{
				fd.Filter = "Python executable (*.exe)|*.exe";
				if (!string.IsNullOrWhiteSpace(PythonPath))
					fd.InitialDirectory = Alphaleonis.Win32.Filesystem.Directory.GetParent(PythonPath).FullName;
				var result = fd.BusyShowDialog();

				// A cancelled picker or a file that doesn't exist leaves PythonPath unchanged.
				if (result != System.Windows.Forms.DialogResult.Cancel && Alphaleonis.Win32.Filesystem.File.Exists(fd.FileName))
					PythonPath = fd.FileName;
			}
		}

		private void clearPython_Click(object sender, RoutedEventArgs e)
		{
			PythonPath = string.Empty;
		}

		private void browseR_Click(object sender, RoutedEventArgs e)
		{
			if (e.Handled)
				return;
			e.Handled = true;
			System.Windows.Forms.OpenFileDialog fd = new System.Windows.Forms.OpenFileDialog();
			using (new WinFormsHelpHelper(fd, this))
			{
				fd.Filter = "RScript executable (*.exe)|*.exe";
				if (!string.IsNullOrWhiteSpace(RPath))
					fd.InitialDirectory = Alphaleonis.Win32.Filesystem.Directory.GetParent(RPath).FullName;
				var result = fd.BusyShowDialog();

				if (result != System.Windows.Forms.DialogResult.Cancel && Alphaleonis.Win32.Filesystem.File.Exists(fd.FileName))
					RPath = fd.FileName;
			}
		}

		private void clearR_Click(object sender, RoutedEventArgs e)
		{
			RPath = string.Empty;
		}

		private void ok_Click(object sender, RoutedEventArgs e)
		{
			// Only a changed, non-blank path gets a version check. If the check fails, the method
			// shows the warning and returns, so the dialog stays open with DialogResult unset.
			if (PythonPath != PurifierApiEnvironment.PythonExecutablePath && !string.IsNullOrWhiteSpace(PythonPath))
			{
				using (var longWaitHelper = new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
				using (new WaitCursor())
				{
					System.Version version;
					string warningString;
					if (!Versions.CheckPythonExecutableVersion(PythonPath, out warningString, out version))
					{
						PurifierGUISettings.PurifierApplication.DisplayWarningMessage(warningString);
						return;
					}
				}
			}

			if (RPath != PurifierApiEnvironment.RExecutablePath && !string.IsNullOrWhiteSpace(RPath))
			{
				using (var longWaitHelper = new WFHLongWaitHelper(PurifierGUISettings.PurifierApplication))
				using (new WaitCursor())
				{
					System.Version version;
					string warningString;
					if (!Versions.CheckRExecutableVersion(RPath, out warningString, out version))
					{
						PurifierGUISettings.PurifierApplication.DisplayWarningMessage(warningString);
						return;
					}
				}
			}

			if (PythonPath != PurifierApiEnvironment.PythonExecutablePath || RPath != PurifierApiEnvironment.RExecutablePath)
			{
				// Asks for confirmation only when a change leaves both paths blank. Any answer
				// other than Yes keeps the dialog open.
				if (string.IsNullOrWhiteSpace(PythonPath) && string.IsNullOrWhiteSpace(RPath))
				{
					if (GUIUtils.DisplayYesNoMessage(resources.Purifier.IDS_NO_REPORTING_LANGUAGES, true) != MessageBoxResult.Yes)
						return;
				}

			}

			// Setting DialogResult closes a window that was shown as a modal dialog and reports
			// true to the caller.
			DialogResult = true;
		}
	}
}
