using System;
using System.Runtime.InteropServices;

namespace BellaVia.CxT.Lc
{
	[ComVisible(true)]
	public interface ISpectrum: IDisposable
	{
		double[] Intensity { get; }
		/// <summary>Time of the spectrum in seconds.</summary>
		double Time { get; }
	}
}
