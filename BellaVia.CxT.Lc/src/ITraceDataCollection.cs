/*
 * A trace's data: its Times array and its Values array.
 */
using System;
using System.Runtime.InteropServices;

namespace BellaVia.CxT.Lc
{
	[ComVisible(true)]
	public interface ITraceDataCollection
	{
		double[] Times { get; }
		double[] Values { get; }
	}
}
