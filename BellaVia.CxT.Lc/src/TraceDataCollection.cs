/*
 * Forwards Times and Values to the wrapped ITraceDataCollection, giving it a COM-visible class
 * with no generated class interface.
 */
using System;
using System.Runtime.InteropServices;

namespace BellaVia.CxT.Lc
{
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true)]
	public class TraceDataCollection: ITraceDataCollection
	{
		#region private members
		private ITraceDataCollection m_TraceDataCollection;
		#endregion

		/// <summary>
		/// The argument is not checked; a null value fails only at the first property read.
		/// </summary>
		public TraceDataCollection(ITraceDataCollection traceDataCollection)
		{
			m_TraceDataCollection = traceDataCollection;
		}

		#region Implementation of ITraceDataCollection
		public double[] Times
		{
			get { return m_TraceDataCollection.Times; }
		}

		public double[] Values
		{
			get { return m_TraceDataCollection.Values; }
		}
		#endregion
	}
}
