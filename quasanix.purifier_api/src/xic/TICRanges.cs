using System;
using System.Collections.Generic;
using quasanix.msparser;
using System.Linq;
using System.Text;
using PurifierApiExtensionMethods;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Utils;
using mdroapi;

namespace quasanix.purifier_api.xic
{
    /// <summary>
    /// Holds the retention-time and scan ranges built from a peak list, and turns them into
    /// fixed-width display ranges through a survey-scan MultipleXIC.
    /// </summary>
    public class TICRanges
    {
        private MultipleXIC multipleXIC_;
        private List<string> rtRangesStr_;
        private List<Tuple<double, double>> rtRangesDbl_;
        private List<string> scanRangesStr_;
        private List<Tuple<Int32, Int32>> scanRangesInt_;

        /// <summary>
        /// default ctor
        /// </summary>
        public TICRanges()
        {
            // Created here so GetRanges has an object to use even before InitMultiXIC is called.
            multipleXIC_ = new MultipleXIC();
            rtRangesStr_ = new List<string>();
            rtRangesDbl_ = new List<Tuple<double, double>>();
            scanRangesInt_ = new List<Tuple<int, int>>();
            scanRangesStr_ = new List<string>();
        }

        /// <summary>
        /// allow MultipleXIC to initialise at any point
        /// </summary>
        /// <param name="dsc"></param>
        public void InitMultiXIC(IScanCollection3 dsc)
        {
            // Only recreates the object when it is missing; an existing one is re-initialised
            // below.
            if (multipleXIC_ == null)
            {
                multipleXIC_ = new MultipleXIC();
            }
            // Init must come before ChangeScanCollection so the collection is attached to a
            // survey-source XIC.
            multipleXIC_.Init(MultipleXIC.XICSource_e.survey);
            multipleXIC_.ChangeScanCollection(dsc, 1);
        }

        /// <summary>
        /// update the required rt ranges based on peaklist
        /// </summary>
        /// <param name="peaklist"></param>
        public void Init(PeakList peaklist)
        {
            try
            {
                rtRangesDbl_.Clear();
                rtRangesStr_.Clear();
                scanRangesInt_.Clear();
                scanRangesStr_.Clear();

                if (peaklist == null)
                {
                    return;
                }

                IScanCollection panoramaDataScansCollection = peaklist.MDROScans;

                if (panoramaDataScansCollection != null)
                {
                    List<Pair<int, int>> panoramaRanges = new List<Pair<int, int>>();
                    // The scan collection is indexed from 1, so the loop runs from 1 to Count
                    // inclusive.
                    for (int i = 1; i <= panoramaDataScansCollection.Count; ++i)
                    {
                        IScan scan = panoramaDataScansCollection[i];
                        int scanIndex = (scan as IScan5).Id;
                        double rt = scan[mdroUnits_e.mdroUnitsSeconds];

                        // A scan extends the last range when its id equals that range's end or the
                        // next id, so a new range starts at each gap in the ids.
                        // For example, ids 5,5,6,8 give 5-6 and 8-8.
                        if (panoramaRanges.Count > 0 && (panoramaRanges.Last().Item2 == scanIndex || panoramaRanges.Last().Item2 + 1 == scanIndex))
                        // These neglect peaklists with discontinuous ranges, as masses can cross sample conditions.  
                        {
                            panoramaRanges.Last().Item2 = scanIndex;
                        }
                        else
                        {
                            panoramaRanges.Add(new Pair<int, int>(scanIndex, scanIndex));
                        }
                    }

                    for (int i = 0; i < panoramaRanges.Count; i++)
                    {
                        Pair<int, int> range = panoramaRanges[i];

                        StringBuilder sbRTRange  = new StringBuilder();
                        StringBuilder sbScanRange = new StringBuilder();
                        // The start time is read with get_Scan and the end time with the indexer,
                        // both keyed on the stored scan id.
                        double rtStart = panoramaDataScansCollection.get_Scan(range.Item1)[mdroUnits_e.mdroUnitsSeconds];
                        double rtEnd = rtStart;
                        sbRTRange.AppendFormat("{0:G8}", rtStart);
                        sbScanRange.Append(range.Item1);
                        // A single-scan range gives a string with no dash, and its numeric end
                        // equals its start.
                        if (range.Item1 != range.Item2)
                        {
                            rtEnd = panoramaDataScansCollection[range.Item2][mdroUnits_e.mdroUnitsSeconds];
                            sbRTRange.AppendFormat("-{0:G8}", rtEnd);
                            sbScanRange.AppendFormat("-{0}", range.Item2);
                        }

                        // The four lists are filled together, so the same index refers to the same
                        // range in each.
                        rtRangesStr_.Add(sbRTRange.ToString());
                        rtRangesDbl_.Add(new Tuple<double, double>(rtStart, rtEnd));
                        scanRangesStr_.Add(sbScanRange.ToString());
                        scanRangesInt_.Add(new Tuple<int, int>(range.Item1, range.Item2));
                    }
                }
            }
            catch (Exception e)
            {
                // Every failure is rethrown as a purifier exception, so callers see a single
                // exception type.
                throw e.ToPurifierException();
            }
        }

        /// <summary>
        /// Returns a PurifierRanges set which represents the peaklist sections using the multiple xic object
        /// </summary>
        /// <param name="colour"></param>
        /// <returns></returns>
        public PurifierRanges GetRanges(RGB colour)
        {
            // The constructor always sets this field, so the check fails only if it has been
            // cleared somewhere else.
            if (multipleXIC_ == null)
            {
                throw ErrorCodes_e.ERR_FATAL.GenerateException("InitMultiXIC has not been called");
            }

            PurifierRanges XICRangeData = new PurifierRanges();

            // Zero means no width has been chosen yet, so the first range always sets it.
            double maxRange = 0;
            for (int i = 0; i < rtRangesDbl_.Count; ++i)
            {
                double start = rtRangesDbl_[i].Item1;
                double end = rtRangesDbl_[i].Item2;

                // A single-scan range has no width of its own, so MultipleXIC gives its end time.
                if (start == end)
                {
                    // if this is a single point section, get the end range from the multiple XIC object
                    end = multipleXIC_.CalcRTRange(start);
                }

                // take smallest width XIC range
                if (maxRange == 0 || end - start < maxRange)
                {
                    maxRange = end - start;
                }
            }

            // Each range keeps its own start but uses the shared width, so all bars come out the
            // same size.
            for (int i = 0; i < rtRangesDbl_.Count; ++i)
            {
                double start = rtRangesDbl_[i].Item1;
                XICRangeData.AddRange(start, start + maxRange, colour);
            }

            return XICRangeData;
        }
    }
}
