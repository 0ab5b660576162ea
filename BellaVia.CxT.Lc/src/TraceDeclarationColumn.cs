/*
 * Wraps a column trace declaration so COM callers can read both its Column number and the common
 * trace properties; Analysis chooses this wrapper for declarations that implement
 * ITraceDeclarationColumn but neither pump interface.
 */
using System;
using System.Runtime.InteropServices;

namespace BellaVia.CxT.Lc
{
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true),Guid("0209A9E9-1DBB-4de4-832F-32DE0E266F39")]
	public class TraceDeclarationColumn: ITraceDeclarationColumn, ITraceDeclaration
	{
		#region private members
		private ITraceDeclarationColumn m_TraceDeclCol;
		#endregion

		public TraceDeclarationColumn(ITraceDeclarationColumn traceDeclCol)
		{
			m_TraceDeclCol = traceDeclCol;
		}
		public int Column
		{
			get { return m_TraceDeclCol.Column; }
		}

		#region Implementation of ITraceDeclaration
		public string Description
		{
			// Reaches the common properties through an as-cast to ITraceDeclaration, so the
			// wrapped object must also implement that interface, or the cast gives null and each
			// of these getters throws NullReferenceException.
			get { return (m_TraceDeclCol as ITraceDeclaration).Description; }
		}

		public double TimeOffset
		{
			get { return (m_TraceDeclCol as ITraceDeclaration).TimeOffset; }
		}

		public int TraceId
		{
			get { return (m_TraceDeclCol as ITraceDeclaration).TraceId; }
		}

		public TraceType Type
		{
			get { return (m_TraceDeclCol as ITraceDeclaration).Type; }
		}

		public Unit TraceUnit
		{
			get { return (m_TraceDeclCol as ITraceDeclaration).TraceUnit; }
		}
		public string Instrument
		{
			get { return (m_TraceDeclCol as ITraceDeclaration).Instrument; }
		}

		public string InstrumentId
		{
			get { return (m_TraceDeclCol as ITraceDeclaration).InstrumentId; }
		}
		#endregion
	}
}
