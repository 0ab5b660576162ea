/*
 * Builds display XICs for one component of an MS1 quantitation match from the parser's
 * extracted-ion chromatogram. GetXIC first points the shared multi-XIC scan collection at the
 * right data source, then reads the parser's points twice: once to count the points it will keep,
 * and once to fill them. It also works out the peak RT window, adds identified and peak RT ranges,
 * and applies any elution time shift in alignment mode. GetXICs calls GetXIC once per identified
 * file index, or once with the default index of -1. The file-index properties look the component
 * up by name in the quantitation method and fall back to null, empty or false.
 */
using quasanix.msparser;
using quasanix.msquantlib;
using quasanix.purifier_api.Peptide;
using quasanix.purifier_api.Utils;
using quasanix.purifier_api.xic;
using PurifierApiExtensionMethods;
using System;
using System.Collections.Generic;
using System.Linq;

namespace quasanix.purifier_api.Results
{
    public class QuantMatchComponent
    {
        /// <summary>
        /// Source of the charge state, peptide sequence, protein and data source ID used when
        /// building XICs.
        /// </summary>
        private MS1QuantMatch match_;
        private ms_ms1quant_match_component component_;
        /// <summary>
        /// Gives access to the quantitation method, the project manager and the shared multi-XIC
        /// scan collection.
        /// </summary>
        private Search search_;
        public double MrCalc { get { return Component.getRelativeMass(); } }
        /// <summary>
        /// Converts MrCalc to m/z using the charge state of the owning match.
        /// </summary>
        public double MzCalc { get { return CalcMass.CalcMzFromRelMass(MrCalc, match_.QuantMatch.getChargeState()); } }
        public ms_ms1quant_match_component Component
        {
            get
            {
                return component_;
            }
            // Only assigns when the reference differs; the constructor is the only caller.
            private set
            {
                if (component_ != value)
                {
                    component_ = value;
                }
            }
        }

        /// <summary>
        /// Looks up the quantitation method's component with this component's name and returns its
        /// file index. Returns null when no component is found, when it has no file index, or when
        /// the lookup throws.
        /// </summary>
        public int? ComponentFileIndex
        {
            get
            {
                try
                {
                    ms_quant_component quantComp = search_.QuantitationMethod.getComponentByName(Component.getComponent());
                    if (quantComp != null && quantComp.haveFileIndex())
                    {
                        return quantComp.getFileIndex();
                    }
                }
                catch { }
                return null;
            }
        }

        /// <summary>
        /// Any exception during the lookup, such as a null component, gives an empty array instead.
        /// </summary>
        public int[] ComponentFileIndexes
        {
            get
            {
                try
                {
                    return search_.QuantitationMethod.getComponentByName(Component.getComponent()).GetComponentFileIndexes();
                }
                catch { }
                return new int[0];
            }
        }

        /// <summary>
        /// Copies the file indexes this match component was matched in, using 0-based positions
        /// from 0 to getNumFileIndexesMatched() - 1. The result is empty when the method component
        /// is missing, has no file index, or the lookup throws.
        /// </summary>
        public int[] IdentifiedFileIndexes
        {
            get
            {
                try
                {
                    ms_quant_component quantComp = search_.QuantitationMethod.getComponentByName(Component.getComponent());
                    if (quantComp != null && quantComp.haveFileIndex())
                    {
                        var identifiedFileIndexes = new int[Component.getNumFileIndexesMatched()];
                        for (int i = 0; i < Component.getNumFileIndexesMatched(); i++)
                        {
                            identifiedFileIndexes[i] = Component.getFileIndex(i);
                        }
                        return identifiedFileIndexes;
                    }
                }
                catch { }
                return new int[0];
            }
        }
        /// <summary>
        /// Only a NullReferenceException is turned into false; any other exception from the lookup
        /// reaches the caller.
        /// </summary>
        public bool HaveFileIndex
        {
            get
            {
                try
                {
                    return search_.QuantitationMethod.getComponentByName(Component.getComponent()).haveFileIndex();
                }
                catch (NullReferenceException)
                {
                    return false;
                }
            }


        }

