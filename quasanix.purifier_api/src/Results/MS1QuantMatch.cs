/*
 * Wraps one msparser MS1 quantitation match and exposes its values to the UI through properties, a
 * ratio and property indexer, and change notifications. The constructor builds a component wrapper
 * for each msparser component, while the light and heavy components and the peptide list are
 * worked out on first use and then kept. Reading the indexer returns average-protocol values or
 * per-ratio quality, inclusion and value; writing it toggles exclusion both in the protein's
 * quantitation data and on the match, then refreshes the protein. In independent multifile
 * projects the match listens to the data source's property changes, and Dispose detaches that
 * handler. MemoryEfficientReplicateQuantMatch listens to every source the GetSource extension
 * returns, computes file counts and fractionation lazily, and forwards source changes only for
 * fractionated methods.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ComponentModel;
using quasanix.msparser;
using quasanix.purifier_api.Peptide;
using quasanix.purifier_api.Results;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api.Results
{
    /// <summary>
    /// A match of a set of potential peptide matches to a LC-MS spectrum
    /// </summary>
    public class MS1QuantMatch : INotifyPropertyChanged, IQuantitationPeptideMatch, IDisposable
    {
        #region Private fields
        /// <summary>
        /// Null until Peptides is first enumerated; after that HasPeptides counts this list instead
        /// of asking msparser.
        /// </summary>
        private List<QuantMatchPeptide> matches_;
        private List<QuantMatchComponent> components_;
        /// <summary>
        /// Both indices stay null until LightComponent or HeavyComponent is first read, and
        /// findLightAndHeavyComponents then sets both together.
        /// </summary>
        private int? lightComponentIndex_;
        private int? heavyComponentIndex_;
        /// <summary>
        /// Null means not yet decided; PropertyChanged is raised only when the stored value
        /// actually changes.
        /// </summary>
        private bool? usedInAverageCalculation_;

        public bool? IsUsedInAverageCalculation
        {
            get
            {
                return usedInAverageCalculation_;
            }
            internal set
            {
                if (usedInAverageCalculation_ != value)
                {
                    usedInAverageCalculation_ = value;
                    // Notify listeners
                    if (PropertyChanged != null)
                        PropertyChanged(this, new PropertyChangedEventArgs("IsUsedInAverageCalculation"));
                }
            }
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        #region Public properties
        /// <summary>
        /// Component in the match with minimum mass
        /// </summary>
        public QuantMatchComponent LightComponent
        {
            get
            {
                if (lightComponentIndex_ == null)
                    findLightAndHeavyComponents();

                return components_[(int)lightComponentIndex_];
            }
        }

        /// <summary>
        /// Component in the match with maximum mass
        /// </summary>
        public QuantMatchComponent HeavyComponent
        {
            get
            {
                if (heavyComponentIndex_ == null)
                    findLightAndHeavyComponents();

                return components_[(int)heavyComponentIndex_];
            }
        }

        /// <summary>
        /// Number of components in the match
        /// </summary>
        public int ComponentsCount
        {
            get
            {
                return components_.Count;
            }
        }

        /// <summary>
        /// Are there any identified peptides in this match?
        /// </summary>
        public bool HasPeptides
        {
            get
            {
                // A search that is missing, not loaded or marked for deletion reports no peptides,
                // even if the list was built earlier.
                if (Search == null || !Search.Loaded || Search.IsDelete)
                    return false;

                // Once built, the list reflects the replicate file filter applied in Peptides, so
                // it can hold fewer entries than the raw msparser counts.
                if (matches_ != null)
                    return matches_.Count > 0;

                // msparser components are numbered from 1 while components_ is 0-based, hence iC -
                // 1.
                var numComponents = QuantMatch.getNumComponents();
                for (var iC = 1; iC <= numComponents; iC++)
                {
                    if (components_[iC - 1].Component.getNumPeptides() > 0)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Search that this item belongs to
        /// </summary>
        public Search Search { get; private set; }

        public virtual bool IsSourceLoaded
        {
            get
            {
                // Projects that are not independent multifile always count as loaded; otherwise
                // the first source of the project owning this match's data source decides.
                return !Search.ProjectManager.IsIndependentMultifile || Search.ProjectManager
                    .GetProject(QuantMatch.getDataSourceId()).Sources.First().IsLoaded;
            }
        }

        /// <summary>
        /// The underlying match object from msparser
        /// </summary>
        public ms_ms1quant_match QuantMatch { get; private set; }

        /// <summary>
        /// The protein this match belongs to, or null if it belongs to an unclassified match
        /// </summary>
        public QuantitationProtein Protein { get; private set; }

        /// <summary>
        /// Query ID
        /// </summary>
        public string Id
        {
            get
            {
                var result = string.Empty;
                var queryNumber = 0;
                // Returns an empty string when the key has no query id.
                if (QuantMatch.getKey().getID(out queryNumber))
                    result = string.Format("{0}", queryNumber);

                return result;
            }
        }

        /// <summary>
        /// Precursor charge
        /// </summary>
        public string Charge
        {
            get
            {
                // The three-section format puts the sign after the number, so 2 gives "2+", -3
                // gives "3-", and 0 gives an empty string.
                return string.Format("{0:#+;#-;#}", QuantMatch.getChargeState());
            }
        }

        /// <summary>
        /// Assigned peptide
        /// </summary>
        public string Sequence
        {
            get
            {
                return QuantMatch.getPeptideString();
            }
        }

        /// <summary>
        /// Fraction of total observed intensity assigned
        /// </summary>
        public double Fraction
        {
            get
            {
                return QuantMatch.getChargeStateData().getMatchedFraction();
            }
        }

        /// <summary>
        /// Rho correlation in m/z
        /// </summary>
        public double Correlation
        {
            get
            {
                return QuantMatch.getChargeStateData().getMatchedRho();
            }
        }

        /// <summary>
        /// Total intensity observed
        /// </summary>
        public double Intensity
        {
            get
            {
                return QuantMatch.getChargeStateData().getTotalIntensity();
            }
        }

        public long? AverageIntensity
        {
            get
            {
                // In the average protocol the value of peptide ratio 0 is the intensity, rounded
                // to a whole number, so 1234.6 becomes 1235; other protocols return null.
                if (Protein.Quantitation.IsAverage)
                    return (long)Math.Round(QuantMatch.getPeptideRatio(0).getValue());
                return null;
            }
        }

        /// <summary>
        /// Peptide variable modification string
        /// </summary>
        public string Modifications
        {
            get
            {
                return QuantMatch.getConciseLabelFreeVarMods();
            }
        }

        /// <summary>
        /// Least massive component mass.
        /// </summary>
        public double LightMrCalc
        {
            get
            {
                // 0 marks no mass yet, so a component with mass 0 never wins, and a match with no
                // components returns 0; for masses 1504.2 and 1500.2 the result is 1500.2.
                double result = 0;
                var numComponents = QuantMatch.getNumComponents();
                for (var iC = 1; iC <= numComponents; iC++)
                {
                    var thisMass = QuantMatch.getComponent(iC).getRelativeMass();
                    if (result == 0 ||
                        result > thisMass)
                        result = thisMass;
                }
                return result;
            }        
        }

        /// <summary>
        /// Enumerate all the peptides assigned in this match (may be more than one as the same scan can be matched more than once)
        /// </summary>
        public IEnumerable<IPurifierPeptide> Peptides
        {
            get
            {
                // Because this is an iterator, these checks and the list building run when
                // enumeration starts, not when the property is read.
                if (Search == null || !Search.Loaded || Search.IsDelete)
                    yield break;

                if (matches_ == null)
                {
                    matches_ = new List<QuantMatchPeptide>();
                    // Both are filled by getPeptideKey through ref on each pass and copied into
                    // each QuantMatchPeptide.
                    int queryId = 0;
                    int hitNumber = 0;
                    var numComponents = QuantMatch.getNumComponents();
                    for (var iC = 1; iC <= numComponents; iC++)
                    {
                        QuantMatchComponent component = components_[iC - 1];
                        var componentIdentedFileIndexes = component.IdentifiedFileIndexes;
                        // A component with no identified file indexes takes one pass using the
                        // overloads without a file; otherwise there is one pass per index, so
                        // indexes {2, 5} give two passes.
                        for (var iFile = 1; iFile <= (componentIdentedFileIndexes.Length == 0 ? 1 : componentIdentedFileIndexes.Length); ++iFile)
                        {
                            int numPeptides;
                            if (componentIdentedFileIndexes.Length == 0)
                            {
                                numPeptides = component.Component.getNumPeptides();
                            }
                            else
                            {
                                numPeptides = component.Component.getNumPeptides(componentIdentedFileIndexes[iFile - 1]);
                            }

                            for (var iPep = 1; iPep <= numPeptides; ++iPep)
                            {
                                if (componentIdentedFileIndexes.Length != 0)
                                {
                                    component.Component.getPeptideKey(componentIdentedFileIndexes[iFile - 1], iPep, ref queryId, ref hitNumber);
                                }
                                else
                                {
                                    component.Component.getPeptideKey(iPep, ref queryId, ref hitNumber);
                                }

                                // for merged replicate searches, the query has to belong to one of the file indexes identified for this component
                                if (component.HaveFileIndex && Search.IsMergedSearch() && Search.QuantitationMethod.IsReplicate())
                                {
                                    // A query whose project index is unknown (null) is kept; only
                                    // a known index outside the component's identified files is
                                    // skipped.
                                    var replicateFileIndex = Search.GetQueryProjectIndex(queryId);
                                    var resultFileIndexes = component.IdentifiedFileIndexes;
                                    if (replicateFileIndex != null &&
                                        !resultFileIndexes.Contains((int)replicateFileIndex))
                                        continue;
                                }

                                matches_.Add(new QuantMatchPeptide(queryId, hitNumber, Search, component, Protein));
                            }
                        }
                    }
                }

                // Later enumerations replay the list built on the first one.
                foreach (var match in matches_)
                    yield return match;
            }
        }

        public ObservableCollection<IPurifierPeptide> ObservablePeptides
        {
            get
            {
                // Each read builds a new collection from Peptides, so changes made to one copy are
                // not seen by the next.
                return new ObservableCollection<IPurifierPeptide>(Peptides);
            }
        }

        /// <summary>
        /// Accessor for peptide-level values. First index is the quant ratio index, second is the property index
        /// </summary>
        public object this[int iRatio, int iProperty]
        {
            get
            {
                // In the average protocol the ratio index is ignored and only intensity, quality
                // (always null) and inclusion have values.
                if ((Protein != null) && Protein.Quantitation.Loaded && Protein.Quantitation.IsAverage)
                {
                    if (iProperty == (int)PurifierMatchProperty_s.PM_Quant_PeptideIntensity)
                        return AverageIntensity;
                    if (iProperty == (int)PurifierMatchProperty_s.PM_Quant_PeptideQuality)
                        return null;
                    if (iProperty == (int)PurifierMatchProperty_s.PM_Quant_PeptideIncluded)
                        return !Protein.Quantitation.IsPeptideRatioExcluded(QuantMatch.getKey(), "", Protein.Accession, Protein.DB, null);

                    return null;
                }
                else
                {
                    object result = null;
                    var qm = Search.QuantitationMethod;
                    // A ratio index at or past the number of report ratios, or a ratio that is not
                    // set, gives null.
                    if (iRatio < qm.getNumberOfReportRatios())
                    {
                        var ratio = qm.getReportRatioByNumber(iRatio);
                        var match = QuantMatch.getPeptideRatio(ratio.getName());
                        if (match.isSet())
                        {
                            switch (iProperty)
                            {
                                case (int)PurifierMatchProperty_s.PM_Quant_PeptideQuality:
                                    result = match.getQuality();
                                    break;
                                case (int)PurifierMatchProperty_s.PM_Quant_PeptideIncluded:
                                    if (Protein != null)
                                        result = !Protein.Quantitation.IsPeptideRatioExcluded(QuantMatch.getKey(), ratio.getName(), Protein.Accession, Protein.DB, null);
                                    break;
                                default:
                                    // A ratio built from a peak shared with other matches shows no
                                    // value.
                                    if ((match.getStatus() & StatusType_s.PEAK_USED_IN_MULTIPLE_MATCHES) != 0)
                                    {
                                        result = null;
                                        break;
                                    }

                                    // Values of 1000000 or more are shown as stored on the match;
                                    // smaller ones are looked up in the search's quantitation
                                    // results for the same key and ratio.
                                    if (match.getValue() >= 1000000)
                                    {
                                        result = match.getValue();
                                        break;
                                    }

                                    var peptideQuantKey = QuantMatch.getKey();
                                    var peptideRatio = Search.QuantitationResults.GetPeptideRatio(peptideQuantKey, ratio.getName());

                                    result = peptideRatio.getValue();
                                    break;
                            }
                        }
                    }
                    return result;
                }
            }
            // Only PM_Quant_PeptideIncluded with a bool value is handled; any other write is
            // ignored.
            set
            {
                if (iProperty == (int)PurifierMatchProperty_s.PM_Quant_PeptideIncluded &&
                    value is bool)
                {
                    var included = (bool)value;
                    // The average protocol uses an empty ratio name; the protein's exclusion list
                    // and the match's hit-level flag are both updated so they agree, then the
                    // average amount is recomputed.
                    if ((Protein != null) && Protein.Quantitation.Loaded && Protein.Quantitation.IsAverage)
                    {
                        if (included)
                        {
                            Protein.Quantitation.IncludePeptideRatio(Protein.Accession, Protein.DB, "", QuantMatch.getKey());
                            QuantMatch.clearHitRatioExcluded("", Protein.GetHitNumber().Value, Protein.GetMemberNumber().Value);
                        }
                        else
                        {
                            Protein.Quantitation.ExcludePeptideRatio(Protein.Accession, Protein.DB, "", QuantMatch.getKey());
                            QuantMatch.setHitRatioExcluded("", Protein.GetHitNumber().Value, Protein.GetMemberNumber().Value);
                        }
                        Protein.RefreshAverageQuantAmount();
                    }
                    else if (Protein != null)
                    {
                        // Other protocols exclude or include only the ratio at iRatio, named from
                        // the match's own ratio, and then refresh the protein's quantitation data.
                        var ratio = Search.QuantitationMethod.getReportRatioByNumber(iRatio);
                        var ratioNameMatch = QuantMatch.getPeptideRatio(ratio.getName());
                        
                        if (included)
                        {
                            Protein.Quantitation.IncludePeptideRatio(Protein.Accession, Protein.DB, ratioNameMatch.getRatioName(), QuantMatch.getKey());
                            QuantMatch.clearHitRatioExcluded(ratioNameMatch.getRatioName(), Protein.GetHitNumber().Value, Protein.GetMemberNumber().Value);
                            Protein.RefreshQuantitationData();
                        }
                        else
                        {
                            Protein.Quantitation.ExcludePeptideRatio(Protein.Accession, Protein.DB, ratioNameMatch.getRatioName(), QuantMatch.getKey());
                            QuantMatch.setHitRatioExcluded(ratioNameMatch.getRatioName(), Protein.GetHitNumber().Value, Protein.GetMemberNumber().Value);
                            Protein.RefreshQuantitationData();
                        }
                    }
                }
            }
        }

        public ms_peptide_quant_key Key
        {
            get
            {
                return QuantMatch.getKey();
            }
        }
        #endregion

        /// <summary>
        /// Constructor creates properties from match
        /// </summary>
        public MS1QuantMatch(Search search, QuantitationProtein protein, ms_ms1quant_match match)
        {
            // In independent multifile projects the handler attached here must be removed by
            // dispose, or the source keeps this match reachable.
            Search = search;
            Protein = protein;
            QuantMatch = match;

            if (Search.ProjectManager.IsIndependentMultifile)
                Search.ProjectManager.GetProject(QuantMatch.getDataSourceId()).Sources.First().PropertyChanged += source_PropertyChanged;

            // Components are built eagerly in msparser order, so components_[i] wraps
            // getComponent(i + 1).
            components_ = new List<QuantMatchComponent>();
            var numComponents = QuantMatch.getNumComponents();
            for (var iC = 1; iC <= numComponents; iC++)
            {
                components_.Add(new QuantMatchComponent(QuantMatch.getComponent(iC), this, Search));
            }
        }

        /// <summary>
        /// Returns the peptide ratio for this match from the protein's quantitation data.
        /// </summary>
        public ms_peptide_quant_ratio GetRatio(string ratioName)
        {
            return Protein.Quantitation.GetPeptideRatio(Key, ratioName);
        }

        /// <summary>
        /// Takes a 0-based index, unlike msparser's 1-based component numbers.
        /// </summary>
        public QuantMatchComponent GetComponent(int index)
        {
            if (index < 0 || index >= ComponentsCount)
                throw new IndexOutOfRangeException();

            return components_[index];
        }

        /// <summary>
        /// Used to determine the range of scan numbers that make up this XIC, in order to refine the spectrum adapter range
        /// </summary>
        public void GetXICScanRange(out int firstScanId, out int lastScanId)
        {
            IEnumerable<ms_xic> componentXICs;
            // For LFQ with fractions the range spans every file index of every component, skipping
            // null XICs; XICs 120–180 and 150–210 give 120 to 210. If no XIC is found, the default
            // XIC of each component is used below.
            if (Search.QuantitationMethod.IsMethodLFQWithFractions())
            {
                int? firstScan = null;
                int? lastScan = null;
                foreach (var c in components_)
                {
                    foreach (var fileIndex in c.ComponentFileIndexes)
                    {
                        var xic = c.Component.getXic(fileIndex);
                        if (xic != null)
                        {
                            if (firstScan == null || firstScan > xic.getStartScanId())
                                firstScan = xic.getStartScanId();

                            if (lastScan == null || lastScan < xic.getEndScanId())
                                lastScan = xic.getEndScanId();
                        }
                    }
                }
                if (firstScan != null && lastScan != null)
                {
                    firstScanId = (int)firstScan;
                    lastScanId = (int)lastScan;
                    return;
                }
            }

            // Uses each component's default XIC; the range is the smallest start and largest end
            // scan among them.
            componentXICs = components_.Select(component => component.Component.getXic());

            firstScanId = componentXICs.Select(xic => xic.getStartScanId()).Min();
            lastScanId = componentXICs.Select(xic => xic.getEndScanId()).Max();
        }
        #region Private members
        /// <summary>
        /// 0.0 marks no mass seen yet, and ties keep the earliest index for both the light and the
        /// heavy component.
        /// </summary>
        private void findLightAndHeavyComponents()
        {
            var lightMass = 0.0;
            var heavyMass = 0.0;

            int lightComponentIndex = 0;
            int heavyComponentIndex = 0;

            for (var i = 0; i < ComponentsCount; ++i)
            {
                var mass = GetComponent(i).MrCalc;
                if (lightMass == 0.0 || mass < lightMass)
                {
                    lightComponentIndex = i;
                    lightMass = mass;
                }

                if (heavyMass == 0.0 || mass > heavyMass)
                {
                    heavyComponentIndex = i;
                    heavyMass = mass;
                }
            }

            // Quant match implies that if the XICs are very close together (within 0.1), they must not be resolvable
            if (Math.Abs(heavyMass - lightMass) < 0.1)
            {
                // Unresolvable components fall back to list order, first as light and last as
                // heavy; masses 1000.05 and 1000.10 differ by 0.05 and take this branch.
                lightComponentIndex_ = 0;
                heavyComponentIndex_ = ComponentsCount - 1;
            }
            else
            {
                lightComponentIndex_ = lightComponentIndex;
                heavyComponentIndex_ = heavyComponentIndex;
            }
        }

        /// <summary>
        /// Handles notification of changes on the ISource object 
        /// </summary>
        protected virtual void source_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Listeners re-read both properties, since a newly loaded source can change what they
            // return.
            raisePropertyChanged("IsSourceLoaded");
            raisePropertyChanged("Peptides");
        }

        protected void raisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            dispose(true);
        }

        /// <summary>
        /// Exceptions while finding the source are swallowed so that disposing never throws.
        /// </summary>
        protected virtual void dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    if (Search != null && Search.ProjectManager.IsIndependentMultifile)
                        Search.ProjectManager.GetProject(QuantMatch.getDataSourceId()).Sources.First().PropertyChanged -= source_PropertyChanged;
                }
                catch
                {
                }
            }
        }
        #endregion
    }


    /// <summary>
    /// this is a MS1QuantMatch where all the properties are loaded on-demand, and cache in files on-disk,
    /// rather than preloaded in MS1QuantMatch's constructor to alleviate high memory usage with lfq and replicate
    /// projects.
    /// </summary>
    public class MemoryEfficientReplicateQuantMatch : MS1QuantMatch
    {
        /// <summary>
        /// Computed once on first read and kept for the object's lifetime.
        /// </summary>
        private int? noFilesMatched_;
        /// <summary>
        /// Null until IsFractionated is first read.
        /// </summary>
        private bool? fractionated_;

        public override bool IsSourceLoaded
        {
            get
            {
                // Counts as loaded when at least one of the sources returned by GetSource is
                // loaded.
                return PurifierApiExtensionMethods.PurifierApiExtensionMethods.GetSource(this).Where(s => s.IsLoaded).Count() > 0;
            }
        }

        public int NumberOfFilesMatched
        {
            get
            {
                if (!noFilesMatched_.HasValue)
                {
                    // Adds up identified file indexes per component, so components with 3 and 1
                    // indexes give 4; a file identified for two components counts twice.
                    var count = ComponentsCount;
                    var agg = 0;
                    for (var i = 0; i < count; ++i)
                    {
                        var component = GetComponent(i);
                        agg += component.IdentifiedFileIndexes.Length;
                    }

                    noFilesMatched_ = agg;
                }

                return noFilesMatched_.Value;
            }
        }

        public bool IsFractionated
        {
            get
            {
                if (!fractionated_.HasValue)
                {
                    // The method counts as fractionated as soon as one of its components has more
                    // than one file index; the answer is then kept.
                    fractionated_ = false;

                    var componentNames = Search.QuantitationMethod.GetComponentNames();

                    foreach (var component in componentNames)
                    {
                        var quantComponent = Search.QuantitationMethod.getComponentByName(component);

                        if (quantComponent.getNumberOfFileIndexes() > 1)
                        {
                            fractionated_ = true;
                            break;
                        }
                    }
                }

                return fractionated_.Value;
            }
        }

        public MemoryEfficientReplicateQuantMatch(Search search, QuantitationProtein protein, ms_ms1quant_match match)
            : base(search, protein, match)
        {
            foreach (var source in PurifierApiExtensionMethods.PurifierApiExtensionMethods.GetSource(this))
            {
                // Removing before adding keeps at most one handler from this object on each
                // source, even if the base constructor already attached one to it.
                source.PropertyChanged -= source_PropertyChanged;
                source.PropertyChanged += source_PropertyChanged;
            }
        }

        /// <summary>
        /// fix for refreshing grid containing these types of objects when 
        /// a source is loaded on-demand.
        /// </summary>
        protected override void source_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // we don't raise for non-fractionated multifile projects, otherwise the
            // app will freeze since quant match info has already been cached out, and we
            // don't need to refresh.
            // we do raise for fractionated because we don't know ahead of time which fraction
            // needs to be loaded based on isolationtime, so launching the quant breakdown dialog
            // at a particular range, will refresh multiple times as isolationtime's become closer
            // together.
            if (IsFractionated)
            {
                raisePropertyChanged("IsSourceLoaded");
                raisePropertyChanged("Peptides");
            }
        }

        /// <summary>
        /// Detaches from every source returned by GetSource, swallowing errors the same way as the
        /// base.
        /// </summary>
        protected override void dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    foreach (var source in PurifierApiExtensionMethods.PurifierApiExtensionMethods.GetSource(this))
                    {
                        source.PropertyChanged -= source_PropertyChanged;
                    }
                }
                catch
                {
                }
            }
        }
    }
}
