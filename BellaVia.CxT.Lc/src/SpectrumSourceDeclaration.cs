/*
 * Exposes one spectrum source declaration to COM callers as a read-only view that forwards each
 * property to the wrapped declaration; Analysis builds one of these for each entry of the inner
 * declaration array.
 */
using System;
using System.Runtime.InteropServices;

namespace BellaVia.CxT.Lc
{
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true),Guid("9355A89E-F384-4fdd-8658-1502CA7D49EB")]
	public class SpectrumSourceDeclaration: ISpectrumSourceDeclaration
	{
		#region private member
		/// <summary>
		/// Wrapped declaration, stored without a null check, so a null argument only fails when a
		/// property is first read.
		/// </summary>
		private ISpectrumSourceDeclaration m_SpectrumSourceDecl;
		#endregion

		public SpectrumSourceDeclaration(ISpectrumSourceDeclaration spectrumSourceDecl)
		{
			m_SpectrumSourceDecl = spectrumSourceDecl;
		}

		#region Implementation of ISpectrumSourceDeclaration

		public double[] XAxis
		{
			get { return m_SpectrumSourceDecl.XAxis; }
		}

		public Unit XAxisUnit
		{
			// This value comes from the wrapped declaration, so XAxis values are reported
			// in the unit that the source holds.
			get { return m_SpectrumSourceDecl.XAxisUnit; }
		}

		public string Description
		{
			get { return m_SpectrumSourceDecl.Description; }
		}

		public string Instrument
		{
			get { return m_SpectrumSourceDecl.Instrument; }
		}

		public string InstrumentId
		{
			get { return m_SpectrumSourceDecl.InstrumentId; }
		}

		public int SpectrumCollectionId
		{
			get { return m_SpectrumSourceDecl.SpectrumCollectionId; }
		}

		public double TimeOffset
		{
			get { return m_SpectrumSourceDecl.TimeOffset; }
		}
		#endregion
	}
}