        public QuantMatchComponent(ms_ms1quant_match_component component, MS1QuantMatch match, Search search)
        {
            search_ = search;
            match_ = match;
            Component = component;
        }

        /// <summary>
        /// fileIndex -1 selects the component's default XIC, and the same value is passed to
        /// getXic, getNumPeptides and getNumRanges. lightEntry and alignmentMode decide whether the
        /// elution time shift moves point RTs, scan IDs and ranges.
        /// </summary>
        public XIC GetXIC(double startMzRange, double endMzRange, bool lightEntry, bool alignmentMode, int fileIndex = -1)
        {
            var msparserXic = Component.getXic(fileIndex);
            // The multi-XIC object is shared, and the RT, ScanID and GetMSIndex calls below read
            // whichever scan collection was set last. ChangeScanCollection must therefore run
            // before any of them.
            var mdro = search_.QuantitationResults.MultiXIC;
            int? loadedSourceIndex = null;

            // For memory-efficient replicate matches, the first loaded source is preferred. Its
            // 1-based position in GetAllSources is kept in loadedSourceIndex, which is used later
            // to decide how to widen zero-width ranges.
            if (match_ is MemoryEfficientReplicateQuantMatch)
            {
                ISource s = match_.GetSource().Where(t => t.IsLoaded)
                    .FirstOrDefault();
                if (s != null)
                {
                    int i = match_.Search.ProjectManager.GetAllSources().IndexOf(s) + 1;
                    mdro.ChangeScanCollection(s.MdroScanCollection, i);
                    loadedSourceIndex = i;
                }
                else
                {
                    //if not currently loaded, set the replicate fo the label component
                    mdro.ChangeScanCollection(search_.ProjectManager.GetDataSource(match_.QuantMatch.getDataSourceId()).MdroScanCollection, match_.QuantMatch.getDataSourceId());
                }
                          
            }
            else
            {
                //change to the replicate
                mdro.ChangeScanCollection(search_.ProjectManager.GetDataSource(match_.QuantMatch.getDataSourceId()).MdroScanCollection, match_.QuantMatch.getDataSourceId());
            }

            // The first pass counts the points that will be kept, so the XIC can be sized. It also
            // notes whether any point carries a non-zero RT; if none does, the second pass takes
            // RTs from the scan collection.
            int count = 0;
            bool haveRT = false;
            for (int j = 0; j < msparserXic.getNumPoints(); j++)
            {
                double rt = 0.0;
                int id = 0;
                double ic = 0.0;
                // getPoint uses 1-based positions, so j + 1 is passed.
                msparserXic.getPoint(j + 1, ref rt, ref id, ref ic);

                if (!haveRT && rt != 0.0)
                {
                    haveRT = true;
                }

                if (IsScanIdInRange(id) && ic >= 0.0)
                {
                    count++;
                }
            }

            // The second loop must skip exactly the same points as the first, so that xicIndex
            // ends at count.
            XIC xic = new XIC(count, XIC.XICType_e.QUANT);
            xic.InitQuantProperties(msparserXic);

            // Only multi-file replicate projects with an explicit fileIndex get a fraction. It
            // comes from the method component's entry for that file index, when that entry has
            // one.
            if (search_.ProjectManager.ProjectType == QuantlibProject.PRJ_TYPE.PRJ_TYPE_QUANTLIB_MULT && search_.QuantitationMethod.IsReplicate())
            {
                xic.IsMemoryEfficientLabelFreeComponent = true;
                if (fileIndex != -1)
                {
                    var comp = search_.QuantitationMethod.getComponentByName(Component.getComponent());
                    var index = comp.GetIndexFromFileIndex(fileIndex);
                    if (index != null)
                    {
                        ms_quant_component_file_index componentFileIndex = comp.getFileIndex(index.Value);
                        if (componentFileIndex.haveFraction()) {
                            xic.ComponentFraction = componentFileIndex.getFraction();
                        }   
                    }

                }
            }

            if (xic.ComponentFraction != null)
            {
                xic.Description = string.Format("{0} ({1} fraction {2})", match_.Sequence, Component.getComponent(), xic.ComponentFraction);
            }
            else
            {
                xic.Description = string.Format("{0} ({1})", match_.Sequence, Component.getComponent());
            }

            // A null or whitespace component name falls back to the label "XIC".
            if (Component.getComponent().IsNullOrWhiteSpace())
            {
                xic.ComponentName = "XIC";
            }
            else
            {
                xic.ComponentName = Component.getComponent();
            }

            xic.Grouping = match_.Sequence;
            xic.OriginalRanges = new PurifierRanges();

            double startRT = -1.0, endRT = -1.0;
            // Widens the m/z window by 40% of its width on each side. For example, 500.0 to 501.0
            // gives an extension of 0.4 and a range of 499.6 to 501.4.
            double mzExtensionAmount = (endMzRange - startMzRange) * 0.4;
            xic.SetRange(match_.QuantMatch.getChargeState(), startMzRange - mzExtensionAmount, endMzRange + mzExtensionAmount, CalcMass.CalcMzFromRelMass(MrCalc, match_.QuantMatch.getChargeState()));

            int RTStartIndex = 0;
            bool haveRTStartIndex = false;
            int RTEndIndex = 0;
            bool haveRTEndIndex = false;
            bool hasRTShift = false;

            // The start index is the scan-collection index of the XIC's first point. Peak indexes
            // are relative to it. For example, a start index of 100 and a peak start scan at MS
            // index 112 give a peakStartIndex of 12. A value of -1 means the parser gave no index,
            // so it is derived from the scan ID.
            int scanCollectionRTStartIndex = msparserXic.getStartIndex();

            //if not specified set start index
            if (scanCollectionRTStartIndex == -1)
            {
                scanCollectionRTStartIndex = mdro.GetMSIndex(msparserXic.getStartScanId());
            }

            int peakStartIndex = msparserXic.getPeakStartIndex();
            //if not specificed set peak start index
            if (peakStartIndex == -1)
            {
                peakStartIndex = mdro.GetMSIndex(msparserXic.getPeakStartScanId()) - scanCollectionRTStartIndex;
            }

            int peakEndIndex = msparserXic.getPeakEndIndex();
            //if not specified set peak end index
            if (peakEndIndex == -1)
            {
                peakEndIndex = mdro.GetMSIndex(msparserXic.getPeakEndScanId()) - scanCollectionRTStartIndex;
            }


            //add each point start RT fudging
            int xicIndex = 0;
            for (int j = 0; j < msparserXic.getNumPoints(); j++)
            {
                double rt = 0.0;
                // Offset from scanCollectionRTStartIndex of the scan whose RT and scan ID this
                // point uses. It moves back by the shift when the shift is applied as a scan
                // count.
                int xicPointIndex = j; //keep track of scan offset between the xic
                int AfterShiftApplied = 0; //value to add if the scan count before rt shift applied

                int id = 0;
                double ic = 0.0;
                msparserXic.getPoint(j + 1, ref rt, ref id, ref ic);

                if (IsScanIdInRange(id) && ic >= 0.0)
                {
                    // When no point carried an RT, the RT of the matching scan in the collection
                    // is used.
                    if (!haveRT)
                    {
                        rt = mdro.RT(scanCollectionRTStartIndex + xicPointIndex);
                    }

                    // Without time shift, the elution shift is treated as a whole number of scans.
                    // For non-light entries in alignment mode, the point takes its RT from the
                    // unshifted scan. For example, a shift of 3 at j = 10 reads scan start + 7 and
                    // sets AfterShiftApplied to 3. With time shift, the shift is added to the
                    // point's RT instead.
                    if (!msparserXic.getUseTimeShift())
                    {
                        //if we do not use time shift we should have the ITRAQ/alignment RT in the last point
                        if (!lightEntry && alignmentMode && msparserXic.getElutionTimeShift() != 0.0)
                        {
                            xicPointIndex -= (int)msparserXic.getElutionTimeShift();
                            AfterShiftApplied = (int)msparserXic.getElutionTimeShift();

                            //retrieve RT before shifting
                            rt = mdro.RT(scanCollectionRTStartIndex + xicPointIndex);
                        }
                    }
                    else
                    {
                        //for the fudged points the time has to be moved as we are using time shift
                        if (msparserXic.getElutionTimeShift() != 0.0 && alignmentMode)
                        {
                            rt += msparserXic.getElutionTimeShift();
                        }
                    }


                    //first point of RT overlaps - work out RT range
                    if (j == peakStartIndex - AfterShiftApplied)
                    {
                        RTStartIndex = j;
                        haveRTStartIndex = true;
                    }

                    if (j > peakStartIndex - AfterShiftApplied && !haveRTStartIndex)
                    {
                        RTStartIndex = j - 1;
                        haveRTStartIndex = true;
                    }

                    //last point of RT overlaps - work out RT range
                    if (j == peakEndIndex - AfterShiftApplied)
                    {
                        RTEndIndex = j;
                        haveRTEndIndex = true;
                    }

                    if (j > peakEndIndex - AfterShiftApplied && !haveRTEndIndex)
                    {
                        RTEndIndex = j - 1;
                        haveRTEndIndex = true;
                    }

                    // scanCount is the scan at the shifted position. In alignment mode,
                    // newScanCount is the scan at j's own position. Any difference between them
                    // marks the XIC as RT-shifted.
                    var scanCount = mdro.ScanID(scanCollectionRTStartIndex + xicPointIndex);
                    var newScanCount = scanCount;

                    if (alignmentMode)
                    {
                        newScanCount = mdro.ScanID(scanCollectionRTStartIndex + j);
                    }

                    

                    // For multi-source projects that are not independent, and for independent
                    // replicate projects, both values become the point's own scan ID. These points
                    // then never count as shifted.
                    if ((search_.ProjectManager.GetAllSources().Count > 1 && !search_.ProjectManager.IsIndependentMultifile) || 
                        (search_.ProjectManager.IsIndependentMultifile && search_.QuantitationMethod.IsReplicate())
                        )
                    {
                        scanCount = id;
                        newScanCount = id;
                    }


                    hasRTShift |= (newScanCount != scanCount);

                    //set XIC point with modified RT start point and retrieve scan
                    xic.SetPoint(xicIndex, rt, ic, scanCount, newScanCount);

                    xicIndex++;
                }
            }

            // With time shift, the peak RT window comes straight from the parser. Otherwise it is
            // rebuilt from scan-collection indexes.
            if (msparserXic.getUseTimeShift())
            {
                startRT = msparserXic.getRtPeakStart();
                endRT = msparserXic.getRtPeakEnd();
            }
            else
            {
                //if doing itraq RT range needs fixing as we took max +- buffer of it, labelfree it's possible RT range covers whole XIC
                if (!haveRTEndIndex)
                {
                    RTEndIndex = msparserXic.getNumPoints() - 1;
                    haveRTEndIndex = true;
                }

                if (!haveRTStartIndex)
                {
                    RTStartIndex = 0;
                    haveRTStartIndex = true;
                }

                if (haveRTStartIndex && haveRTEndIndex)
                {
                    int start = scanCollectionRTStartIndex + RTStartIndex;
                    int end = scanCollectionRTStartIndex + RTEndIndex;

                    // The window edges move outward across neighbouring scans with an identical
                    // RT, then meet the next distinct scan at the midpoint. For example, RT(start
                    // - 1) = 10.0 and RT(start) = 10.4 give a startRT of 10.2. At either end of
                    // the collection, the scan's own RT is kept.
                    startRT = mdro.RT(start);
                    while (start > 0 && mdro.RT(start - 1) == startRT)
                    {
                        start--;
                    }
                    if (start > 0)
                    {
                        startRT = (mdro.RT(start - 1) + startRT) / 2.0;
                    }

                    endRT = mdro.RT(end);
                    while (end < mdro.Count - 1 && mdro.RT(end + 1) == endRT)
                    {
                        end++;
                    }
                    if (end < mdro.Count - 1)
                    {
                        endRT = (mdro.RT(end + 1) + endRT) / 2.0;
                    }
                }
            }

            List<QuantMatchPeptide> processedOrderedPeptides = null;

            // Collects this component's peptides for fileIndex. A peptide is skipped when its
            // query's project index differs from fileIndex, or from the first component file index
            // when fileIndex is -1. Peptides whose query has no project index are kept.
            if (match_ is MemoryEfficientReplicateQuantMatch)
            {
                processedOrderedPeptides = new List<QuantMatchPeptide>();
                int numPeptides = Component.getNumPeptides(fileIndex);
                for (int i = 1; i <= numPeptides; i++)
                {
                    int query = 0;
                    int rank = 0;
                    Component.getPeptideKey(fileIndex, i, ref query, ref rank);

                    int? queryProjectindex = search_.GetQueryProjectIndex(query);
                    if (queryProjectindex != null)
                    {
                        if (fileIndex == -1 && queryProjectindex.Value != ComponentFileIndexes[0])
                        {
                            continue;
                        }
                        else if (fileIndex != -1 && queryProjectindex != fileIndex)
                        {
                            continue;
                        }
                    }
                    processedOrderedPeptides.Add(new QuantMatchPeptide(query, rank, search_, this, match_.Protein));
                }
            }

            // The filter applies when the first source is in MassLynx MSE format. It collects the
            // RT ranges of every peptide of the component without a file index; queries with no RT
            // range add nothing.
            bool gelginFilter = search_.ProjectManager.GetAllSources()[0].Format == mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatMasslynxMSE;

            List<double[]> gelginFilterRanges = null;
            if (gelginFilter)
            {
                gelginFilterRanges = new List<double[]>();
                int numPeptides = Component.getNumPeptides();
                for (int i = 1; i <= numPeptides; i++)
                {
                    int query = 0;
                    int rank = 0;

                    Component.getPeptideKey(i, ref query, ref rank);

                    double filterStartRT;
                    double filterEndRT;
                    if (search_.GetQueryRTRange(query, out filterStartRT, out filterEndRT))
                    {
                        gelginFilterRanges.Add(new double[] { filterStartRT, filterEndRT });
                    }
                }
            }


            
            //add in quantitation RT ranges
            if (Component.getNumRanges(fileIndex) > 0 && Component.isComponentIdentified(fileIndex))
            {
                Utils.RGB colour = PurifierRange.IdentifiedPeptideBackground;
                var ranges = new MultiMap<QuantMatchPeptide, double>();
                double rangeStartRT = 0.0, rangeEndRT = 0.0;
                for (int i = 1; i <= Component.getNumRanges(fileIndex); i++)
                {
                    Component.getRange(fileIndex, i).getRt(ref rangeStartRT, ref rangeEndRT);

                    // With the filter on, a range is kept when its start equals a filter start, or
                    // its end equals a filter end, or its start lies within 0.1 of a filter start
                    // or end. With no filter ranges, every range is skipped.
                    if (gelginFilter)
                    {
                        bool useRange = false;
                        foreach (var filterRange in gelginFilterRanges)
                        {
                            double s = Math.Abs(filterRange[0] - rangeStartRT);
                            double e = Math.Abs(filterRange[1] - rangeStartRT);
                            useRange = (rangeStartRT == filterRange[0] || s < 0.1 || rangeEndRT == filterRange[1] || e < 0.1);
                            if (useRange)
                            {
                                break;
                            }
                        }
                        if (!useRange)
                        {
                            continue;
                        }
                    }

                    // A zero-width range is widened. Memory-efficient matches whose loaded source
                    // is one of the component's file indexes use CalcRTRange. Other
                    // memory-efficient matches use the first XIC point with a later RT. Other
                    // matches use CalcRTRange. If the range is still zero-width, it is given a
                    // width of 1.0.
                    if (rangeStartRT == rangeEndRT)
                    {
                        //adjust the range if it provides less than one scan
                        if (match_ is MemoryEfficientReplicateQuantMatch)
                        {
                            if (loadedSourceIndex != null && ComponentFileIndexes.Contains(loadedSourceIndex.Value))
                            {
                                rangeEndRT = mdro.CalcRTRange(rangeStartRT);
                            }
                            else
                            {
                                double? scanRT = null;
                                for (int scan = 1; scan <= msparserXic.getNumPoints() && scanRT == null; scan++) 
                                {
                                    double rt = 0.0;
                                    int id = 0;
                                    double ic = 0.0;
                                    msparserXic.getPoint(scan, ref rt, ref id, ref ic);
                                    if (rt > rangeStartRT)
                                    {
                                        scanRT = rt;
                                    }
                                }
                                if (scanRT != null)
                                {
                                    rangeEndRT = scanRT.Value;
                                }
                            }
                        }
                        else
                        {
                            rangeEndRT = mdro.CalcRTRange(rangeStartRT);
                        }
                        if (rangeEndRT == rangeStartRT)
                        {
                            rangeEndRT = rangeStartRT + 1.0;
                        }
                    }

                    // For memory-efficient matches, a range is used only if some collected peptide
                    // starts inside it, or within 0.1 of its start. When the filter is on, a
                    // peptide whose end lies within 0.1 of the range start also counts. Peptide RT
                    // ranges are cached in ranges so each query is looked up once. If no peptides
                    // were collected, no range is added.
                    if (match_ is MemoryEfficientReplicateQuantMatch)
                    {
                        if (processedOrderedPeptides.Count > 0)
                        {
                            var useRange = false;
                            for (int i2 = 0; i2 < processedOrderedPeptides.Count && useRange == false; i2++)
                            {
                                double peptideStartRT = 0, peptideEndRT = 0;
                                if (ranges.ContainsKey(processedOrderedPeptides[i2]))
                                {
                                    peptideStartRT = ranges[processedOrderedPeptides[i2]][0];
                                    peptideEndRT = ranges[processedOrderedPeptides[i2]][1];
                                }
                                if (ranges.ContainsKey(processedOrderedPeptides[i2]) || search_.GetQueryRTRange(processedOrderedPeptides[i2].Query, out peptideStartRT, out peptideEndRT))
                                {
                                    if (!ranges.ContainsKey(processedOrderedPeptides[i2]))
                                    {
                                        ranges.AddRange(processedOrderedPeptides[i2], new double[] { peptideStartRT, peptideEndRT });
                                    }
                                    useRange = peptideStartRT >= rangeStartRT && peptideStartRT <= rangeEndRT;
                                    if (!useRange)
                                    {
                                        //do above 0.1 check for mass spectra as otherwise the test fails for that type
                                        double s = Math.Abs(rangeStartRT - peptideStartRT);
                                        double e = gelginFilter ? Math.Abs(rangeStartRT - peptideEndRT) : double.MaxValue;
                                        useRange = (s < 0.1 || e < 0.1);
                                    }
                                }
                            }
                            if (useRange)
                            {
                                // Keeps the range start at or below its end before it is stored.
                                if (rangeStartRT > rangeEndRT)
                                {
                                    double swap = rangeStartRT;
                                    rangeStartRT = rangeEndRT;
                                    rangeEndRT = swap;
                                }

                                // Both lists receive the range, but the later alignment shift
                                // moves only Ranges, so OriginalRanges keeps the unshifted values.
                                xic.Ranges.AddRange(rangeStartRT, rangeEndRT, colour);
                                xic.OriginalRanges.AddRange(rangeStartRT, rangeEndRT, colour);
                            }
                        }
                    }
                    else
                    {
                        xic.Ranges.AddRange(rangeStartRT, rangeEndRT, colour);
                        xic.OriginalRanges.AddRange(rangeStartRT, rangeEndRT, colour);
                    }
                }
            }


            //add in "peak" detection range if state is just peak
            if (msparserXic.getPeakState() == ms_xic.peakState.ms_xic_state_peak)
            {
                //MS ID which is displayed in "Quantitation Search Results"
                xic.Ranges.AddRange(startRT, endRT, PurifierRange.SelectedRegionBackground);
                //MS ID which is displayed in initialise XIC UI
                xic.OriginalRanges.AddRange(msparserXic.getRtPeakStart(), msparserXic.getRtRegionEnd(), PurifierRange.SelectedRegionBackground);
            }
            // For non-light entries, or XICs that use time shift, every entry in Ranges moves by
            // the elution shift. That includes the peak range added above.
            if (alignmentMode)
            {
                //move range if label free quant
                if (!lightEntry || msparserXic.getUseTimeShift())
                {
                    var ranges = xic.Ranges;
                    for (int i = 0; i < ranges.Count; i++)
                    {
                        PurifierRange range = null;
                        ranges.GetRange(i, out range);
                        ranges.SetRange(i, range.Start + msparserXic.getElutionTimeShift(), range.End + msparserXic.getElutionTimeShift(), range.Colour);
                    }
                }
            }


            //set shift value if populated or time shift (heavy entry/RT alignment)
            if ((!lightEntry && hasRTShift) || (msparserXic.getUseTimeShift() && msparserXic.getElutionTimeShift() != 0.0 && alignmentMode))
            {
                double timeShift = 0.0;
                if (msparserXic.getUseTimeShift())
                {
                    timeShift = msparserXic.getElutionTimeShift();
                }
                else
                {
                    timeShift = -(mdro.RT(scanCollectionRTStartIndex) - mdro.RT(scanCollectionRTStartIndex - (int)msparserXic.getElutionTimeShift()));
                }
                xic.ShiftValue = timeShift;
            }

            return xic;
        }

