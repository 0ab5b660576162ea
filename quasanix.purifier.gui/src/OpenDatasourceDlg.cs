/*
 * Adds controls below a file-open dialog for choosing a data source. As the user moves between
 * files and folders, it loads each candidate's header in the background, shows the header fields
 * in a grid and the samples in a combo box, and can also offer a processing options file and a
 * project file to take settings from. The constructors pick the file type and filter, then set up
 * the grid and sample bindings, which need the settings already assigned. Each file-name change
 * cancels earlier loads through a token stored under a rising job id, so only the newest selection
 * fills the shared header_ object. For folder formats, reaching a valid folder presses OK.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using Alphaleonis.Win32.Filesystem;
using FileDialogExtenders;
using quasanix.msparser;
using quasanix.purifier_api;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Utils;
using quasanix.purifier.gui;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Utilities;
using PurifierApiExtensionMethods;
using Microsoft.Win32;
using DataGridView = System.Windows.Forms.DataGridView;
using DataGridViewCellStyle = System.Windows.Forms.DataGridViewCellStyle;
using DataGridViewTextBoxColumn = System.Windows.Forms.DataGridViewTextBoxColumn;
using Label = System.Windows.Forms.Label;
using MessageBox = System.Windows.Forms.MessageBox;
using Button = System.Windows.Forms.Button;
using IWin32Window = System.Windows.Forms.IWin32Window;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;

namespace quasanix.purifier.gui
{
    public class OpenDatasourceDlg : FileDialogControlBase
    {
        /// <summary>
        /// Header object that the grid and sample combo are bound to. Loads go into a temporary
        /// header first and are copied into this one on the UI thread.
        /// </summary>
        private PurifierDataSourceHeader header_;
        #region Private members

        /// <summary>
        /// Error code used when getDatasetHeader logs COM and general exceptions.
        /// </summary>
        private const int ExceptionErrorCode = 262148;

        private FileType fileType_;
        /// <summary>
        /// Cancellation sources for header loads still running, keyed by job id. Each
        /// OnFileNameChanged cancels every entry before it adds its own.
        /// </summary>
        private ConcurrentDictionary<int, CancellationTokenSource> cancellationTokens_;
        /// <summary>
        /// Next job id to hand out. It is read and incremented under lock_, so each file-name
        /// change gets its own id.
        /// </summary>
        private LockableValue<int> requestIndex_;

        /// <summary>
        /// True when the file type carries an MDRO data format. That sends header loads to a
        /// background task and lets sample changes reload the header.
        /// </summary>
        private bool isRawFile { get { return fileType_.MdroFormat.HasValue; } }
        /// <summary>
        /// Guards the cancel-all, id-assignment and register steps in OnFileNameChanged so that
        /// they run as one unit.
        /// </summary>
        private object lock_ = new object();
        private mdroapi.mdroDataSourceFormat_e dataFormat_;
        /// <summary>
        /// Item names captured at the last file-name change. GetSelectedFiles later joins them to
        /// the dialog's folder.
        /// </summary>
        private IList<string> selectedItems_;
        /// <summary>
        /// Last folder seen by OnFolderNameChanged, used to skip repeat notifications for the same
        /// folder.
        /// </summary>
        private string lastFolderNameChanged_;
        /// <summary>
        /// Project-file text box. It stays null when the format constructor is told to hide the
        /// project-file row.
        /// </summary>
        private TextBox tbRovFile_;
        /// <summary>
        /// Full paths of the options files, in the same order as the names shown in comboBox1.
        /// </summary>
        private List<string> optionsFiles_;
        private Microsoft.Win32.OpenFileDialog openFileDialog_;
        private System.ComponentModel.IContainer components;
        private ComboBox comboBox1;
        private Label label1;
        private ComboBox comboBox2;
        private DataGridView dataGridView1;
        #endregion

        #region Public properties
        public BindingSource DatasetHeader
        {
            get { return header_.BindingSource; }
        }

        public BindingSource DatasetSamples
        {
            get { return header_.Samples; }
        }

        /// <summary>
        /// Turns the zero-based combo index into a one-based sample number and treats "no
        /// selection" as the first sample. For example, -1 gives 1, 0 gives 1 and 2 gives 3.
        /// </summary>
        public int SelectedSampleIndex
        {
            get { return comboBox2.SelectedIndex < 0 ? 1 : comboBox2.SelectedIndex + 1; }
        }
        /// <summary>
        /// Looks up the full path that matches the combo's index in the parallel optionsFiles_
        /// list.
        /// </summary>
        public string SelectedProcessingFile
        {
            get { return optionsFiles_[comboBox1.SelectedIndex]; }
        }
        public bool Multiselect { get; private set; }

        public bool EnableSelectProcessingOptions
        {
            get { return comboBox1.Enabled;  }
            set { comboBox1.Enabled = value; }
        }

        /// <summary>
        /// Returns the trimmed project path, or an empty string when the project-file row was never
        /// created.
        /// </summary>
        public string SettingsRovFilePath
        {
            get { 
                if (tbRovFile_ != null)
                {
                    return tbRovFile_.Text.Trim();
                }
                return string.Empty;
            }
        }
        private PurifierGUISettings settings { get; set; }
        #endregion

        #region Construction

        /// <summary>
        /// Constructor with no format or pointer to a MascotDatasourceHeader, as the format is unknown, and it will always be a rov file.
        /// </summary>
        /// <param name="settings"></param>
        /// <param name="multiselect"></param>
        internal OpenDatasourceDlg(PurifierGUISettings settings, bool multiselect = false)
        {
            // Creates the designer controls, which must exist before the code below touches them.
            InitializeComponent();
            Multiselect = multiselect;
            this.settings = settings;
            // This constructor always uses the Rover file type and never sets a data format, so
            // isRawFile depends only on what that type carries.
            fileType_ = FileTypes.GetSupportedFileTypes().GetFileType(FileTypes.FileType_e.Rover);
            FileDlgCaption = fileType_.FileDialogTitle;

            header_ = new PurifierDataSourceHeader();
            // Appends this type's filter to the dialog's current filter. Filter indexes start at
            // 1, so 2 selects the second entry of the combined filter.
            FileDlgFilter += "|" + fileType_.FileFilter;
            FileDlgFilterIndex = 2;

            initialiseDataGridAndSamples();
            // No options list is built here, so the processing-option choice stays disabled.
            comboBox1.Enabled = false;
        }

        /// <summary>
        /// Constructor for the given data format.
        /// </summary>
        internal OpenDatasourceDlg(mdroapi.mdroDataSourceFormat_e format, PurifierGUISettings settings, bool multiselect = false, bool hideRovSelect=false)
        {
            InitializeComponent();
            // The project-file row is added first because it moves the designer controls to make
            // room for itself.
            if (hideRovSelect == false)
            {
                initialiseSelectSettingsRov();
            }
            Multiselect = multiselect;
            this.settings = settings;
            // Resolves the file type from the data format, so isRawFile reflects that format's
            // MDRO setting.
            fileType_ = FileTypes.GetSupportedFileTypes().GetMdroDataFormatFileType(format);

            header_ = new PurifierDataSourceHeader();
            dataFormat_ = format;
            FileDlgCaption = fileType_.FileDialogTitle;
            // Folder formats get no file filter, because the user picks a folder rather than a
            // file.
            if (!format.IsFileFolder())
            {
                FileDlgFilter += "|" + fileType_.FileFilter;
                FileDlgFilterIndex = 2;
            }
            initialiseDataGridAndSamples();

            // Options files registered for the format are preferred; the directory scan below is
            // only a fallback.
            string[] optFiles = dataFormat_.GetOptFiles();

            // If we can't get a valid options file list, get a list of all *.opt files in the configuration directory
            if (optFiles == null || optFiles.Length == 0)
            {
                optFiles = Directory.GetFiles(PurifierApiEnvironment.ProcessingOptionsFileDirectory, "*.opt");
            }

            string defaultFile = dataFormat_.GetDefaultOptFileName();
            List<string> lst = new List<string>();
            optionsFiles_ = new List<string>();

            // Builds two lists in step: file names for display and full paths for
            // SelectedProcessingFile. For example, "C:\cfg\a.opt" shows as "a.opt" at index 0, and
            // index 0 maps back to the full path.
            if (optFiles != null && optFiles.Length != 0)
            {
                foreach (string s in optFiles)
                {
                    lst.Add(Path.GetFileName(s));
                    optionsFiles_.Add(s);
                }
            }
            comboBox1.DataSource = lst;
            // The default is matched against the displayed file names, not the full paths.
            comboBox1.SelectedItem = defaultFile;

        }
        private void initialiseSelectSettingsRov()
        {
            
            // Suspends layout so that the moves and new controls below are laid out once, at
            // ResumeLayout.
            SuspendLayout();
            
            // move select processing options from default location
            label1.Location = new System.Drawing.Point(44, 5);
            comboBox1.Location = new System.Drawing.Point(172, 2);

            comboBox2.Location = new System.Drawing.Point(47, 90);
            dataGridView1.Location = new System.Drawing.Point(47, 121);

            Label takeFromLabel = new Label();
            takeFromLabel.Location = new System.Drawing.Point(44, 36);
            takeFromLabel.AutoSize = true;
            takeFromLabel.Text = Purifier.IDH_TAKE_SETTINGS_FROM;
            
            Controls.Add(takeFromLabel);

            tbRovFile_ = new TextBox();
            tbRovFile_.Location = new System.Drawing.Point(47, 57);
            tbRovFile_.Size = new System.Drawing.Size(369, 21);
            // Every edit, including the path set by the browse button, re-checks whether the
            // processing-option choice applies.
            tbRovFile_.TextChanged += TbRovFile__TextChanged;
            
            Controls.Add(tbRovFile_);

            Button browseButton = new Button();
            browseButton.Text = Purifier.IDS_BROWSE;
            browseButton.Size = new System.Drawing.Size(75,23);
            browseButton.Location = new System.Drawing.Point(426, 55);
            browseButton.Click += browseRov_Click;

            Controls.Add(browseButton);

            ResumeLayout();
        }

        private void TbRovFile__TextChanged(object sender, EventArgs e)
        {
            // An empty box or a path that does not exist keeps the option combo enabled. The
            // existence check comes first so that the project probe only sees real files.
            if (tbRovFile_.Text.IsNullOrWhiteSpace() || !File.Exists(tbRovFile_.Text))
            {
                comboBox1.Enabled = true;
                return;
            }

            // While the box names an existing project file, the processing-option choice is
            // disabled; any other existing file leaves it enabled.
            if (ProjectManager.IsProjectFile(tbRovFile_.Text))
            {
                comboBox1.Enabled = false;
            }
            else
            {
                comboBox1.Enabled = true;
            }
        }

        /// <summary>
        /// Gets a project file to use as a source of processing settings
        /// </summary>
        private async void browseRov_Click(object sender, EventArgs e)
        {
            // Layout is suspended for the whole browse flow and resumed after the try block.
            SuspendLayout();
                try 
                {
                    // The WPF open dialog is created once and reused on later clicks.
                    if (openFileDialog_ == null)
                    {
                        openFileDialog_ = new Microsoft.Win32.OpenFileDialog();
                        openFileDialog_.Filter = Purifier.TXT_DISTILLER_FILE_FILTER;
                    }
                    // The WPF ShowDialog returns a nullable bool, so only an explicit true counts
                    // as a chosen file.
                    var result = openFileDialog_.ShowDialog();
                    if (result == true)
                    {
                        var projectPath = openFileDialog_.FileName;
                        var eh = ErrorHandlerHelper.CreateErrorHandler();
                        // The error handler collects the reason a file was rejected, so that it
                        // can be reported in the else branch.
                        if (ProjectManager.IsProjectFile(projectPath, eh))
                        {
                            // The control is disabled while the project's format is read
                            // asynchronously, and the finally block turns it back on even when a
                            // check returns early.
                            Enabled = false;
                            try
                            {
                                using (new WaitCursor())
                                {
                                    var format = await PurifierDataSourceHeader.GetRovRawFileFormat(projectPath);
                                    // A null format means the project could not be read. A
                                    // different format is allowed only if the user confirms it.
                                    if (format == null || format != (int)dataFormat_)
                                    {
                                        // both projects should be of the same format.
                                        if (format != null)
                                        {
                                            // Shows both formats by name and returns without
                                            // taking the path unless the user answers OK.
                                            if (GUIUtils.DisplayOkCancelWarningMessage(string.Format(ErrorMessagesGUI.WRN_DIFFERENT_PROJECT_FORMAT, ((mdroapi.mdroDataSourceFormat_e)format.Value).GetDataFormatAsString(), dataFormat_.GetDataFormatAsString()), true) != MessageBoxResult.OK)
                                            {
                                                return;
                                            }
                                        }
                                        else
                                        {
                                            // An unreadable project is rejected with a warning,
                                            // and the text box keeps its old value.
                                            GUIUtils.DisplayWarningMessage(EnumerationExtensions.GetErrorString(ErrorCodes_e.WRN_CANT_READ, projectPath), true);
                                            return;
                                        }
                                    }
                                }
                            }
                            finally
                            {
                                Enabled = true;
                            }
                            // The path is stored only after the format checks pass. Setting the
                            // text fires TbRovFile__TextChanged, which disables the option combo.
                            tbRovFile_.Text = projectPath;
                        }
                        else
                        {
                            // A file that is not a project is reported only when the check
                            // recorded an error.
                            if (!eh.isValid())
                            {
                                PurifierGUISettings.PurifierApplication.ReportError(eh, true);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure in the flow is logged and then reported to the user, so it does
                    // not escape the async void handler.
                    PurifierApiEnvironment.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.PUFAPPL, PurifierApiEnvironment.IsLogExceptionStackTrace);
                    PurifierGUISettings.PurifierApplication.ReportException(ex, ms_loggingmonitor.Source_e.PUFAPPL);
                }
                ResumeLayout();
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Initialises the data grid and combo box for samples.
        /// </summary>
        private void initialiseDataGridAndSamples()
        {
            // Creates the cancellation map and job counter that OnFileNameChanged and
            // getDatasetHeader share.
            cancellationTokens_ = new ConcurrentDictionary<int, CancellationTokenSource>();
            requestIndex_ = new LockableValue<int>(0);

            // The dialog opens in the last folder used for this file type, when one was saved.
            if (!settings.GetLastSelectedPath(fileType_).IsNullOrWhiteSpace())
            {
                this.FileDlgInitialDirectory = settings.GetLastSelectedPath(fileType_);
            }
            // Columns are added by hand and bound to the header rows' DisplayField and Value
            // properties. Each column takes half the grid's designer width.
            dataGridView1.AutoGenerateColumns = false;
            dataGridView1.AutoSize = true;
            dataGridView1.DataSource = DatasetHeader;
            // With AutoSize on, limiting the maximum size to the current size lets the grid shrink
            // but never grow past its designer bounds.
            dataGridView1.MaximumSize = dataGridView1.Size;


            DataGridViewColumn column = new DataGridViewTextBoxColumn();
            column.DataPropertyName = "DisplayField";
            column.Name = Purifier.IDS_FIELD;
            column.Width = dataGridView1.Width/2;
            dataGridView1.Columns.Add(column);

            column = new DataGridViewTextBoxColumn();
            column.DataPropertyName = "Value";
            column.Name = Purifier.IDS_VALUE;
            column.Width = dataGridView1.Width / 2;
            dataGridView1.Columns.Add(column);

            // After each rebind, rows with empty values are hidden.
            dataGridView1.DataBindingComplete += dataGridView1_DataBindingComplete;

            // The sample combo is bound to the header's sample list, so clearing or copying the
            // header refreshes it.
            comboBox2.DataSource = DatasetSamples;
            comboBox2.SelectedIndexChanged += comboBox2_SelectedIndexChanged;
        }

        /// <summary>
        /// Action to be taken when the selected sample (in the combo box) changes.
        /// </summary>
        private void comboBox2_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Only raw formats reload the header per sample. For other types, a sample change does
            // nothing.
            if (isRawFile)
            {
                // The index is read before the update, because the update can rebind the sample
                // list.
                var oldIndex = comboBox2.SelectedIndex;

                // Sample numbers are one-based, so combo index 0 loads sample 1.
                header_.UpdateSelectedSample(comboBox2.SelectedIndex + 1, dataFormat_);
                var eh = header_.ErrorHandler;
                if (!eh.isValid())
                {
                    // An error while nothing was selected (index -1, as during a rebind) is
                    // cleared silently. An error for a real selection is shown to the user.
                    if (oldIndex == -1)
                    {
                        eh.clearAllErrors();
                    }
                    else
                    {
                        GUIUtils.ReportError(eh, true);
                    }
                }
                
            }

        }

        /// <summary>
        /// Action to be taken when databinding for the grid is complete.
        /// </summary>
        private void dataGridView1_DataBindingComplete(object sender, DataGridViewBindingCompleteEventArgs e)
        {
            foreach (DataGridViewRow row in dataGridView1.Rows)
            {
                // Cells[1] is the Value column. A null or blank value hides the row, and a filled
                // value makes a hidden row visible again.
                if (row.Cells[1].Value == null || row.Cells[1].Value.ToString().IsNullOrWhiteSpace())
                {
                    // The grid can refuse to hide the row at the binding's current position; that
                    // error is swallowed, and the row stays visible.
                    try
                    {
                        row.Visible = false; // stört beim data binding, deshalb so
                    }
                    catch (Exception)
                    {
                        
                    }
                }
                else
                {
                    if (!row.Visible)
                        row.Visible = true; 
                }
            }
        }

        /// <summary>
        /// Overridden version of the Show Dialog function, to set up the owner.
        /// </summary>
        /// <param name="owner"></param>
        /// <returns></returns>
        public new DialogResult ShowDialog(Window owner)
        {
           // Wraps the WPF window's handle as an IWin32Window so that the file dialog is modal to
           // it. The application stays marked busy until the dialog returns.
           using (new ApplicationBusyLock())
           {
               return base.ShowDialog(new WindowWrapper(new WindowInteropHelper(owner).Handle));
           }
        }
        #endregion

        /// <summary>
        /// Method overriding what is called prior to starting up the MSDialog...
        /// </summary>
        protected override void OnPrepareMSDialog()
        {
            // Raw folder formats turn off file-existence and name checks, so a folder path can be
            // accepted. The read-only box is hidden but checked.
            if (isRawFile && dataFormat_.IsFileFolder())
            {
                MSDialog.CheckFileExists = false;
                MSDialog.CheckPathExists = true;
                MSDialog.ValidateNames = false;
                (MSDialog as OpenFileDialog).ShowReadOnly = false;
                (MSDialog as OpenFileDialog).ReadOnlyChecked = true;
            }
            (MSDialog as OpenFileDialog).Multiselect = Multiselect;

            // The base preparation runs after these settings are applied.
            base.OnPrepareMSDialog();
        }

        /// <summary>
        /// Overridden version of the base method in FileDataControlBase
        /// </summary>
        public override async void OnFileNameChanged(IWin32Window sender, string fileName)
        {
            // override the default behaviour here.

            Cursor = Cursors.WaitCursor;

            CancellationTokenSource cts = null;
            int jobid = -1;
            // Cancels every load still running, then takes a fresh id and registers its token, all
            // under the lock. For example, the first change gets id 0 and the counter becomes 1. A
            // second change cancels job 0's token and gets id 1.
            lock (lock_)
            {
                foreach (var tokenSource in cancellationTokens_.Values)
                {
                    tokenSource.Cancel();
                }
                jobid = requestIndex_.Value;
                requestIndex_.Value++;
                cts = new CancellationTokenSource();
                cts.Token.ThrowIfCancellationRequested();
                cancellationTokens_.TryAdd(jobid, cts);
            }
            try
            {
                // The base handling runs first; the selected items are captured afterwards for
                // GetSelectedFiles.
                base.OnFileNameChanged(sender, fileName);
                selectedItems_ = GetSelectedItems();

                // Rover files load a header only when they look like a project. Any other file
                // clears the header.
                if (fileType_.FileFormat == FileTypes.FileType_e.Rover)
                {
                    if (isFileRovProject(fileName))
                    {
                        if (!(await getDatasetHeader(fileName, jobid)))
                        {
                            // If a newer change cancelled this job, this throws and the empty
                            // catch below skips the Clear, so a stale job cannot wipe the newer
                            // job's header.
                            cts.Token.ThrowIfCancellationRequested();
                            header_.Clear();
                        }
                    }
                    else
                    {
                        header_.Clear();
                    }
                }
                else
                {    // The folder is raw.
                    // For folder formats, only a single folder that exists, passes the format
                    // check and loads a header is passed to setSelectedFileText.
                    if (dataFormat_.IsFileFolder())
                    {
                      // When several items are selected under multiselect, the header is left
                      // empty rather than showing one of them.
                      if (!Multiselect || GetSelectedItems().Count <= 1)
                        {
                            if (Directory.Exists(fileName))
                            {
                                if (isDirectoryValid(fileName) && await getDatasetHeader(fileName, jobid))
                                {
                                    setSelectedFileText(fileName);
                                }
                                else
                                {
                                    // As above, a cancelled job throws here instead of clearing
                                    // the header.
                                    cts.Token.ThrowIfCancellationRequested();
                                    header_.Clear();
                                }
                            }
                            else
                            {
                                header_.Clear();
                            }
                        }
                        else
                        {
                            header_.Clear();
                        }
                    }
                    else
                    {
                        if (File.Exists(fileName)) // if raw file
                        {
                            // The format check runs before the load, and && skips the load for
                            // invalid files.
                            if (isFileValid(fileName) && await getDatasetHeader(fileName, jobid))
                            {
                                setSelectedFileText(fileName);
                            }
                            else
                            {
                                // Same cancellation guard: only a job that was not cancelled
                                // clears the header after a failed load.
                                cts.Token.ThrowIfCancellationRequested();
                                header_.Clear();
                            }
                       
                        }
                        else
                        {
                            header_.Clear();
                        }
                    }
                }
            
            }
            catch (OperationCanceledException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                // The cursor is restored on every path. Only this job's token is removed, so
                // tokens of newer jobs stay cancellable.
                Cursor = null;
                if (cts != null)
                {
                    // TryRemove overwrites cts with the removed source, or null if it was already
                    // gone, so the dispose below only runs on a source this call removed.
                    cancellationTokens_.TryRemove(jobid, out cts);
                }
                if (cts != null)
                {
                    cts.Dispose();
                }
            }
        }

        /// <summary>
        /// Overridden to handle folder selection for the MDRO format files
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="folderName"></param>
        public override void OnFolderNameChanged(IWin32Window sender, string folderName)
        {
            // Check to see if the names match. If they do skip 
            // this processing.
            if (lastFolderNameChanged_ == folderName)
                return;
            
            // Recorded before the checks, so repeated notifications for the same folder are
            // ignored even when it was not valid.
            lastFolderNameChanged_ = folderName;


            // Reaching a valid data folder in a folder format fills in the file name if it is
            // blank and then calls ClickOKButton. Any other folder gets the base handling.
            if (dataFormat_.IsFileFolder() && isDirectoryValid(folderName))
            {
                if (MSDialog.FileName.IsNullOrWhiteSpace())
                {
                    setSelectedFileText(folderName);
                }
                //Process directory name
                ClickOKButton();
            }
            else
            {
                base.OnFolderNameChanged(sender, folderName);
            }
        }

        /// <summary>
        /// Gets the selected files as an array of strings.
        /// 
        /// </summary>
        /// <returns></returns>
        public string[] GetSelectedFiles()
        {
            //to get the parent directory
            string parentDirectory = Directory.GetParent(MSDialog.FileName).FullName;
            var selectedItems = selectedItems_;
            string[] fileNames = new string[0];

            // No change notification yet means no captured items, and an empty array is returned.
            if (selectedItems != null)
            {
                fileNames = new string[selectedItems.Count];
                for (int count = 0; count < selectedItems.Count; count++)
                {
                    fileNames[count] = Path.Combine(parentDirectory, selectedItems[count]);
                }
            }
            return fileNames;
        }

        #region Async methods

        protected virtual bool isFileRovProject(string fileName)
        {
            // The extension test ignores case, and when it matches, the project-file probe is
            // skipped.
            return fileName.ToLower().EndsWith(".rov") || ProjectManager.IsProjectFile(fileName);
        }

        protected virtual void displayWarningMessage(string message)
        {
            // Blank messages are dropped, so a failed load with no error text shows no dialog.
            if (!message.IsNullOrWhiteSpace())
            {
                GUIUtils.DisplayWarningMessage(message, true);
            }
        }

        protected virtual bool isDirectoryValid(string directory)
        {
            bool isValid = false;
            // Blank paths are rejected. Any exception from the format check is turned into a
            // purifier exception, logged as critical, and counted as invalid.
            if (directory.IsNullOrWhiteSpace())
            {
                return false;
            }
            try
            {
                return dataFormat_.IsSelectedPathValid(directory);
            }
            catch (Exception exception)
            {
                var pae = exception.ToPurifierException();
                ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.CRITICAL, ms_loggingmonitor.Source_e.PUFAPPL, (int)pae.ErrorCode, pae.Message);
            }
            return isValid;
        }

        protected virtual bool isFileValid(string path)
        {
            bool isValid = false;
            // Same rule as isDirectoryValid: blank paths and exceptions both give false, and
            // exceptions are logged as critical.
            if (!path.IsNullOrWhiteSpace())
            {
                try
                {
                    isValid = dataFormat_.IsSelectedPathValid(path);
                }
                catch (Exception exception)
                {
                    var pae = exception.ToPurifierException();
                    ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.CRITICAL, ms_loggingmonitor.Source_e.PUFAPPL, (int)pae.ErrorCode, pae.Message);
                }
            }
            return isValid;
        }

        protected virtual async Task<bool> getDatasetHeader(string datafile, int jobid, int sample=1)
        {
            try
            {
                CancellationTokenSource cts = null;
                // Uses the token that OnFileNameChanged registered for this job. A missing entry
                // gets a fresh source that is never cancelled.
                cancellationTokens_.TryGetValue(jobid, out cts);
                if (cts == null)
                {
                    cts = new CancellationTokenSource();
                    cts.Token.ThrowIfCancellationRequested();
                }
                // The shared header is cleared on the UI thread before loading, so old fields
                // disappear even if this load fails.
                RunOnUIThread<bool>.RunActionOnUIThread(PurifierGUISettings.PurifierApplication, () => header_.Clear(), false);
                bool loaded = false;
                if (cts != null && cts.Token.IsCancellationRequested)
                {
                    return false;
                }
                // Loads into a separate header, so a failed or cancelled load never half-fills the
                // bound one.
                PurifierDataSourceHeader temp = new PurifierDataSourceHeader();
                if (isRawFile)
                {
                    // Raw formats load on a background task. If the token is already cancelled,
                    // the task does not start, and the await throws an OperationCanceledException
                    // that the catch below absorbs.
                    await Task.Factory.StartNew(() => 
                        {
                            try
                            {
                                using (new WaitCursor())
                                {
                                    loaded = isRawFile ? temp.Load(datafile, sample, dataFormat_, true) : temp.Load(datafile, true);
                                }
                            }
                            catch (OperationCanceledException)
                            {
                            }
                        }
                    , cts.Token);
                }
                else
                {
                    // Other types load on the calling thread.
                    using (new WaitCursor())
                    {
                        loaded = temp.Load(datafile, true);
                    }
                }
                // A cancellation that happened during the load stops before the bound header is
                // touched.
                if (cts != null && cts.Token.IsCancellationRequested)
                {
                    return false;
                }
                if (loaded)
                {
                    // The result is copied into the bound header on the UI thread, with grid
                    // layout suspended during the copy.
                    RunOnUIThread<bool>.RunActionOnUIThread(PurifierGUISettings.PurifierApplication, () =>
                        {
                            using (new WaitCursor())
                            {
                                dataGridView1.SuspendLayout();
                                header_.CopyFields(temp);
                                dataGridView1.ResumeLayout();
                            }
                        }, false);
                }
                // Checked once more so that a job cancelled during the copy still returns false.
                if (cts != null && cts.Token.IsCancellationRequested)
                {
                    return false;
                }
                if (!loaded)
                {
                    // Uses the bound header's errors when it has any, otherwise the temporary
                    // header's. The last error is logged as a warning and shown.
                    ErrorHandler eh = !header_.ErrorHandler.isValid() ? header_.ErrorHandler : temp.ErrorHandler;
                    ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.WARNING, ms_loggingmonitor.Source_e.PUFAPI, eh.getLastError(), eh.getLastErrorString());
                    displayWarningMessage(eh.getLastErrorString());
                }
                else
                {
                    return true;
                }
                temp = null;
                cts = null;
            }
            catch (COMException comException)
            {
                // COM failures log only their message, while other exceptions log the message and
                // the stack trace. Every exception path returns false.
                ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.CRITICAL, ms_loggingmonitor.Source_e.PUFAPPL, ExceptionErrorCode, comException.Message);
            }
            catch(OperationCanceledException)
            {
            }
            catch (Exception exception)
            {
                ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.CRITICAL, ms_loggingmonitor.Source_e.PUFAPPL, ExceptionErrorCode, exception.Message);
                ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.CRITICAL, ms_loggingmonitor.Source_e.PUFAPPL, ExceptionErrorCode, exception.StackTrace);
            }
            return false;
        }

        #endregion

        #region Component designer generated code

        /// <summary>
        /// Disposes the designer components and the bound header before the base cleanup.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                if (header_ != null)
                {
                    header_.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: two combos, a label and a read-only grid without add or delete. The
        /// minimum and maximum sizes equal the size, fixing the panel at 555×258 below the dialog.
        /// </summary>
        private void InitializeComponent()
        {
            this.comboBox1 = new ComboBox();
            this.label1 = new Label();
            this.comboBox2 = new ComboBox();
            this.dataGridView1 = new DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // comboBox1
            // 
            this.comboBox1.FormattingEnabled = true;
            this.comboBox1.Location = new System.Drawing.Point(172, 14);
            this.comboBox1.Name = "comboBox1";
            this.comboBox1.Size = new System.Drawing.Size(329, 21);
            this.comboBox1.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(44, 17);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(93, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Processing Option\r\n";
            // 
            // comboBox2
            // 
            this.comboBox2.FormattingEnabled = true;
            this.comboBox2.Location = new System.Drawing.Point(47, 45);
            this.comboBox2.Name = "comboBox2";
            this.comboBox2.Size = new System.Drawing.Size(454, 21);
            this.comboBox2.TabIndex = 2;
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Location = new System.Drawing.Point(47, 101);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.Size = new System.Drawing.Size(454, 130);
            this.dataGridView1.TabIndex = 3;
            // 
            // OpenDatasourceDlg
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.comboBox2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.comboBox1);
            this.FileDlgStartLocation = AddonWindowLocation.Bottom;
            this.MaximumSize = new System.Drawing.Size(555, 258);
            this.MinimumSize = new System.Drawing.Size(555, 258);
            this.Name = "OpenDatasourceDlg";
            this.Size = new System.Drawing.Size(555, 258);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
