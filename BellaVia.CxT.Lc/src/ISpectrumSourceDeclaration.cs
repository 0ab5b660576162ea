/*
 * One spectrum source: x axis values and unit, instrument, time offset, and the id
 * GetSpectrumCollection opens.
 */
using System;
using System.Runtime.InteropServices;

namespace BellaVia.CxT.Lc
{
	[ComVisible(true)]
	public interface ISpectrumSourceDeclaration
	{
		double[] XAxis { get; }
		Unit XAxisUnit { get; }
		string Description { get; }
		string Instrument { get; }
		string InstrumentId { get; }
		int SpectrumCollectionId { get; }
		double TimeOffset { get; }
	}
}