        /// <summary>
        /// Lazily yields one XIC per identified file index when the component has file indexes, and
        /// otherwise one default XIC. Each XIC is built only when enumerated, and each build
        /// switches the shared scan collection.
        /// </summary>
        public IEnumerable<XIC> GetXICs(double startMzRange, double endMzRange, bool lightEntry, bool alignmentMode)
        {
            if (HaveFileIndex)
            {
                var idedFileIndexes = this.IdentifiedFileIndexes;
                if (idedFileIndexes.Length > 0)
                {
                    foreach (var fileIndex in idedFileIndexes)
                    {
                        yield return GetXIC(startMzRange, endMzRange, lightEntry, alignmentMode, fileIndex);
                    }
                }
                else
                {
                    yield return GetXIC(startMzRange, endMzRange, lightEntry, alignmentMode);
                }
            }
            else
            {
                yield return GetXIC(startMzRange, endMzRange, lightEntry, alignmentMode);
            }
        }

        /// <summary>
        /// Multi-file and MS/MS-run projects accept every scan ID. A single quantlib project with a
        /// file index checks the loaded source's inclusive MinScanId to MaxScanId bounds. Without a
        /// file index, it checks project 1's scans. Any other case, including an unloaded source or
        /// unknown bounds, returns false.
        /// </summary>
        public bool IsScanIdInRange(int scanid)
        {
            if (search_.ProjectManager.ProjectType == QuantlibProject.PRJ_TYPE.PRJ_TYPE_QUANTLIB_MULT)
            {
                return true;
            }
            else if (search_.ProjectManager.ProjectType == QuantlibProject.PRJ_TYPE.PRJ_TYPE_MSMSRUN)
            {
                return true;
            }
            else if (search_.ProjectManager.ProjectType == QuantlibProject.PRJ_TYPE.PRJ_TYPE_QUANTLIB)
            {
                if (this.HaveFileIndex)
                {
                    ISource source = search_.ProjectManager.GetDataSource(ComponentFileIndexes[0]);
                    if (source != null && source.IsLoaded)
                    {
                        int? min = (source as Source).MinScanId;
                        int? max = (source as Source).MaxScanId;
                        if (min != null && max != null)
                        {
                            return scanid >= min.Value && scanid <= max.Value;
                        }
                    }

                }
                else
                {
                    return search_.ProjectManager.GetProject(1).ProjectScans.IsScanIdPresent(scanid);
                }
            }

            return false;
        }
    }
}
