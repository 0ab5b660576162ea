/*
 * Trace declarations. The base interface describes one trace and its TraceId, the id
 * IAnalysis.GetTraceDataCollection takes. The derived interfaces add a column number, a pump
 * number and a solvent.
 */
using System;
using System.Runtime.InteropServices;

namespace BellaVia.CxT.Lc
{
	[ComVisible(true)]
	public interface ITraceDeclaration
	{
		string Description { get; }
		string Instrument { get; }
		string InstrumentId { get; }
		double TimeOffset { get; }
		int TraceId { get; }
		TraceType Type { get; }
		Unit TraceUnit { get; }
	}

	[ComVisible(true)]
	public interface ITraceDeclarationColumn: ITraceDeclaration
	{
		int Column { get; }
	}

	[ComVisible(true)]
	public interface ITraceDeclarationPump: ITraceDeclaration
	{
		int Pump { get; }
	}

	/// <summary>
	/// Extends the pump declaration, so it carries both Pump and Solvent.
	/// </summary>
	[ComVisible(true)]
	public interface ITraceDeclarationPumpSolvent: ITraceDeclarationPump
	{
		int Solvent { get; }
	}
}
