/*
 * Spectra of one collection: a count and an indexer, released through Dispose.
 */
using System;
using System.Runtime.InteropServices;

namespace BellaVia.CxT.Lc
{
	[ComVisible(true)]
	public interface ISpectrumCollection: IDisposable
	{
		int NumberOfSpectra { get; }
		ISpectrum this[int i] { get; }
	}
}
