using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using DevExpress.Xpf.Bars;
using DevExpress.Xpf.Core;

using quasanix.msparser;
using quasanix.purifier_api;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.settings;

using mdroapi;

using Microsoft.DwayneNeed.Shell;

using PurifierApiExtensionMethods;

using Path = Alphaleonis.Win32.Filesystem.Path;
using File = Alphaleonis.Win32.Filesystem.File;
using Directory = Alphaleonis.Win32.Filesystem.Directory;
using Screen = System.Windows.Forms.Screen;
using System.Drawing;

using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.Utilities;

namespace quasanix.purifier.gui.settings
{
	public class RecentFile : INotifyPropertyChanged
	{
		private static string section_ = @"Recent File List";
		private static string fileKeyName_ = @"File{0}";
		private static string procOptKeyName_ = @"ProcOpt{0}";

		private BarButtonItem menuItem_;
		private RecentFileList parentList_;

		public BarButtonItem Menu { get { return menuItem_; } }

		public FileTypes.FileType_e FileType { get; private set; }

		public int Sample { get; private set; }

		public string ProcessingOptions { get; private set; }

		public string FileName { get; private set; }

		public string DisplayText 
		{
			get
			{
				if (FileType != FileTypes.FileType_e.None)
				{
					// The leading underscore makes the 1-based position the menu access key. The
					// index comes from the parent list, so it changes whenever the list is
					// reordered.
					return string.Format(@"_{0} {1}", ParentList.IndexOf(this) + 1, getDisplayName());
				}
				else
				{
					return string.Empty;
				}

			}
		}

		public ImageSource Glyph 
		{
			get
			{
				if (FileType == FileTypes.FileType_e.Rover)
				{
                    return Properties.Resources.application.ToBitmap().ToBitmapSource();
                }
				else if (FileType.GetMdroFormat().HasValue)
				{
					return PurifierGUISettings.PurifierApplication.Tree16Images.GetWpfImage(MDROExtensionMethods.GetTree16IconIndex(FileType.GetMdroFormat().Value), System.Drawing.Color.White).Source;
				}
				else
				{
					// Entries with no recognised format get a fully transparent 2x2 glyph, so the
					// menu layout stays the same.
					return BitmapSource.Create(2,2,96,96, System.Windows.Media.PixelFormats.Indexed1, new BitmapPalette(new List<System.Windows.Media.Color>(){Colors.Transparent}), new byte[]{0,0,0,0}, 1);
				}

			}
		}

		public string ProcessingOptionsTT 
		{
			get
			{
				if (ProcessingOptions.IsNullOrWhiteSpace())
				{
					return string.Format(global::quasanix.purifier.gui.resources.Purifier.IDS_TT_PROC_OPTS, global::quasanix.purifier.gui.resources.Purifier.IDS_DEFAULT_EMBEDDED);
				}

				return string.Format(global::quasanix.purifier.gui.resources.Purifier.IDS_TT_PROC_OPTS, ProcessingOptions);
			}
		}

		public string FileNameTT
		{
			get
			{
				return string.Format(global::quasanix.purifier.gui.resources.Purifier.IDS_TT_FILE_PATH, FileName);
			}
		}

		public string FileTypeTT
		{
			get
			{
				if (FileType == FileTypes.FileType_e.Rover)
				{
					return string.Format(global::quasanix.purifier.gui.resources.Purifier.IDS_TT_FILE_TYPE, global::quasanix.purifier.gui.resources.Purifier.TXT_MASCOT_DISTILLER);
				}
				else if (FileType != FileTypes.FileType_e.None)
				{
                    // A data source collection is created and closed on every tooltip read, only
                    // to look up the format label.
                    DataSourceCollection dataSources = global::PurifierApiExtensionMethods.
                        PurifierApiExtensionMethods.
                        CreateMDRODataSourceCollection(quasanix.purifier_api.settings.MdroEnvironment.GetMdroEnvironment());
                    string format = dataSources.GetFormatLabel(FileType.GetMdroFormat().Value);
                    dataSources.CloseAll();
                    return string.Format(global::quasanix.purifier.gui.resources.Purifier.IDS_TT_FILE_TYPE, format);

                }

                return string.Empty;


			}
		}

