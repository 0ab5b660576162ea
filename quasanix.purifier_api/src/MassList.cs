/*
 * Builds a mass-sorted index of a peak list's m/z or Mr values and answers mass lookups against
 * it. The constructor copies each peak's 1-based index and chosen mass into masses_ and sorts it
 * ascending. CheckMass uses a binary search to narrow the search to a window around the query's
 * tolerance range, while FindClosest scans every entry. Both charge-aware lookups share
 * haveFragmentChargeData_, so once reading a peak's charge fails, later calls on the same instance
 * stop filtering by charge.
 */
using System;
using mdroapi;
using System.Collections.Generic;

namespace quasanix.purifier_api
{
    public class MassList
    {
        private Rover.Tolerance tolerance_;
        private IPeakList2 peaks_;
        private List<Tuple<int, double>> masses_;
        /// <summary>
        /// Null until a charge-aware lookup reads a charge. It becomes true after a Charge read
        /// matched and false after one threw.
        /// </summary>
        private bool? haveFragmentChargeData_;

        public MassList(IPeakList2 peaks, Rover.Tolerance tol, MASSTYPE mt = MASSTYPE.eMoverZ)
        {
            peaks_ = peaks;
            tolerance_ = tol;

            if (peaks_ != null)
            {
                masses_ = new List<Tuple<int, double>>();
                // Peaks is indexed from 1. That index is kept as the peak ID that lookups return
                // and GetPeak accepts.
                for (int i = 1; i <= peaks_.Peaks.Count; ++i)
                {
                    IPeak peak = peaks_.Peaks[i];
                    try
                    {
                        if (mt == MASSTYPE.eMoverZ)
                        {
                            masses_.Add(new Tuple<int, double>(i, peak.MZRatio));
                        }
                        else
                        {
                            masses_.Add(new Tuple<int, double>(i, peak.Mr));
                        }
                    }
                    catch
                    {
                        // When a mass can't be read, only Mr mode recovers, by deriving Mr from
                        // m/z at charge 1. In m/z mode, or if that also fails, the peak is left
                        // out of masses_.
                        if (mt == MASSTYPE.eMr)
                        {
                            try
                            {
                                masses_.Add(new Tuple<int, double>(i, CalcMass.CalcRelMassFromMZ(peak.MZRatio, 1)));
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                // findLowerBound's binary search depends on this ascending order.
                masses_.Sort((x, y) => x.Item2 < y.Item2 ? -1 : x.Item2 > y.Item2 ? 1 : 0);
            }
        }

        public IPeak GetPeak(int peakID)
        {
            if (peaks_ != null)
            {
                return peaks_.Peaks[peakID];
            }
            return null;
        }

        /// <summary>
        /// Scans every entry, and a candidate replaces the best only when strictly closer, so on
        /// ties the lower mass wins. Candidates with a different charge are skipped without setting
        /// bestDelta. With no match, peakID is 0, delta is -1 and false is returned.
        /// </summary>
        public bool FindClosest(double mass, int charge, out int peakID, out double delta)
        {
            peakID = 0;
            delta = -1;

            if (peaks_ == null)
            {
                return false;
            }

            double bestDelta = -1;
            int bestPeak = -1;
            PeakCollection peaks = peaks_.Peaks;
            foreach (var item in masses_)
            {
                double tmp = Math.Abs(mass - item.Item2);
                if (bestDelta == -1 || tmp < bestDelta)
                {
                    IPeak p = peaks[item.Item1];
                    // Charge data is known to be unreadable, so distance alone decides.
                    if (haveFragmentChargeData_ != null && haveFragmentChargeData_ == false)
                    {
                        bestDelta = tmp;
                        bestPeak = item.Item1;
                        continue;
                    }
                    try
                    {
                        if (p.Charge == charge)
                        {
                            haveFragmentChargeData_ = true;
                            bestDelta = tmp;
                            bestPeak = item.Item1;
                        }
                    }
                    catch
                    {
                        haveFragmentChargeData_ = false;
                        bestDelta = tmp;
                        bestPeak = item.Item1;
                    }
                }
            }
            delta = bestDelta;
            peakID = bestPeak;

            if (peakID == -1)
            {
                peakID = 0;
            }

            return peakID > 0;
        }

        /// <summary>
        /// Returns the first entry in ascending mass order that passes the tolerance, not
        /// necessarily the closest. Delta is peak mass minus query, so it is positive when the peak
        /// is heavier.
        /// </summary>
        public bool CheckMass(double mass, out int? peakID, out double? delta)
        {
            peakID = null;
            delta = null;
            if (peaks_ == null)
            {
                return false;
            }

            int low, high;
            findBounds(mass, out low, out high);

            for (int i = low; i <= high; ++i)
            {
                if (tolerance_.Check(mass, masses_[i].Item2))
                {
                    delta = masses_[i].Item2 - mass;
                    peakID = masses_[i].Item1;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Works like the overload above, but an in-tolerance entry counts only when its charge
        /// equals charge. If charge data has proved unreadable, the charge is ignored.
        /// </summary>
        public bool CheckMass(double mass, int charge, out int? peakID, out double? delta)
        {
            peakID = null;
            delta = null;
            if (peaks_ == null)
            {
                return false;
            }

            int low, high;
            findBounds(mass, out low, out high);

            PeakCollection peaks = peaks_.Peaks;
            for (int i = low; i <= high; ++i)
            {
                if (tolerance_.Check(mass, masses_[i].Item2))
                {
                    IPeak p = peaks[masses_[i].Item1];
                    if (haveFragmentChargeData_ != null && haveFragmentChargeData_ == false)
                    {
                        delta = masses_[i].Item2 - mass;
                        peakID = masses_[i].Item1;
                        return true;
                    }
                    try
                    {
                        if (p.Charge == charge)
                        {
                            haveFragmentChargeData_ = true;
                            delta = masses_[i].Item2 - mass;
                            peakID = masses_[i].Item1;
                            return true;
                        }
                    }
                    catch
                    {
                        haveFragmentChargeData_ = false;
                        delta = masses_[i].Item2 - mass;
                        peakID = masses_[i].Item1;
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Widens the binary-search result by one index on each side, and Check then decides the
        /// real matches. For example, with masses 100, 200, 300, 400, Min 190 and Max 210,
        /// findLowerBound gives 1 and 2, so the window is 0..3. With no masses the window ends as
        /// 0..-1, so no loop runs.
        /// </summary>
        private void findBounds(double mass, out int lower, out int upper)
        {
            double min = tolerance_.Min(mass);
            double max = tolerance_.Max(mass);
            lower = findLowerBound(min);
            if (lower > 0)
            {
                --lower;
            }
            upper = findLowerBound(max);
            if (upper < masses_.Count - 1)
            {
                ++upper;
            }

            if (lower < 0) lower = 0;
            // findLowerBound returns Count when every mass is below max.
            if (upper >= masses_.Count) upper = masses_.Count - 1;
        }

        /// <summary>
        /// Returns the first index whose mass is at least value, or Count if there is none, with
        /// count as the exclusive upper end. For example, with masses 100, 200, 300 and value 250,
        /// mid 1 (200) moves first to 2, then mid 2 (300) sets count to 2, so 2 is returned.
        /// </summary>
        private int findLowerBound(double value)
        {
            int first = 0;
            int count = masses_.Count;
            while (count > first)
            {
                int mid = (first + count) / 2;
                if (masses_[mid].Item2.CompareTo(value) >= 0)
                {
                    count = mid;
                }
                else
                {
                    first = mid + 1;
                }
            }

            return count;
        }

        /// <summary>
        /// Chooses which peak value the constructor stores for each peak.
        /// </summary>
        public enum MASSTYPE
        {
            eMoverZ,
            eMr,
            // Fragment peak masses are m/z values.
            MONOISOTOPIC = eMoverZ
        }
    }
}
