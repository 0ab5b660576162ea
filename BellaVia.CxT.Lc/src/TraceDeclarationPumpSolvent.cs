/*
 * Wraps a pump-solvent trace declaration, the most specific kind Analysis tests for, and presents
 * it to COM callers as all three declaration interfaces at once: Solvent is read directly, while
 * Pump and the common trace properties are read through casts of the same wrapped object.
 */
using System;
using System.Runtime.InteropServices;

namespace BellaVia.CxT.Lc
{
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true),Guid("742467DD-85E6-4fff-A692-144A8F5C2231")]
	public class TraceDeclarationPumpSolvent: ITraceDeclarationPumpSolvent, ITraceDeclarationPump, ITraceDeclaration
	{
		#region private members
		private ITraceDeclarationPumpSolvent m_TraceDeclPumpSolv;
		#endregion

		public TraceDeclarationPumpSolvent(ITraceDeclarationPumpSolvent traceDeclPumpSolv)
		{
			m_TraceDeclPumpSolv = traceDeclPumpSolv;
		} 
		public int Solvent
		{
			get { return m_TraceDeclPumpSolv.Solvent; }
		}

		#region Implementation of ITraceDeclarationPump
		public int Pump
		{
			// The as-cast requires the wrapped object to implement ITraceDeclarationPump as well,
			// otherwise it yields null and this getter throws NullReferenceException; the same
			// holds for ITraceDeclaration in the getters below.
			get { return (m_TraceDeclPumpSolv as ITraceDeclarationPump).Pump; }
		}
		#endregion

		#region Implementation of ITraceDeclaration
		public string Description
		{
			get { return (m_TraceDeclPumpSolv as ITraceDeclaration).Description; }
		}

		public double TimeOffset
		{
			get { return (m_TraceDeclPumpSolv as ITraceDeclaration).TimeOffset; }
		}

		public int TraceId
		{
			get { return (m_TraceDeclPumpSolv as ITraceDeclaration).TraceId; }
		}

		public TraceType Type
		{
			get { return (m_TraceDeclPumpSolv as ITraceDeclaration).Type; }
		}

		public Unit TraceUnit
		{
			get { return (m_TraceDeclPumpSolv as ITraceDeclaration).TraceUnit; }
		}
		public string Instrument
		{
			get { return (m_TraceDeclPumpSolv as ITraceDeclaration).Instrument; }
		}

		public string InstrumentId
		{
			get { return (m_TraceDeclPumpSolv as ITraceDeclaration).InstrumentId; }
		}
		#endregion
	}
}
