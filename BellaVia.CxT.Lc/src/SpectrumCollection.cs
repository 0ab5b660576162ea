/*
 * Wraps an ISpectrumCollection so that indexed reads return COM-visible Spectrum wrappers, while
 * the count and Dispose go to the inner collection.
 */
using System;
using System.Runtime.InteropServices;

namespace BellaVia.CxT.Lc
{
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true),Guid("6F440912-F495-4fcd-ABA4-C5F65F4D92B3")]
	public class SpectrumCollection: ISpectrumCollection, IDisposable
	{
		#region private members
		private ISpectrumCollection m_SpectrumCollection;
		#endregion

		#region public methods
		public SpectrumCollection(ISpectrumCollection spectrumCollection)
		{
			m_SpectrumCollection = spectrumCollection;
		}
		
		#endregion

		#region public properties

		public int NumberOfSpectra
		{
			get { return m_SpectrumCollection.NumberOfSpectra; }
		}

		public ISpectrum this[int i]
		{
			// Builds a new wrapper on every access, so two reads of one index give distinct
			// objects; range checking is left to the inner collection.
			get { return new BellaVia.CxT.Lc.Spectrum(m_SpectrumCollection[i]); }
		}
		#endregion

		#region Disposable Pattern
		public void Dispose()
		{
			((IDisposable)m_SpectrumCollection).Dispose();
		}
		#endregion
	}
}
