/*
 * Read-only COM-visible view over an ITraceDeclaration, which Analysis uses as the fallback for
 * declarations that are not column, pump or pump-solvent kinds; each property forwards to the
 * wrapped declaration.
 */
using System;
using System.Runtime.InteropServices;

namespace BellaVia.CxT.Lc
{
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true),Guid("A8CC7C69-B1A4-4801-B5F1-0F7E355585B2")]
	public class TraceDeclaration: ITraceDeclaration
	{
		#region private members
		/// <summary>
		/// Wrapped declaration, stored without a null check, so a null argument only fails when a
		/// property is first read.
		/// </summary>
		private ITraceDeclaration m_TraceDecl;
		#endregion

		public TraceDeclaration(ITraceDeclaration traceDecl)
		{
			m_TraceDecl = traceDecl;
		}
		#region Implementation of ITraceDeclaration
		public string Description
		{
			get { return m_TraceDecl.Description; }
		}

		public double TimeOffset
		{
			get { return m_TraceDecl.TimeOffset; }
		}

		public int TraceId
		{
			get { return m_TraceDecl.TraceId; }
		}

		public TraceType Type
		{
			get { return m_TraceDecl.Type; }
		}

		public Unit TraceUnit
		{
			get { return m_TraceDecl.TraceUnit; }
		}
		public string Instrument
		{
			get { return m_TraceDecl.Instrument; }
		}

		public string InstrumentId
		{
			get { return m_TraceDecl.InstrumentId; }
		}
		#endregion
	}
}
