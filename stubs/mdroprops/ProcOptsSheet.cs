// Stand-in for the mdroprops processing-options property sheet (a COM dialog of the raw-data engine).
// The sheet is a window of the engine and is not rebuilt: showing it accepts the options as they were
// handed in (1), as a user who confirms the sheet without changes.
namespace mdroprops
{
	public interface ProcOptsSheet
	{
		/// <summary>Shows the sheet for the options; returns 1 when the user accepted changes.</summary>
		int ShowStdModalDialogEx(string title, object opts);
	}

	public interface ISelectProcessingOptionsStandardModalDialogWindow : ProcOptsSheet { }

	public class ProcOptsSheetClass : ISelectProcessingOptionsStandardModalDialogWindow
	{
		public int ShowStdModalDialogEx(string title, object opts) { return 1; }
	}
}
