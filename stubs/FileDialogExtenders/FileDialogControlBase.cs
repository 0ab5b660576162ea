// Stand-in for FileDialogExtenders.FileDialogControlBase: a user control meant to be docked into the
// Windows open-file dialog. Here ShowDialog shows a plain OpenFileDialog set up from the FileDlg*
// properties (after OnPrepareMSDialog) and hands back the chosen file names; docking the control into
// the native dialog window is not rebuilt.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace FileDialogExtenders
{
	public enum AddonWindowLocation { Bottom, Right }

	public class FileDialogControlBase : UserControl
	{
		/// <summary>Wraps a native window handle so it can own a WinForms dialog.</summary>
		public class WindowWrapper : IWin32Window
		{
			readonly IntPtr handle_;
			public WindowWrapper(IntPtr handle) { handle_ = handle; }
			public IntPtr Handle { get { return handle_; } }
		}

		readonly OpenFileDialog dialog_ = new OpenFileDialog();

		public string FileDlgCaption { get; set; } = "Open";
		public string FileDlgFilter { get; set; } = "All files (*.*)|*.*";
		public int FileDlgFilterIndex { get; set; } = 1;
		public string FileDlgInitialDirectory { get; set; }
		public bool FileDlgShowHelp { get; set; }
		public AddonWindowLocation FileDlgStartLocation { get; set; } = AddonWindowLocation.Right;
		public string[] FileDlgFileNames { get; private set; } = new string[0];

		/// <summary>The dialog this control extends.</summary>
		[Browsable(false)]
		public FileDialog MSDialog { get { return dialog_; } }

		public event EventHandler HelpRequested;

		protected virtual void OnPrepareMSDialog()
		{
			dialog_.Title = FileDlgCaption;
			dialog_.Filter = FileDlgFilter;
			dialog_.FilterIndex = FileDlgFilterIndex;
			dialog_.InitialDirectory = FileDlgInitialDirectory;
			dialog_.ShowHelp = FileDlgShowHelp;
		}
		public virtual void OnFileNameChanged(IWin32Window sender, string fileName) { }
		public virtual void OnFolderNameChanged(IWin32Window sender, string folderName) { }

		public DialogResult ShowDialog() { return ShowDialog(null); }
		public DialogResult ShowDialog(IWin32Window owner)
		{
			OnPrepareMSDialog();
			dialog_.HelpRequest -= OnHelpRequest;
			dialog_.HelpRequest += OnHelpRequest;
			DialogResult result = owner != null ? dialog_.ShowDialog(owner) : dialog_.ShowDialog();
			if (result == DialogResult.OK)
			{
				FileDlgFileNames = dialog_.FileNames;
			}
			return result;
		}
		void OnHelpRequest(object sender, EventArgs e) { HelpRequested?.Invoke(this, e); }

		/// <summary>The file names selected in the dialog.</summary>
		protected IList<string> GetSelectedItems() { return new List<string>(dialog_.FileNames); }
		/// <summary>Puts a name into the dialog's file name box.</summary>
		protected void setSelectedFileText(string text) { dialog_.FileName = text; }
		/// <summary>Asks the dialog to close as if OK were pressed; the plain dialog shown here has no OK
		/// button the control can press, so the request has no effect.</summary>
		protected void ClickOKButton() { }

		protected override void Dispose(bool disposing)
		{
			if (disposing) dialog_.Dispose();
			base.Dispose(disposing);
		}
	}
}

namespace FileDlgExtenders
{
	/// <summary>Stand-in placeholder for the library's other namespace, which the desktop program only names in usings.</summary>
	public enum FolderViewMode { Default }
}
