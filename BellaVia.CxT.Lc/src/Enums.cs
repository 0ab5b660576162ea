using System;
using System.Runtime.InteropServices;

namespace BellaVia.CxT.Lc
{
	/// <summary>
	/// Kind of a trace: recorded as measured, or calculated from measured data.
	/// </summary>
	[ComVisible(true)]
	public enum TraceType
	{
		RawDataTrace,
		CalculatedTrace
	}

	/// <summary>
	/// Unit of a trace or of a spectrum axis. U_MAXUNIT marks a value without a unit.
	/// </summary>
	[ComVisible(true)]
	public enum Unit
	{
		Seconds,
		U_NM,
		U_MAU,
		U_BAR,
		U_ML_MIN,
		U_VOLPERCENT,
		U_MAXUNIT
	}
}