		public Boolean Visibility
		{
			get
			{
				if (FileType == FileTypes.FileType_e.None)
				{
					return false;
				}

				return true;
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public RecentFile(int entry)
		{
			string fileName = RegistryHelper.ReadString(section_, GetFileNameKey(entry), @"");
			string optFile = RegistryHelper.ReadString(section_, GetOptFileKey(entry), @"");
			// Registry values are laid out as "<type>:<two-digit sample><path>", so the sample is
			// the two characters after the first colon and the path starts three characters after
			// it. For example "12:03C:\data\run.raw" gives type 12, sample 3 and path
			// "C:\data\run.raw". Strings shorter than five characters are treated as an empty
			// slot.
			if (fileName.Length >= 5)
			{
				int pos = fileName.IndexOf(':');
				FileType = (FileTypes.FileType_e)fileName.Substring(0, pos).ToInt(0);
				Sample = fileName.Substring(pos + 1, 2).ToInt(1);
				FileName = fileName.Substring(pos + 3);
			}
			else
			{
				FileType = FileTypes.FileType_e.None;
				FileName = string.Empty;
				Sample = 0;
			}
			ProcessingOptions = optFile;
		}

		public RecentFile(string file, FileTypes.FileType_e fileType, string optfile, int sample)
		{
			FileName = file;
			FileType = fileType;
			ProcessingOptions = optfile;
			Sample = sample;
		}

		public RecentFile(RecentFile source)
		{
			FileName = source.FileName;
			FileType = source.FileType;
			ProcessingOptions = source.ProcessingOptions;
			Sample = source.Sample;
		}

		internal bool AddMenuItem()
		{
			if (ParentList != null &&
				ParentList.Contains(this) && 
				PurifierGUISettings.PurifierApplication is PurifierMainWindow)
			{
                PurifierMainWindow window = (PurifierGUISettings.PurifierApplication as PurifierMainWindow);
                // Menu positions follow the list order, one slot per entry after the
                // dxBeforeRecentFiles_ marker. Entries are added at the front of the list one at a
                // time, so the new button goes in right after the marker.
                int menuIndex = window.dxFileMenu_.Items.IndexOf(window.dxBeforeRecentFiles_) + 1 + ParentList.IndexOf(this);


                BarButtonItem button = new BarButtonItem();

                button.SetBinding(DevExpress.Xpf.Bars.BarItem.GlyphProperty, new Binding(@"Glyph"){ Source = this});

                button.SuperTip = new SuperTip();
                SuperTipItem item = new SuperTipItem();
                item.SetBinding(SuperTipItem.ContentProperty, new Binding(@"ProcessingOptionsTT"){ Source = this, Mode = BindingMode.OneWay});
                button.SuperTip.Items.Add(item);

                item = new SuperTipItem();
                item.SetBinding(SuperTipItem.ContentProperty, new Binding(@"FileNameTT"){ Source = this, Mode = BindingMode.OneWay});
                button.SuperTip.Items.Add(item);

                item = new SuperTipItem();
                item.SetBinding(SuperTipItem.ContentProperty, new Binding(@"FileTypeTT"){ Source = this, Mode = BindingMode.OneWay});
                button.SuperTip.Items.Add(item);

                button.SetBinding(DevExpress.Xpf.Bars.BarItem.ContentProperty, new Binding(@"DisplayText") { Source = this});
                button.SetBinding(DevExpress.Xpf.Bars.BarItem.IsVisibleProperty, new Binding(@"Visibility") { Source = this});

                // Outside viewer mode every entry is enabled. In viewer mode only Rover entries,
                // which open existing projects, stay enabled.
                if (this.FileType != FileTypes.FileType_e.Rover)
                {
                    button.IsEnabled = !PurifierApiEnvironment.IsViewerMode;
                }

                // The click handler finds the entry by comparing the sender against Menu, so
                // menuItem_ must be set before the button is inserted.
                button.CommandParameter = this;
                menuItem_ = button;

                menuItem_.ItemClick += new ItemClickEventHandler(ParentList.MenuItem__ItemClick);

				window.dxFileMenu_.Items.Insert(menuIndex, button);
                return true;
			}

            return false;
		}

		internal void RaiseAllPropertiesChanged()
		{
			raisePropertyChanged(@"Glyph");
			raisePropertyChanged(@"ProcessingOptionsTT");
			raisePropertyChanged(@"FileNameTT");
			raisePropertyChanged(@"FileTypeTT");
			raisePropertyChanged(@"DisplayText");
			raisePropertyChanged(@"Visibility");
		}

		internal void RemoveMenuItem()
		{
			if (menuItem_ != null && PurifierGUISettings.PurifierApplication is PurifierMainWindow)
			{
				(PurifierGUISettings.PurifierApplication as PurifierMainWindow).dxFileMenu_.Items.Remove(menuItem_);

				// The SuperTip holds bindings to this entry. Clearing it along with menuItem_
				// drops those references once the button leaves the menu.
				menuItem_.SuperTip = null;
				menuItem_ = null;
			}
		}

		internal bool WriteToRegistry()
		{
			if(ParentList != null &&
				ParentList.Contains(this))
			{
				int index = ParentList.IndexOf(this) + 1;

				try
				{
					// The layout must match the parsing in the int constructor. The "{0,2:##}"
					// format pads the type to two characters and prints nothing for type 0, and
					// the sample always takes exactly two digits. A sample above 99 would write
					// three digits and shift the path on the next read.
					string fileName = string.Format(@"{0,2:##}:{1:D2}{2}", (int)FileType, Sample, FileName);
					RegistryHelper.WriteString(section_, GetFileNameKey(index), fileName);
					RegistryHelper.WriteString(section_, GetOptFileKey(index), !ProcessingOptions.IsNullOrWhiteSpace() ? ProcessingOptions : string.Empty);
					return true;
				}
				catch (Exception exception_)
				{
					PurifierApiInternalException creator_ = exception_.ToPurifierException();
					ms_loggingmonitor.getDefaultMonitor().LogException(exception_, ms_loggingmonitor.Source_e.Other, PurifierApiEnvironment.IsLogExceptionStackTrace);
					PurifierGUISettings.PurifierApplication.ReportException(creator_, ms_loggingmonitor.Source_e.Other);
				}
			}

			return false;
		}

		internal static string GetFileNameKey(int index)
		{
			return string.Format(fileKeyName_, index);
		}

		internal static string GetOptFileKey(int index)
		{
			return string.Format(procOptKeyName_, index);
		}

		internal static void DeleteFromRegistry(int index)
		{
			RegistryHelper.DeleteValue(section_, GetFileNameKey(index));
			RegistryHelper.DeleteValue(section_, GetOptFileKey(index));
		}

		/// <summary>
		/// When the file sits next to the active project file (or its default location), only the
		/// bare file name is shown. Otherwise the path is shortened to about 30 characters.
		/// Failures while checking are logged and fall back to the shortened path.
		/// </summary>
		string getDisplayName()
		{
			if (PurifierGUISettings.PurifierApplication.ActiveProjectDocument != null &&
                PurifierGUISettings.PurifierApplication.ActiveProjectDocument.ProjectManager.IsLoaded)
			{

				try
				{
                    string potentialDirectory = PurifierGUISettings.PurifierApplication.ActiveProjectDocument.ProjectManager.IsExistingProjectFile ? 
                              PurifierGUISettings.PurifierApplication.ActiveProjectDocument.ProjectManager.ProjectFilename :
                              PurifierGUISettings.PurifierApplication.ActiveProjectDocument.GetDefaultProjectFile();
					if (!potentialDirectory.IsNullOrWhiteSpace() &&
						File.Exists(Path.Combine(Directory.GetParent(potentialDirectory).FullName, Path.GetFileName(FileName))))
					{
						return Path.GetFileName(FileName);
					}
				}
				catch (Exception exception_)
				{
					ms_loggingmonitor.getDefaultMonitor().LogException(exception_, ms_loggingmonitor.Source_e.GUI, PurifierApiEnvironment.IsLogExceptionStackTrace);
				}
			}

			return FileName.EllipsisFilePath(30,'\\',true);
		}

		private void raisePropertyChanged(string propertyName)
		{
			if (!propertyName.IsNullOrWhiteSpace() && PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		internal RecentFileList ParentList
		{
			get 
			{ 
				return parentList_; 
			}
			// The click handler is moved with the entry, so a button raises clicks only on the
			// list that currently owns it.
			set
			{
				if(value != parentList_)
				{
					if (parentList_ != null && menuItem_ != null)
					{
                        menuItem_.ItemClick -= parentList_.MenuItem__ItemClick;
					}

                    parentList_ = value;

					if (parentList_ != null && menuItem_ != null)
					{
                        menuItem_.ItemClick += parentList_.MenuItem__ItemClick;
					}
				}
			}
		}

	}
	/// <summary>
	/// List of recent files for the popup menu
	/// </summary>
	public class RecentFileList : IEnumerable<RecentFile>
	{
		private List<RecentFile> recentFiles_;
		private int maxSize_;

		/// <summary>
		/// Constructor
		/// </summary>
		public RecentFileList(int size)
		{
			recentFiles_ = new List<RecentFile>(size);
			maxSize_ = size;
		}

		/// <summary>
		/// Reads the list from the windows registry
		/// </summary>
		public void ReadList()
		{
			// Slots are read from the highest index down to 1 and each is inserted at the front,
			// so slot 1 ends up first and the registry order is kept. Empty slots still become
			// entries, with type None, and stay in the list as hidden menu items.
			for(int x = maxSize_; x >= 1; x--)
			{
				Add(new RecentFile(x), false);
			}

			foreach (RecentFile file in recentFiles_)
			{
				file.RaiseAllPropertiesChanged();
			}
		}

		/// <summary>
		/// Writes the list to the windows registry
		/// </summary>
		public void WriteList()
		{
			int index = 0;

			foreach (RecentFile file in this)
			{
				// The first placeholder entry (sample 0, no name, type None) ends the write, so
				// only the leading run of real entries is stored. Placeholders from empty slots
				// are inserted last, which keeps them after the real entries.
				if (file.Sample == 0 &&
            		file.FileName.IsNullOrWhiteSpace() &&
            		file.FileType == FileTypes.FileType_e.None)
				{
					break;
				}

				// A write failure also stops the loop. Entries after the failure are then cleared
				// by the deletion pass below.
				if(!file.WriteToRegistry())
				{
					break;
				}

				++index;
			}

			// Slots after the last written entry are deleted so stale values do not reappear on
			// the next read. The upper bound is fixed at 9 and does not follow the list size given
			// to the constructor.
			if (index < 9)
			{
				for(int x = (index + 1); x <= 9; x++)
				{
					try
					{
						RecentFile.DeleteFromRegistry(x);
					}
					catch (Exception exception_)
					{
						PurifierApiEnvironment.LoggingMonitor.LogException(exception_, ms_loggingmonitor.Source_e.Other, PurifierApiEnvironment.IsLogExceptionStackTrace);
					}
				}
			}

		}

		/// <summary>
		/// Removes a specific RecentFile entry
		/// </summary>
        /// <param name="file">Entry to remove</param>
		public void Remove(RecentFile file)
		{
			if (recentFiles_.Contains(file))
			{
                file.RemoveMenuItem();
				recentFiles_.Remove(file);
			}

			foreach (RecentFile f in recentFiles_)
			{
				f.RaiseAllPropertiesChanged();
			}
		}

		/// <summary>
		/// Adds a new entry to the start of the list
		/// </summary>
		/// <param name="file">New entry to add</param>
		/// <param name="updateRegistry">If true, also add to windows registry</param>
		public void Add(RecentFile file, bool updateRegistry = false)
		{
            // Entries are the same only when file name, type, processing options and sample all
            // match. A repeat of an existing entry moves it to the front instead of adding a
            // duplicate.
            RecentFile existingMatch = findMatchingExistingEntry(file);
			if (existingMatch != null)
			{
				Remove(existingMatch);
			}

			recentFiles_.Insert(0, file);
            file.ParentList = this;

			//Keep the list the right size
			while (recentFiles_.Count > maxSize_)
			{
				recentFiles_.PopBack().RemoveMenuItem();
			}

			file.AddMenuItem();

			// Every entry must refresh, because inserting at the front changes the "_N" index
			// shown in each DisplayText.
			foreach (RecentFile recentFile in recentFiles_)
			{
				recentFile.RaiseAllPropertiesChanged();
			}

			if (updateRegistry)
			{
				WriteList();
			}
		}

		public bool IsFilePresent(RecentFile file)
		{
            return findMatchingExistingEntry(file) != null;
		}

        private RecentFile findMatchingExistingEntry(RecentFile file)
        {
            return recentFiles_.Where(f => f.FileName == file.FileName)
                               .Where(f => f.FileType == file.FileType)
                               .Where(f => f.ProcessingOptions == file.ProcessingOptions)
                               .Where(f => f.Sample == file.Sample).FirstOrDefault();
        }

        #region IEnumerable<RecentFile> Members

        public IEnumerator<RecentFile> GetEnumerator()
        {
            return recentFiles_.GetEnumerator();
        }

        #endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        #endregion

		internal void MenuItem__ItemClick(object sender, ItemClickEventArgs e)
		{
			if ((sender is BarButtonItem))
			{
				BarButtonItem menuItem = sender as BarButtonItem;

				RecentFile file = recentFiles_.Where(f => f.Menu == menuItem).FirstOrDefault();

				if (file != null)
				{
					string fileToOpen = file.FileName;

					// For data files, the processing options file is checked first. If it is
					// missing, an error is shown but the entry stays, because the data file itself
					// may still exist.
					if (file.FileType != FileTypes.FileType_e.Rover && file.FileType != FileTypes.FileType_e.None)
					{
						if (!file.ProcessingOptions.IsNullOrWhiteSpace() && !Alphaleonis.Win32.Filesystem.File.Exists(file.ProcessingOptions))
						{
							PurifierGUISettings.PurifierApplication.ReportError(EnumerationExtensions.GetErrorString(ErrorCodes_e.JerichoFilenameNotPresent, file.ProcessingOptions));
							return;
						}

						// A missing data file or folder removes the entry from the menu list. The
						// registry keeps it until the list is written again.
						if (!File.Exists(fileToOpen) && !Directory.Exists(fileToOpen))
						{
							PurifierGUISettings.PurifierApplication.ReportError(EnumerationExtensions.GetErrorString(ErrorCodes_e.RawFilenameNotPresent, fileToOpen));
							Remove(file);
							return;
						}

						NewProjectDefinition newProjectDefinition = new NewProjectDefinition();
						newProjectDefinition.ProcessingOptionsPath = file.ProcessingOptions;
						newProjectDefinition.XmlSchemaPath = PurifierGUISettings.PurifierApplication.XmlSchemaPath;
						newProjectDefinition.Add(purifier_api.Utils.IProjectManagerFactory.CreateRawFileDefinition(file.FileType.GetMdroFormat().Value, file.FileName, file.Sample));
						PurifierGUISettings.PurifierApplication.AddNewProject(newProjectDefinition);
					}
					else if (file.FileType == FileTypes.FileType_e.Rover)
					{
						if (!File.Exists(fileToOpen))
						{
							PurifierGUISettings.PurifierApplication.ReportError(EnumerationExtensions.GetErrorString(ErrorCodes_e.RawFilenameNotPresent, fileToOpen));
							Remove(file);
							return;
						}

						PurifierGUISettings.PurifierApplication.OpenExistingProject(fileToOpen);
					}
				}

			}
		}
	}

	public class ShowWindowSettings
	{
		public enum ShowWindow_e
		{
			/// <summary>
			/// Hides the window and activates another window.
			/// </summary>
			SW_HIDE = 0,

			/// <summary>
			/// Activates and displays a window. If the window is minimized or maximized, the system restores it to its original size and position.
			/// An application should specify this flag when displaying the window for the first time.
			/// </summary>
			SW_SHOWNORMAL = 1,

			/// <summary>
			/// Activates and displays a window. If the window is minimized or maximized, the system restores it to its original size and position.
			/// An application should specify this flag when displaying the window for the first time.
			/// </summary>
			SW_NORMAL = 1,

			/// <summary>
			/// Activates the window and displays it as a minimized window.
			/// </summary>
			SW_SHOWMINIMIZED = 2,

			/// <summary>
			/// Activates the window and displays it as a maximized window.
			/// </summary>
			SW_SHOWMAXIMIZED = 3,

			/// <summary>
			/// Activates the window and displays it as a maximized window.
			/// </summary>
			SW_MAXIMIZE = 3,

			/// <summary>
			/// Displays a window in its most recent size and position. This value is similar to the SW_SHOWNORMAL, except
			/// the window is not activated.
			/// </summary>
			SW_SHOWNOACTIVATE = 4,

			/// <summary>
			/// Activates the window and displays it in its current size and position.
			/// </summary>
			SW_SHOW = 5,

			/// <summary>
			/// Minimizes the specified window and activates the next top-level window in the Z order.
			/// </summary>
			SW_MINIMIZE = 6,

			/// <summary>
			/// Displays the window as a minimized window. This value is similar to the SW_SHOWMINIMIZED, except the
			/// window is not activated.
			/// </summary>
			SW_SHOWMINNOACTIVE = 7,

			/// <summary>
			/// Displays the window in its current size and position. This value is similar to the SW_SHOW, except the
			/// window is not activated.
			/// </summary>
			SW_SHOWNA = 8,

			/// <summary>
			/// Activates and displays the window. If the window is minimized or maximized, the system restores it to its original size and position.
			/// An application should specify this flag when restoring a minimized window.
			/// </summary>
			SW_RESTORE = 9,

			/// <summary>
			/// Sets the show state based on the SW_* value specified in the STARTUPINFO structure passed to the CreateProcess function by the program that started the application.
			/// </summary>
			SW_SHOWDEFAULT = 10,

			/// <summary>
			///  Minimizes a window, even if the thread that owns the window is not responding. This flag should only be used when minimizing windows
			///  from a different thread.
			/// </summary>
			SW_FORCEMINIMIZE = 11,
			SW_MAX = 11
		}

		/// <summary>
		/// Given the input application main window, set its user setting as read from the registry.
		/// </summary>
		/// <param name="application">Application whose main window has to be configured based on user settings</param>
		public static void InitialiseWindow(IPurifierGUIApplication application)
		{
			// Saved geometry is used only when a Left value exists. Otherwise the window keeps its
			// default placement.
			if (RegistryHelper.DoesKeyValueExist(@"MainFrame", @"Left"))
			{

				ShowWindow_e status = (ShowWindow_e)RegistryHelper.ReadInt(@"MainFrame", @"Status", 3);
				int left = RegistryHelper.ReadInt(@"MainFrame", @"Left", 0);
				int right = RegistryHelper.ReadInt(@"MainFrame", @"Right", 640);
				int top = RegistryHelper.ReadInt(@"MainFrame", @"Top", 0);
				int bottom = RegistryHelper.ReadInt(@"MainFrame", @"Bottom", 480);

                System.Drawing.Point topLeft = new System.Drawing.Point(left, top);
                // The window is placed only if its saved top-left corner lies on a screen that is
                // attached now. If not, the window is maximised instead so it does not open
                // off-screen.
                Screen mainFrameScreen = Screen.AllScreens.Where(s => s.Bounds.Contains(topLeft)).FirstOrDefault();

                if (mainFrameScreen != null)
                {
                    application.ApplicationMainWindow.Left = left;
                    application.ApplicationMainWindow.Width = right - left;
                    application.ApplicationMainWindow.Top = top;
                    application.ApplicationMainWindow.Height = bottom - top;
                }
                else 
                {
                    status = ShowWindow_e.SW_SHOWMAXIMIZED;
                }

                if (status == ShowWindow_e.SW_SHOWMAXIMIZED)
                {
                    // A window on the primary screen, or one already loaded, is maximised at once.
                    // In other cases maximising waits until Loaded, so the window is maximised on
                    // the monitor it was placed on.
                    if((mainFrameScreen != null && 
                        mainFrameScreen.Primary) ||
                        application.ApplicationMainWindow.IsLoaded)
						application.ApplicationMainWindow.WindowState = WindowState.Maximized;
                    else
                        application.ApplicationMainWindow.Loaded += doMaximised;
                }
			}
		}

        /// <summary>
        /// Unhooks itself so the maximise runs only once.
        /// </summary>
        private static void doMaximised(object sender, RoutedEventArgs e)
        {
            PurifierGUISettings.PurifierApplication.ApplicationMainWindow.WindowState = WindowState.Maximized;
            PurifierGUISettings.PurifierApplication.ApplicationMainWindow.Loaded -= doMaximised;
        }

		/// <summary>
		/// Writes the configuration of the given application into the registry.
		/// </summary>
		/// <param name="application">Appliaction whose window settings are to be saved.</param>
        public static void SaveWindowState(IPurifierGUIApplication application)
		{
            // Width and height are saved as right and bottom edges, matching how InitialiseWindow
            // reads them back. Values are cut to whole pixels. If the window is maximised, these
            // are the maximised bounds, not the restored ones.
            int left = (int)application.ApplicationMainWindow.Left;
            int right = (int)application.ApplicationMainWindow.Width + (int)application.ApplicationMainWindow.Left;
            int top = (int)application.ApplicationMainWindow.Top;
            int bottom = (int)application.ApplicationMainWindow.Height + (int)application.ApplicationMainWindow.Top;

			RegistryHelper.WriteString(@"MainFrame", @"Top", top.ToString());
			RegistryHelper.WriteString(@"MainFrame", @"Bottom", bottom.ToString());
			RegistryHelper.WriteString(@"MainFrame", @"Left", left.ToString());
			RegistryHelper.WriteString(@"MainFrame", @"Right", right.ToString());
            quasanix.purifier_api.settings.RegistryHelper.WriteString(@"MainFrame", @"Status", ((application.ApplicationMainWindow.WindowState == WindowState.Maximized) ? (int)ShowWindow_e.SW_SHOWMAXIMIZED : (int)ShowWindow_e.SW_SHOWNORMAL).ToString());
		}
	}
}
