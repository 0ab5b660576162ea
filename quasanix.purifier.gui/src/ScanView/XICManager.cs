/*
 * Keeps the XICs of one document and tracks which of them hold a pane in the document's TICView,
 * refreshing that view when XICs are added, shown, hidden, deleted or cleared. allXICs_ holds
 * every XIC in insertion order, and displayedXics_ maps the shown subset to the pane index that
 * TICView.AddXIC returned. A XIC is recorded only after the view has given it a pane.
 * TimeAlignXICs rewrites the first coordinate of each point and range in place and resets each
 * ShiftValue. RefreshAndAlignXICs picks the reference XIC for that alignment from the active
 * project and then re-adds the displayed XICs to the view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.xic;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Lib;
using quasanix.msparser;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.ScanView
{
    /// <summary>
    /// Implementing IEnumerable lets the LINQ calls in this class (Where, Count, FirstOrDefault)
    /// run directly over allXICs_ through GetEnumerator.
    /// </summary>
    public class XICManager : IEnumerable<XIC>
    {
        /// <summary>
        /// Backing field for IsAlignMode, starting as true; the setter stores only a changed value
        /// and nothing else happens on a change.
        /// </summary>
        private bool align_ = true;
        // list of all XICs
        List<XIC> allXICs_;
        // xics currently displayed
        private Dictionary<XIC, int> displayedXics_;
        // back reference to the document, so we can refresh the UI
        private GUIProjectDocument document_;
        /// <summary>
        /// Only AddXIC and AddXICs lock on this, so two concurrent adds of the same XIC cannot both
        /// pass the Contains check.
        /// </summary>
        private object addLock_ = new object();
        public bool IsAlignMode
        {
            get { return align_; }
            set
            {
                if (align_ != value)
                {
                    align_ = value;
                }
            }
        }

        public bool IsQuantitationXICs
        {
            get
            {
                // True as soon as one XIC has the Quantitation type; an empty manager gives false.
                return this.Where(xic => xic.XICType == XIC.XICType_e.Quantitation).Count() > 0;
            }
        }

        public bool IsAlignmentRequired
        {
            get
            {
                // Looks only at the first point of each XIC, compares its two integer outputs and
                // stops at the first XIC where they differ; XICs with no points are skipped, so no
                // XICs, or only empty ones, give false.
                bool alignmentRequired = false;
                foreach (XIC xic in this)
                {
                    if (xic.Count > 0)
                    {
                        xic.GetPoint(0, out _, out _, out int file, out int shiftedfile);
                        alignmentRequired |= (file != shiftedfile);
                        if (alignmentRequired) break;
                    }
                }
                return alignmentRequired;
            }
        }

        public XICManager(GUIProjectDocument document)
        {
            document_ = document;
            displayedXics_ = new Dictionary<XIC, int>();
            allXICs_ = new List<XIC>();
        }

        public bool IsXICPanel(int pane)
        {
            // Scans the dictionary values, so this is linear in the number of displayed XICs.
            return displayedXics_.ContainsValue(pane);
        }

        public XIC GetXICForPane(int pane)
        {
            if (displayedXics_.ContainsValue(pane))
            {
                // Several XICs can map to one pane index, so this returns the first key found for
                // it; when no XIC is shown in that pane the result is null.
                var xics = displayedXics_.GetKeysForValue(pane);
                if (xics != null)
                    return xics.FirstOrDefault();
            }
            return null;
        }

        public int Count
        {
            get
            {
                if (allXICs_ != null)
                    return allXICs_.Count;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Can be lower than Count, because HideXIC removes a XIC only from the displayed map and
        /// keeps it in allXICs_.
        /// </summary>
        public int VisibleXICCount
        {
            get
            {
                if (displayedXics_ != null)
                    return displayedXics_.Count;
                else
                    return 0;
            }
        }

        public void Clear()
        {
            // Whether anything was shown is read before clearing, because afterwards the count is
            // always zero; the view is redrawn only if panes actually went away and the document
            // is still open.
            bool refreshView = displayedXics_.Count > 0;
            allXICs_.Clear();
            displayedXics_.Clear();
            if (refreshView)
            {
                if (document_ != null
                    && !document_.IsClosed && !document_.IsClosing)
                {
                    document_.TICView.RefreshView();
                }
            }
        }

        public bool AddXIC(XIC xic)
        {
            lock (addLock_)
            {
                // A XIC already held is rejected with false and the view is not touched.
                if (!allXICs_.Contains(xic))
                {
                    // create the XIC view for this
                    int pane = document_.TICView.AddXIC(xic);
                    // A pane of -1 means the view did not create one; the XIC is then not recorded
                    // anywhere and the method returns false.
                    if (pane != -1)
                    {
                        bool updated = addXIC(pane, xic);
                        if (updated)
                            // refresh UI
                            document_.TICView.RefreshView();
                        return updated;
                    }
                }
                return false;
            }
        }

        public void AddXICs(params XIC[] xics)
        {
            lock (addLock_)
            {
                // updated ends up describing only the last new XIC in the array. With [a, b],
                // where a gets pane 2 and b gets -1, a is recorded but no refresh happens. With an
                // empty array, or one holding only known XICs, updated stays true and the view is
                // refreshed.
                bool updated = true;
                foreach (var xic in xics)
                {
                    if (!allXICs_.Contains(xic))
                    {
                        // create the XIC view for this
                        int pane = document_.TICView.AddXIC(xic);
                        updated = pane != -1;
                        if (updated)
                            updated = addXIC(pane, xic);
                    }
                }
                if (updated)
                    // refresh UI
                    document_.TICView.RefreshView();
            }
        }

        /// <summary>
        /// Do a time align of the provided XICs
        /// </summary>
        /// <param name="xics">List of XICs to time align</param>
        /// <param name="referenceIndex">XIC to time align all the other XIC with</param>
        public void TimeAlignXICs(XIC[] xics, int referenceIndex)
        {
            // Ensure the xics exist in the list
            if (referenceIndex >= 0 && referenceIndex < xics.Length)
            {
                bool dearraySpending = true;

                // The branch choice reads the quantitation method of the search in the
                // application's active project manager, not the one on document_.
                bool isLFQWithFractions = PurifierGUISettings.PurifierApplication.ActiveProjectManager.LoadedSearch.QuantitationMethod.IsMethodLFQWithFractions() && dearraySpending;

                if (isLFQWithFractions)
                {
                    // In both branches nothing changes unless the reference XIC carries a nonzero
                    // ShiftValue.
                    if (xics[referenceIndex].ShiftValue.HasValue && xics[referenceIndex].ShiftValue.Value != 0)
                    {
                        // Snapshot of the old shifts, taken before any ShiftValue is reassigned; a
                        // null shift counts as 0.
                        double[] xicShiftValues2 = new double[xics.Length];
                        for (int i = 0; i < xics.Length; i++)
                        {
                            if (xics[i].ShiftValue.HasValue)
                                xicShiftValues2[i] = xics[i].ShiftValue.Value;
                            else
                                xicShiftValues2[i] = 0;
                        }

                        // First pass: removes each XIC's old shift from its points and ranges. For
                        // example, with shift 1.5, a point at 10.0 becomes 8.5. Every point of a
                        // XIC moves by the same amount, so their relative order is kept while
                        // SuspendSorting is on.
                        for (int i = 0; i < xics.Length; i++)
                        {
                            xics[i].SuspendSorting = true;

                            for (int j = 0; j < xics[i].Count; j++)
                            {
                                xics[i].GetPoint(j, out double v1, out double v2, out int v3, out int v4);
                                v1 -= xicShiftValues2[i];
                                xics[i].SetPoint(j, v1, v2, v3, v4);
                            }

                            if (xics[i].Ranges != null)
                            {
                                // The ranges are read into a new list and then re-added after
                                // Clear, because the collection is changed only through Clear and
                                // AddRange.
                                List<PurifierRange> purifierRanges = new List<PurifierRange>();
                                for (int j = 0; j < xics[i].Ranges.Count; j++)
                                {
                                    PurifierRange v = null;
                                    if (xics[i].Ranges.GetRange(j, out v))
                                    {
                                        double v3 = v.Start - xicShiftValues2[i];
                                        double v4 = v.End - xicShiftValues2[i];
                                        purifierRanges.Add(new PurifierRange(v3, v4, v.Colour));
                                    }
                                }
                                xics[i].Ranges.Clear();
                                foreach (PurifierRange arg in purifierRanges)
                                {
                                    xics[i].Ranges.AddRange(arg.Start, arg.End, arg.Colour);
                                }
                            }

                            xics[i].SuspendSorting = false;
                        }

                        // calculate the centroid of the reference, which will be used for all shifts
                        double? refCentroid = xics[referenceIndex].Centroid();

                        for (int i = 0; i < xics.Length; i++)
                        {
                            if (i == referenceIndex)
                                // Set ShiftValue of reference XIC to 0
                                // so the XIC space / extreme values can be calculated.
                                xics[i].ShiftValue = 0;
                            else
                            {
                                // get this's centroid
                                double? centroid = xics[i].Centroid();
                                if (centroid != null && refCentroid != null)
                                {
                                    // xic align shift
                                    xics[i].ShiftValue = refCentroid.Value - centroid.Value;
                                }
                                else
                                {
                                    xics[i].ShiftValue = 0;
                                }

                                // now shift all the points in the XIC
                                if (xics[i].ShiftValue != null && xics[i].ShiftValue != 0)
                                {
                                    xics[i].SuspendSorting = true;
                                    for (int j = 0; j < xics[i].Count; j++)
                                    {
                                        xics[i].GetPoint(j, out double v1, out double v2, out int v3, out int v4);
                                        v1 += (double)xics[i].ShiftValue;
                                        xics[i].SetPoint(j, v1, v2, v3, v4);
                                    }
                                    xics[i].SuspendSorting = false;
                                }
                            }

                            // The ranges are rebuilt from OriginalRanges plus the new shift,
                            // replacing the ranges unshifted above. ShiftValue was set for every
                            // XIC earlier in this loop, so the casts to double cannot meet null
                            // here.
                            if (xics[i].OriginalRanges != null)
                            {
                                xics[i].Ranges.Clear();
                                for (int j = 0; j < xics[i].OriginalRanges.Count; j++)
                                {
                                    PurifierRange range = null;
                                    if (xics[i].OriginalRanges.GetRange(j, out range))
                                        xics[i].Ranges.AddRange(range.Start + (double)xics[i].ShiftValue, range.End + (double)xics[i].ShiftValue, range.Colour);
                                }
                            }
                        }

                    }
                }
                else
                {
                    if (xics[referenceIndex].ShiftValue.HasValue && xics[referenceIndex].ShiftValue.Value != 0)
                    {
                        // Picks the first XIC in array order whose shift is null or zero. Because
                        // the reference's shift is nonzero here, the pick is never the reference.
                        XIC ionInjection = xics.Where(x => ((x.ShiftValue != null) && (x.ShiftValue.Value == 0))
                                                                     || (x.ShiftValue == null)).FirstOrDefault();

                        double[] xicShiftValues2 = new double[xics.Length];
                        for (int i = 0; i < xics.Length; i++)
                        {
                            if (xics[i].ShiftValue.HasValue)
                                xicShiftValues2[i] = xics[i].ShiftValue.Value;
                            else
                                xicShiftValues2[i] = 0;
                        }


                        if (ionInjection is XIC)
                        {
                            // ionInjection takes the negated old reference shift, the reference's
                            // shift becomes null, and every other XIC adds ionInjection's new
                            // shift to its own. For example, with a reference at 2, ionInjection
                            // at 0 and another XIC at 3, the result is null, -2 and 1.
                            ionInjection.ShiftValue = -xics[referenceIndex].ShiftValue;
                            xics[referenceIndex].ShiftValue = null;


                            for (int i = 0; i < xics.Length; i++)
                            {
                                if (i != referenceIndex && xics[i] != ionInjection)
                                {
                                    double shiftValue = xics[i].ShiftValue == null ? 0 : xics[i].ShiftValue.Value;
                                    shiftValue += ionInjection.ShiftValue == null ? 0 : ionInjection.ShiftValue.Value;
                                    xics[i].ShiftValue = shiftValue;
                                }
                            }
                        }
                        else
                        {
                            // With no zero or null shift to use, each other XIC's shift drops by
                            // the reference's old shift. For example, with a reference at 2 and
                            // another XIC at 3, the other XIC gets 1.
                            xics[referenceIndex].ShiftValue = null;

                            for (int i = 0; i < xics.Length; i++)
                            {
                                if (i != referenceIndex)
                                {
                                    double shiftValue = xics[i].ShiftValue == null ? 0 : xics[i].ShiftValue.Value;
                                    shiftValue -= xicShiftValues2[referenceIndex];
                                    xics[i].ShiftValue = shiftValue;
                                }
                            }
                        }

                        // In both cases each point moves by minus the reference's old shift. Using
                        // the example above, a point at 10 ends at 8 for the reference (10 - 2),
                        // for ionInjection (10 + -2) and for the other XIC (10 - 3 + 1).
                        for (int i = 0; i < xics.Length; i++)
                        {
                            xics[i].SuspendSorting = true;

                            for (int j = 0; j < xics[i].Count; j++)
                            {
                                xics[i].GetPoint(j, out double v1, out double v2, out int v3, out int v4);

                                if (i == referenceIndex)
                                    v1 -= xicShiftValues2[referenceIndex];
                                else
                                {
                                    if (xics[i] == ionInjection)
                                        v1 += ionInjection.ShiftValue == null ? 0 : ionInjection.ShiftValue.Value;
                                    else
                                    {
                                        v1 -= xicShiftValues2[i];
                                        v1 += xics[i].ShiftValue == null ? 0 : xics[i].ShiftValue.Value;
                                    }
                                } 

                                xics[i].SetPoint(j, v1, v2, v3, v4);
                            }

                            xics[i].SuspendSorting = false;

                            // Ranges get the same offset as the points, worked out the same way
                            // for the reference, for ionInjection and for the other XICs.
                            if (xics[i].Ranges != null)
                            {
                                List<PurifierRange> purifierRanges = new List<PurifierRange>();
                                for (int j = 0; j < xics[i].Ranges.Count; j++)
                                {
                                    PurifierRange range = null;
                                    if (xics[i].Ranges.GetRange(j, out range))
                                    {
                                        double shift = 0;
                                        if (i == referenceIndex)
                                            shift = -xicShiftValues2[referenceIndex];
                                        else
                                        {
                                            if (xics[i] == ionInjection)
                                                shift = ionInjection.ShiftValue == null ? 0 : ionInjection.ShiftValue.Value;
                                            else
                                            {
                                                shift -= xicShiftValues2[i];
                                                shift += xics[i].ShiftValue == null ? 0 : xics[i].ShiftValue.Value;
                                            }
                                        }

                                        purifierRanges.Add(new PurifierRange(range.Start + shift, range.End + shift, range.Colour));
                                    }
                                }

                                xics[i].Ranges.Clear();
                                foreach (PurifierRange arg in purifierRanges)
                                {
                                    xics[i].Ranges.AddRange(arg.Start, arg.End, arg.Colour);
                                }
                            }
                        }
                    }
                }
            }
        }

        public bool IsXICDisplayed(XIC xic)
        {
            // Counts only membership in the displayed map; a XIC can be in allXICs_ and still
            // report false here.
            return Count > 0 && displayedXics_.ContainsKey(xic);
        }

        public void HideXIC(XIC xic)
        {
            if (IsXICDisplayed(xic))
            {
                // The XIC stays in allXICs_, so ShowXIC can bring it back later.
                displayedXics_.Remove(xic);
                document_.TICView.RefreshView();
            }
        }

        public void ShowXIC(XIC xic)
        {
            // Acts only on a XIC that is held but hidden.
            if (!IsXICDisplayed(xic) && allXICs_.Contains(xic))
            {
                using (new WFHLongWaitHelper(document_.Application))
                using (new WaitCursor())
                {
                    //refresh XICs
                    List<XIC> queue = new List<XIC>(this.Where(x => IsXICDisplayed(x) || x == xic));
                    int removedCounter = 0;
                    foreach (XIC queueXIC in queue)
                    {
                        if (displayedXics_.ContainsKey(queueXIC))
                        {
                            removedCounter++;
                            displayedXics_.Remove(queueXIC);
                        }
                    }
                    // The view is redrawn once the map is empty of them, before the view's AddXIC
                    // is called again for each.
                    if (removedCounter > 0)
                        document_.TICView.RefreshView();

                    foreach (XIC queueXIC in queue)
                    {
                        int pane = document_.TICView.AddXIC(queueXIC);
                        // A XIC for which the view returns -1 stays out of the map and so ends up
                        // hidden.
                        if (pane != -1)
                            displayedXics_[queueXIC] = pane;
                    }
                }
                // The final redraw runs after the wait helpers have been disposed.
                document_.TICView.RefreshView();
            }
        }

        public void DeleteXIC(XIC xic)
        {
            if (Count > 0 && allXICs_.Contains(xic))
            {
                // HideXIC already redraws if the XIC was shown. The extra redraw below covers
                // removing the last XIC while it was hidden.
                HideXIC(xic);
                allXICs_.Remove(xic);
                if (allXICs_.Count == 0)
                    document_.TICView.RefreshView();
            }
        }
        public bool GetScanRange(out double lowMz, out double highMz)
        {
            bool success = false;
            lowMz = 0;
            highMz = 0;

            foreach (XIC xic in this)
            {
                double startMz = xic.StartMZ;
                // Zero stands for "not yet set", so the first XIC always seeds both ends. For
                // example, XICs spanning 400–410 and 395–405 give 395–410. With no XICs, or if
                // both ends stay 0, the result is false.
                if (lowMz == 0 || startMz < lowMz)
                    lowMz = startMz;

                double endMZ = xic.EndMZ;
                if (highMz == 0 || endMZ > highMz)
                    highMz = endMZ;

                if (!success && lowMz != 0 && highMz != 0)
                    success = true;
            }

            return success;
        }




        internal void RefreshXICs()
        {
            if (Count > 0)
            {
                // Re-adds each displayed XIC to the view and stores the pane it gets now. Hidden
                // XICs are not touched, and this method never calls RefreshView itself.
                var list = this.Where(x => IsXICDisplayed(x));
                if (list != null)
                {
                    foreach (XIC xic in list)
                    {
                        int pane = document_.TICView.AddXIC(xic);
                        if (pane != -1)
                            displayedXics_[xic] = pane;
                    }
                }
            }
        }

        internal void RefreshAndAlignXICs()
        {
            if (Count > 0)
            {
                // Only Quantitation XICs take part in the alignment; others keep their points.
                var list = this.Where(x => x.XICType == XIC.XICType_e.Quantitation);
                if (list != null)
                {
                    if (document_.LoadedSearch.QuantitationMethod.IsMethodLFQWithFractions())
                    {
                        var xicArray = list.ToArray();
                        // With one quantitation XIC per project, ActiveProjectIndex is taken as
                        // 1-based. For example, an index of 3 makes xics[2] the reference.
                        if (xicArray.Count() == document_.ProjectManager.Projects.Count)
                        {
                            this.TimeAlignXICs(list.ToArray(), document_.ActiveProjectIndex - 1);
                        }
                        else
                        {
                            // Otherwise the reference is the first XIC whose component name and
                            // fraction match the replicate and fraction of the active file index.
                            // If none matches, no alignment happens, but RefreshXICs still runs.
                            int currentFileIndex = document_.ActiveProjectIndex;
                            ms_quant_component replicate = null;
                            if (document_.LoadedSearch.QuantitationMethod.TryGetReplicateComponentFromFileIndex(currentFileIndex, out replicate))
                            {
                                int? fraction = replicate.GetComponentFractionFromFileIndex(currentFileIndex);
                                if (fraction != null)
                                {
                                    for (int i = 0; i < xicArray.Count(); i++)
                                    {
                                        if (xicArray[i].ComponentName == replicate.getName())
                                        {
                                            if (xicArray[i].ComponentFraction != null)
                                            {
                                                if (xicArray[i].ComponentFraction == fraction.Value)
                                                {
                                                    this.TimeAlignXICs(list.ToArray(), i);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Falls back to ActiveProjectIndex - 1; an index outside the
                                    // array makes TimeAlignXICs do nothing.
                                    this.TimeAlignXICs(list.ToArray(), document_.ActiveProjectIndex - 1);
                                }
                            }
                            else
                            {
                                this.TimeAlignXICs(list.ToArray(), document_.ActiveProjectIndex - 1);
                            }
                        }
                    }
                    else
                    {
                        this.TimeAlignXICs(list.ToArray(), document_.ActiveProjectIndex - 1);
                    }
                }
                // update graph
                RefreshXICs();
            }
        }

        private bool addXIC(int pane, XIC xic)
        {
            // Callers have already checked allXICs_; this guard keeps the map and the list from
            // gaining a second entry for a XIC that is already displayed.
            if (!displayedXics_.ContainsKey(xic))
            {
                displayedXics_[xic] = pane;
                allXICs_.Add(xic);
                return true;
            }
            return false;
        }

        public HashSet<int> GetQuantAlignedScans(int displayScanId)
        {
            int index = 0;
            int sourceScanId = 0;
            // index and sourceScanId are captured variables shared by the lambdas. Because the
            // query is lazy, Select runs for each XIC right after its Where test and reads the
            // sourceScanId that FindScanId just wrote through ref. XICs for which FindScanId
            // returns false add nothing.
            return new HashSet<int>(
                        this.Where(x => x.XICType == XIC.XICType_e.Quantitation)
                        .Where(xic => xic.FindScanId(displayScanId, out index, ref sourceScanId))
                        .Select(xic => sourceScanId)
                        .Distinct()
                        );
        }

        public XIC this[int index]
        {
            get
            {
                // Out-of-range indices throw IndexOutOfRangeException here rather than the
                // exception List itself would give.
                if (index >= 0 && index < Count)
                    return allXICs_[index];
                throw new IndexOutOfRangeException();
            }
        }

        public IEnumerator<XIC> GetEnumerator()
        {
            // Returns the live list enumerator, so adding or deleting XICs while a foreach over
            // this manager is running makes List throw InvalidOperationException.
            return allXICs_.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return allXICs_.GetEnumerator();
        }
    }
}
