/*
 * Wraps an ISpectrum for COM callers, forwarding Intensity and Time reads and passing Dispose
 * through.
 */
using System;
using System.Runtime.InteropServices;

namespace BellaVia.CxT.Lc
{
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true),Guid("B0CCC3B6-53DF-44fc-AFF7-F49EE09F1C3D")]
	public class Spectrum: ISpectrum, IDisposable
	{
		#region private members
		private ISpectrum m_Spectrum;
		#endregion

		#region public methods
		public Spectrum(ISpectrum spectrum)
		{
			m_Spectrum = spectrum;
		}

		#endregion

		#region public properties

		public double[] Intensity
		{
			get { return m_Spectrum.Intensity; }
		}

		public double Time
		{
			get { return m_Spectrum.Time;  }
		}

		#endregion

		#region Disposable Pattern
		/// <summary>
		/// Casts the inner spectrum to IDisposable, so an inner object without that interface makes
		/// this throw InvalidCastException.
		/// </summary>
		public void Dispose()
		{
			((IDisposable)m_Spectrum).Dispose();
		}
		#endregion
	}
}
