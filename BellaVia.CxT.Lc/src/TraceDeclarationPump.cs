/*
 * Wraps a pump trace declaration, exposing its Pump number plus the common trace properties to COM
 * callers; Analysis picks it for declarations that implement ITraceDeclarationPump but not
 * ITraceDeclarationPumpSolvent.
 */
using System;
using System.Runtime.InteropServices;

namespace BellaVia.CxT.Lc
{
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true),Guid("928774D1-41C2-45a3-8C87-86EE12F1C732")]
	public class TraceDeclarationPump: ITraceDeclarationPump, ITraceDeclaration
	{
		#region private members
		private ITraceDeclarationPump m_TraceDeclPump;
		#endregion

		public TraceDeclarationPump(ITraceDeclarationPump traceDeclPump)
		{
			m_TraceDeclPump = traceDeclPump;
		}
		#region implementation of ITraceDeclarationPump
		public int Pump
		{
			get { return m_TraceDeclPump.Pump; }
		}
		#endregion

		#region implementation of ITraceDeclaration
		public string Description
		{
			// The common properties come through an as-cast to ITraceDeclaration; if the wrapped
			// object lacks that interface the cast gives null and the read throws
			// NullReferenceException.
			get { return (m_TraceDeclPump as ITraceDeclaration).Description; }
		}

		public double TimeOffset
		{
			get { return (m_TraceDeclPump as ITraceDeclaration).TimeOffset; }
		}

		public int TraceId
		{
			get { return (m_TraceDeclPump as ITraceDeclaration).TraceId; }
		}

		public TraceType Type
		{
			get { return (m_TraceDeclPump as ITraceDeclaration).Type; }
		}

		public Unit TraceUnit
		{
			get { return (m_TraceDeclPump as ITraceDeclaration).TraceUnit; }
		}
		public string Instrument
		{
			get { return (m_TraceDeclPump as ITraceDeclaration).Instrument; }
		}

		public string InstrumentId
		{
			get { return (m_TraceDeclPump as ITraceDeclaration).InstrumentId; }
		}
		#endregion
	}
}
