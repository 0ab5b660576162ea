using System;
using System.Runtime.InteropServices;

namespace BellaVia.CxT.Lc
{
	/// <summary>
	/// One opened analysis: its sample info, its traces and its spectrum collections.
	/// </summary>
	[ComVisible(true)]
	public interface IAnalysis: IDisposable
	{
		ISpectrumCollection GetSpectrumCollection(int spectrumCollectionId);
		ISpectrumSourceDeclaration[] GetSpectrumSourceDeclarations();
		ITraceDataCollection GetTraceDataCollection(int traceId);
		ITraceDeclaration[] GetTraceDeclarations();
		void Refresh();
		byte[] SampleInfo { get; }
		void Close();
	}
}
