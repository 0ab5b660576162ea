/*
 * Classifies peak lists by scan type (MS or MS/MS), builds output file names from a peak list's
 * first and last scan ids, reads the ion polarity of a collection and collects precursor charges.
 * The collection checks walk indexes 1 through Count and hand each element to the single-list
 * checks, so a collection passes only when every list passes, and a non-null empty collection
 * passes both checks. CheckPeakListCollection instead reports whether at least one list of each
 * type is present.
 */
namespace quasanix.purifier_api.Rover
{
    using System.Collections.Generic;
    using System.Linq;
    using quasanix.purifier_api.resources;
    using mdroapi;

    public static class PurifierPeakHelper
    {
        /// <summary>
        /// A null list, or one with any other scan type, gives false. CheckPeakListMSMS applies the
        /// same rule with the MS/MS scan type.
        /// </summary>
        public static bool CheckPeakListMS(IPeakList2 peakList)
        {
            if (peakList != null && peakList.ScanType == mdroScanType_e.mdroScanTypeMS)
            {
                return true;
            }
            return false;
        }

        public static bool CheckPeakListMSMS(IPeakList2 peakList)
        {
            if (peakList != null && peakList.ScanType == mdroScanType_e.mdroScanTypeMSMS)
            {
                return true;
            }
            return false;
        }

        public static bool CheckPeakListColMS(IPeakListCollection2 peakListCol)
        {
            if (peakListCol != null)
            {
                for (int i = 1; i <= peakListCol.Count; i++)
                {
                    // The `as` cast yields null for an element that is not an IPeakList2, and the
                    // single-list check turns that into false.
                    if (!CheckPeakListMS(peakListCol[i] as IPeakList2))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        public static bool CheckPeakListColMSMS(IPeakListCollection2 peakListCol)
        {
            if (peakListCol != null)
            {
                for (int i = 1; i <= peakListCol.Count; i++)
                {
                    if (!CheckPeakListMSMS(peakListCol[i] as IPeakList2))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The collection must be non-null, because Count is read directly. With an empty
        /// collection both flags stay false.
        /// </summary>
        public static void CheckPeakListCollection(IPeakListCollection3 peakListCol, out bool msPresent, out bool msmsPresent)
        {
            msPresent = false;
            msmsPresent = false;
            for (int i = 1; i <= peakListCol.Count; i++)
            {
                IPeakList peakList = peakListCol[i];
                // Once a flag is true it is not recomputed, so a later list of the other type
                // cannot reset it. The loop stops as soon as both types have been seen.
                if (!msPresent)
                {
                    msPresent = CheckPeakListMS(peakList as IPeakList2);
                }
                if (!msmsPresent)
                {
                    msmsPresent = CheckPeakListMSMS(peakList as IPeakList2);
                }
                if (msPresent && msmsPresent)
                {
                    break;
                }
            }
        }

        public static string GetDTAName(IPeakList2 peakList, string prefix, int charge)
        {
            IScanCollection scans = peakList.Scans;
            int num = scans.Count;
            // The first scan is read at index 1 and the last at index Count. The file name uses
            // the first and last scan ids, in that order, followed by the charge.
            IScan fst = scans[1];
            IScan last = scans[num];
            return string.Format(PurifierRes.DTA_FILENAME_FORMAT, prefix, fst.Id, last.Id, charge);
        }

        /// <summary>
        /// Like GetDTAName, but the suffix takes the fourth format slot instead of the charge. The
        /// list needs at least one scan. With a single scan, the first and last ids are the same.
        /// </summary>
        public static string GetFileName(IPeakList2 peakList, string prefix, string suffix)
        {
            IScanCollection scans = peakList.Scans;
            int num = scans.Count;
            IScan fst = scans[1];
            IScan last = scans[num];
            return string.Format(PurifierRes.PEAKLIST_FILENAME_FORMAT, prefix, fst.Id, last.Id, suffix);
        }

        /// <summary>
        /// Only the list at index 1 decides the polarity. A null or empty collection gives Unknown.
        /// </summary>
        public static mdroIonPolarity_e GetPolarity(IPeakListCollection2 peakListCol)
        {
            mdroIonPolarity_e polarity = mdroIonPolarity_e.mdroIonPolarityUnknown;
            if (peakListCol != null && peakListCol.Count > 0)
            {
                polarity = (peakListCol[1] as IPeakList2).ScanType2.IonPolarity;
            }
            return polarity;
        }

        /// <summary>
        /// The charges come back as a dynamic value. Only an object[] is used, and only elements
        /// boxed as short are kept: {2, 3} as shorts gives [2, 3], and a value boxed as int is
        /// dropped. The result is never null, at worst empty.
        /// </summary>
        public static List<short> GetPrecursorCharges(IPeakList2 peakList)
        {
            List<short> list = new List<short>();
            dynamic list2 = peakList.PrecursorChargeList;
            if ((list2 != null) && (list2 is object[]))
            {
                object[] charges = list2 as object[];
                if (charges.Count() > 0)
                {
                    foreach (object obj2 in charges)
                    {
                        if (obj2 is short)
                        {
                            list.Add((short)obj2);
                        }
                    }
                }
            }
            return list;
        }
    }
}
