/*
 * Keeps a peak's id, ion value and m/z together in one immutable tuple and exposes each through an
 * internal read-only property.
 */
using System;

namespace quasanix.purifier_api.legacy
{
	class PeakInfo
	{
		private Tuple<Int64, Int64, double> peakInfo_;

		internal PeakInfo(Int64 peakId, Int64 ion, double peakMz)
		{
			peakInfo_ = new Tuple<Int64, Int64, double>(peakId, ion, peakMz);
		}

		internal Int64 PeakId
		{
			get
			{
				return peakInfo_.Item1;
			}
		}

		internal Int64 Ion
		{
			get
			{
				return peakInfo_.Item2;
			}
		}

		internal double PeakMz
		{
			get
			{
				return peakInfo_.Item3;
			}
		}
	}
}
