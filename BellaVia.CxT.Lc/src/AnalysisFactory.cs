using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace BellaVia.CxT.Lc
{
	/// <summary>
	/// Opens an analysis from its .unt trace file (the .u2 spectra, sampleinfo.xml and *.hss are
	/// looked up beside it) and returns it in the Analysis wrapper. The reader implements the
	/// interfaces of this assembly, so it refers to this one and is loaded here by name; its
	/// assembly must lie beside this one.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true)]
	public class AnalysisFactory
	{
		private const string s_ReaderTypeName = "BellaVia.CxT.Lc.UntU2.Analysis, BellaVia.CxT.Lc.UntU2";

		public IAnalysis Open(string path)
		{
			Type readerType = Type.GetType(s_ReaderTypeName, true);
			try
			{
				return new Analysis((IAnalysis)Activator.CreateInstance(readerType, path));
			}
			catch (TargetInvocationException e)
			{
				// Hands on the reader's own error (for example a missing file) instead of the
				// reflection wrapper.
				ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				throw;
			}
		}
	}
}
