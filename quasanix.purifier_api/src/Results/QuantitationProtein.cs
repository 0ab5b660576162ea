/*
 * Wraps a protein hit and gives quantitation views of it: per-ratio summary cells, MS1 or MS2
 * peptide matches, and average-protocol figures. The ratio table and both match lists are built
 * lazily on first read and cached in fields. They are dropped by ClearQuantitationData, which runs
 * when the quantitation data raises IsDelete or Loaded, and are rebuilt on the next read. The MS2
 * matches built here keep a reference back to this protein and call RefreshQuantitationData after
 * the user includes or excludes a ratio. Average-protocol reads also mark each MS1 match as used
 * or unused in the average. Dispose and clearing both dispose the MS2 matches.
 */
using quasanix.msparser;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Peptide;
using quasanix.purifier_api.Protein;
using PurifierApiExtensionMethods;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace quasanix.purifier_api.Results
{
  public class QuantitationProtein : PurifierProteinMascot, INotifyPropertyChanged
  {
    /// <summary>
    /// One row per report ratio, each holding five cells indexed by RatioColumnType. A null value
    /// means the table is not built yet.
    /// </summary>
    private object[][] aRatioValues_ = null;
    private List<MS1QuantMatch> ms1QuantPeptides_ = null;
    private List<MS2QuantMatchPeptide> ms2QuantPeptides_ = null;

    /// <summary>
    /// Hides the inherited member of the same name. RaisePropertyChanged in this class invokes only
    /// handlers attached to this declaration.
    /// </summary>
    new public event PropertyChangedEventHandler PropertyChanged;

    public bool IsMS1Quantitation
    {
      get
      {
        // Reports false whenever the search is missing, disposed, or has no quantitation results.
        if (SearchResult == null ||
            SearchResult.QuantitationResults == null || 
            SearchResult.Disposed)
          return false;

        return SearchResult.QuantitationMethod.IsMS1QuantMethod();
      }
    }

    public bool IsMS2Quantitation
    {
      get
      {
        if (SearchResult == null ||
            SearchResult.QuantitationResults == null || 
            SearchResult.Disposed)
          return false;

        return SearchResult.QuantitationMethod.IsMS2QuantMethod();
      }
    }

    public bool IsAverageReference
    {
      get
      {
        try
        {
          // True only under an average protocol, when the reference protein has this accession and
          // database. A NullReferenceException anywhere in the check is treated as false.
          if (Quantitation != null  && Quantitation.IsAverage && SearchResult != null && !SearchResult.Disposed)
          {
            IPurifierProtein avProtein = Quantitation.AverageReferenceProtein;
            return avProtein != null && 
                   avProtein.Accession == this.Accession &&
                   avProtein.GetDatabase() == this.GetDatabase();
          }
        }
        catch (NullReferenceException)
        {
        }
        return false;
      }
      set
      {
        // Acts only when the requested value differs from the current state. It then passes this
        // protein and the protocol's reference amount to SetAverageReferenceProtein and refreshes.
        if (Quantitation.IsAverage && IsAverageReference != value)
        {
          Quantitation.SetAverageReferenceProtein(this, Quantitation.GetQuantitationMethod().getProtocol().getAverage().getReferenceAmount().ToDouble(1d), true);
          RefreshQuantitationData();
        }
      }
    }

    public long? AverageIntensity
    {
      get
      {
        try
        {
          if (Quantitation != null && Quantitation.IsAverage && SearchResult != null && !SearchResult.Disposed)
          {
            ms_peptide_quant_key_vector activeKeys = new ms_peptide_quant_key_vector();
            ms_peptide_quant_key_vector inactiveKeys = new ms_peptide_quant_key_vector();
            int numUsed = 0;
            double avgIntsity = 0;
            // The call fills the average intensity and reports success. On failure the result is
            // null.
            if(Quantitation.MS1QuantitationResults.getAveragePeptideIntensity(Accession, DB, ref avgIntsity, ref numUsed, activeKeys, inactiveKeys))
              return (long)Math.Round(avgIntsity);
            else
              return null;
          }
        }
        catch (NullReferenceException)
        {
        }
        return null;
      }
    }

    public double? AverageAmount
    {
      get
      {
        try
        {
          if (Quantitation != null  && Quantitation.IsAverage && SearchResult != null && !SearchResult.Disposed)
          {
            // The empty ratio name selects the protein's average result.
            ms_protein_quant_ratio ratio = Quantitation.MS1QuantitationResults.getProteinRatio(this.Accession, this.DB, "");
            // Also updates IsUsedInAverageCalculation on the MS1 matches as a side effect of
            // reading this property.
            setAveragePeptidesUsed(ratio);
            // A value of 0 with sample size 0 is treated as no result and returns null.
            return ratio.getValue() == 0 && ratio.getSampleSize() == 0 ? (double?)null  : ratio.getValue();
          }
        }
        catch (NullReferenceException)
        {
        }
        return null;
      }
    }

    public QuantitationData Quantitation
    {
      get
      {
        // Null when the search is missing, disposed, or has no quantitation results. Most members
        // here guard on this.
        return SearchResult != null && SearchResult.QuantitationResults != null && !SearchResult.Disposed ? SearchResult.QuantitationResults : null;
      }
    }

    public List<MS1QuantMatch> MS1QuantitationPeptides
    {
      get
      {
        if (ms1QuantPeptides_ == null)
        {
          // The empty list is cached even when the search has no MS1 data, so no retry happens
          // until ClearQuantitationData.
          ms1QuantPeptides_ = new List<MS1QuantMatch>();
          if (SearchResult != null && !SearchResult.Disposed && SearchResult.Ms1Quantitation != null)
          {
            ms_protein protein = this.MascotProtein;
            int query = protein.getHitNumber();
            int memberNumber = protein.getMemberNumber();
            int count = SearchResult.Ms1Quantitation.getNumMatchesForHit(query, memberNumber);
            List<MS1QuantMatch> list = new List<MS1QuantMatch>();
            // Matches for a hit are numbered from 1 to count inclusive.
            for (int i = 1; i <= count; i++)
            {
              ms_ms1quant_match match = SearchResult.Ms1Quantitation.getMatchForHit(i, query, memberNumber);
              MS1QuantMatch pq = SearchResult.IsMergedSearch() && SearchResult.QuantitationMethod.IsReplicate() ? (MS1QuantMatch)new MemoryEfficientReplicateQuantMatch(SearchResult, this, match) : new MS1QuantMatch(SearchResult, this, match);
              list.Add(pq);
            }
            // Sorted ascending by LightMrCalc.
            ms1QuantPeptides_ = list.OrderBy(p => p.LightMrCalc).ToList();

            if (IsAverageReference)
              setAveragePeptidesUsed();
          }
        }

        return ms1QuantPeptides_;
      }
    }

    public IEnumerable<MS2QuantMatchPeptide> MS2QuantitationPeptides
    {
      get
      {
        if (SearchResult != null && !SearchResult.Disposed && SearchResult.Ms2Quantitation != null)
        {
          // On the first enumeration the cache is filled while the matches are being yielded.
          // Later enumerations replay the list.
          if (ms2QuantPeptides_ == null)
          {
            ms2QuantPeptides_ = new List<MS2QuantMatchPeptide>();
            ms_protein protein = this.MascotProtein;
            ms_peptide_quant_key_vector peptides = SearchResult.Ms2Quantitation.getPeptideQuantKeys(this.Accession, this.DB);
            for (int i = 0; i < peptides.size(); i++)
            {
              int query = 0, rank = 0;
              // Keys that do not give a query and rank are skipped.
              if (peptides[i].getQueryAndRank(out query, out rank)) {
                // Each match may subscribe to a source event, so cached matches are disposed when
                // the cache is cleared.
                MS2QuantMatchPeptide pq = new MS2QuantMatchPeptide(query, rank, SearchResult, this);
                ms2QuantPeptides_.Add(pq);
                yield return pq;
              }
            }
          }
          else
          {
            foreach (MS2QuantMatchPeptide peptide in ms2QuantPeptides_)
              yield return peptide;
          }
        }
      }
    }

    public IEnumerable<IQuantitationPeptideMatch> QuantitationPeptides
    {
      get
      {
        if (SearchResult != null && !SearchResult.Disposed)
        {
          if (SearchResult.QuantitationResults == null)
            yield break;

          // Chooses the MS1 or MS2 list from the quantitation method's type. Any other method
          // yields nothing.
          if (IsMS1Quantitation)
          {
            foreach (MS1QuantMatch match in MS1QuantitationPeptides)
              yield return match;
          }
          else if (IsMS2Quantitation)
          {
            foreach (MS2QuantMatchPeptide match in MS2QuantitationPeptides)
              yield return match;
          }
        }
      }
    }
    
    public int QuantitationPeptidesCount
    {
      get
      {
        if (SearchResult == null || SearchResult.Disposed || SearchResult.QuantitationResults == null)
          return 0;

        if (IsMS1Quantitation)
          return this.MS1QuantitationPeptides.Count;
        else if (IsMS2Quantitation)
          return MS2QuantitationPeptides.Count();

        return 0;
      }
    }

    public object this[int iRatio, int iProperty]
    {
      get
      {
        try
        {
          // The table is rebuilt when it is null. If the method has no report ratios it stays
          // null, so the rebuild is tried again on every read.
          if (aRatioValues_ == null || aRatioValues_.Length == 0)
            cacheQuantitationData();

          object retVal = string.Empty;

          // Out-of-range indices give string.Empty, while a missing ratio gives null cells.
          // Exceptions are logged and also give string.Empty.
          if (aRatioValues_ != null && iRatio < aRatioValues_.Length && aRatioValues_[iRatio] != null && aRatioValues_[iRatio].Length > iProperty)
            retVal = aRatioValues_[iRatio][iProperty];

          return retVal;
        }
        catch (Exception e)
        {
          ms_loggingmonitor.getDefaultMonitor().LogException(e, ms_loggingmonitor.Source_e.UserInterface, true);
          return string.Empty;
        }
      }
    }

    ///////////////////////////////////////////////
    // fields used explicitly for sorting - desktop
    public double sort_score
    {
      get
      {
        return MascotProtein.getScore();
      }
    }

    public double sort_mass
    {
      get
      {
        double mass;
        // Returns 0 when the manager cannot supply a mass.
        if (SearchResult.ProteinsManager.TryGetProteinMass(this, out mass))
          return mass;
        return 0;
      }
    }

    public double this[int iRatio, int iProperty, int iSortFlag]
    {
      get
      {
        double result = 0;

        // A boxed nullable with a value is stored as its plain type, so the type tests below match
        // stored doubles and ints.
        object o = this[iRatio, iProperty];

        if (o is double?)
        {
          double? o1 = o as double?;
          if (o1.HasValue)
            result = o1.Value;
        }
        else if (o is int?)
        {
          int? o2 = o as int?;
          if (o2.HasValue)
            result = o2.Value;
        }
        else
        {
          // Other values are converted to text and parsed. Booleans become "True" or "False",
          // which fail to parse, so they sort as 0, as do nulls and empty strings.
          string os = string.Concat(o);
          if (!string.IsNullOrWhiteSpace(os))
            double.TryParse(os, out result);
        }

        return result;
      }
    }

    public QuantitationProtein(ms_protein protein, Search result) : base(protein, result)
    {
    }

    /// <summary>
    /// Gets the specified ratio for the protein.
    /// Returns an empty ms_protein_quant_Ratio if it does not have the ratio.
    /// </summary>
    /// <param name="ratioName"></param>
    /// <returns></returns>
    public ms_protein_quant_ratio GetRatio(string ratioName)
    {
      try
      {
        // Any exception produces a new, empty ratio for this accession, database and name.
        return Quantitation.GetProteinRatio(this, ratioName);
      }
      catch (Exception)
      {
        return new ms_protein_quant_ratio(Accession, DB, ratioName);
      }
    }

    private void cacheQuantitationData()
    {
      if (SearchResult == null || SearchResult.Disposed || Quantitation == null)
        return;

      // Removing the handler before adding it keeps a single subscription however often the table
      // is rebuilt.
      Quantitation.PropertyChanged -= quantitation_PropertyChanged;
      Quantitation.PropertyChanged += quantitation_PropertyChanged;

      ms_quant_method method = Quantitation.GetQuantitationMethod();
      if (method == null)  return;

      int recordCount = method.getNumberOfReportRatios();

      if (recordCount > 0)
      {
        // The ratio type is compared without regard to case. Weighted ratios get no standard
        // deviation, are never highly significant, and are always flagged as log.
        bool isWeighted = (method.getProteinRatioType().ToLower().Equals("weighted"));

        aRatioValues_ = new object[recordCount][];

        for (int index = 0; index < recordCount; index++)
        {
          ms_quant_ratio retRatio = method.getReportRatioByNumber(index);

          ms_protein_quant_ratio protein_quant_ratio = Quantitation.GetProteinRatio(Accession, DB, retRatio.getName());
          aRatioValues_[index] = new object[] { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty };

          if (!protein_quant_ratio.isMissing())
          {
            aRatioValues_[index][(int)RatioColumnType.EnumRatio] = protein_quant_ratio.getValue();
            double? standardDeviation = null;
            // The standard deviation is given only when there is more than one sample, and is
            // otherwise left null.
            if (!isWeighted && protein_quant_ratio.getSampleSize() > 1)
              standardDeviation = protein_quant_ratio.getStandardDeviation();

            aRatioValues_[index][(int)RatioColumnType.EnumStDev] = standardDeviation;
            // Counts distinct active peptide keys when MS1 results exist, and otherwise uses the
            // ratio's sample size.
            int? peptideCount = Quantitation.MS1QuantitationResults != null ? (int?)Quantitation.MS1QuantitationResults.countDistinctPeptides(protein_quant_ratio.getActiveKeys()) : (int)protein_quant_ratio.getSampleSize();
            aRatioValues_[index][(int)RatioColumnType.EnumPeptideCount] = peptideCount;

            bool? highSignificance = (isWeighted == false && protein_quant_ratio.isLogNormal() && protein_quant_ratio.isSignificant() && protein_quant_ratio.getSampleSize() > 1)
                                          ? true as bool?
                                          : false as bool?;


            if (highSignificance.HasValue && highSignificance.Value)
            {
              double? stDev = standardDeviation;
              double insignificantStdDevInLogFloatPrecision = 1.0;
              // High significance is withdrawn when the deviation is exactly 1.0, the value is
              // exactly 1, and the hypothesis p-value is 0 or less.
              if (stDev.GetValueOrDefault() == insignificantStdDevInLogFloatPrecision && stDev.HasValue && protein_quant_ratio.getValue() == 1 && protein_quant_ratio.getHypothesisPvalue() <= 0.0)
                highSignificance = false as bool?;
            }


            aRatioValues_[index][(int)RatioColumnType.EnumHSig] = highSignificance;
            aRatioValues_[index][(int)RatioColumnType.EnumLog] = isWeighted || protein_quant_ratio.isLogNormal();


          }
          else
          {
            // A missing ratio gets null in all five cells, so it can be told apart from the
            // string.Empty cells of an unbuilt or out-of-range entry.
            aRatioValues_[index][(int)RatioColumnType.EnumRatio] = null;
            aRatioValues_[index][(int)RatioColumnType.EnumStDev] = null;
            aRatioValues_[index][(int)RatioColumnType.EnumPeptideCount] = null;
            aRatioValues_[index][(int)RatioColumnType.EnumHSig] = null;
            aRatioValues_[index][(int)RatioColumnType.EnumLog] = null;
          }
        }
      }
    }

    void quantitation_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Reacts only to "IsDelete" or "Loaded": it drops every cache and tells bindings to re-read
      // the match list.
      if (e.PropertyName == "IsDelete" || e.PropertyName == "Loaded")
      {
        ClearQuantitationData();
        RaisePropertyChanged("QuantitationPeptides");
      }
    }

    internal void ClearQuantitationData(bool raisePropertyChanged = false)
    {
      aRatioValues_ = null;
      if (ms1QuantPeptides_ != null)
        ms1QuantPeptides_.Clear();
      if (ms2QuantPeptides_ != null)
      {
        // Disposing the matches releases their source subscriptions before the list is dropped.
        foreach (var ms2peptide in ms2QuantPeptides_)
          ms2peptide.Dispose();
        ms2QuantPeptides_.Clear();
      }
      ms1QuantPeptides_ = null;
      ms2QuantPeptides_ = null;

      if (raisePropertyChanged)
        RaisePropertyChanged("Item[]");

      // The handler stays attached while the search is alive, so later reloads still clear the
      // caches. It is removed only when the search is gone, disposed, or deleted.
      if (SearchResult == null || SearchResult.Disposed || SearchResult.IsDelete)
      {
        if(SearchResult != null && SearchResult.QuantitationResults != null)
          SearchResult.QuantitationResults.PropertyChanged -= quantitation_PropertyChanged;
      }
    }

    /// <summary>
    /// Recalculates all quantitation data used in Protein Viewer, reload from db or search results
    /// </summary>
    internal void RefreshQuantitationData()
    {
      if (Quantitation != null)
      {
        // Under an average protocol, only the used flags and the average notifications are
        // refreshed, and the ratio table is left alone. Otherwise the table is rebuilt and the
        // indexer's bindings are notified.
        if (Quantitation.IsAverage)
        {
          setAveragePeptidesUsed();
          RaisePropertyChanged("AverageAmount"); //force any previews update
          RaisePropertyChanged("IsAverageReference");
        }
        else
        {
          aRatioValues_ = null;
          cacheQuantitationData();
          RaisePropertyChanged("Item[]");
        }
      }
    }

    private void RaisePropertyChanged([CallerMemberName]string property = "")
    {
      try
      {
        // A NullReferenceException raised by a handler is logged rather than passed on to the
        // caller.
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
      }
      catch (NullReferenceException e)
      {
        PurifierApiEnvironment.LoggingMonitor.LogException(e, ms_loggingmonitor.Source_e.UserInterface, PurifierApiEnvironment.IsLogExceptionStackTrace);
      }
    }

    private void setAveragePeptidesUsed(ms_protein_quant_ratio ratio = null)
    {
      if (Quantitation != null && Quantitation.IsAverage)
      {
        // AverageAmount passes in the ratio it already fetched, which avoids a second lookup.
        if (ratio == null)
          ratio = Quantitation.MS1QuantitationResults.getProteinRatio(Accession, DB, "");

        // An empty result (value 0, sample size 0) marks every MS1 match as unused.
        if (ratio.getValue() == 0 && ratio.getSampleSize() == 0)
        {
          foreach (var peptide in MS1QuantitationPeptides)
            peptide.IsUsedInAverageCalculation = false;
        }
        else
        {
          ms_peptide_quant_key_vector keys = ratio.getActiveKeys();
          foreach (var peptide in MS1QuantitationPeptides)
          {
            // Each match is found by scanning the active keys with CompareEquals, so n matches
            // against m keys costs n×m comparisons.
            ms_peptide_quant_key key = keys.GetEnumerator().Where(m => m.CompareEquals(peptide.QuantMatch.getKey())).FirstOrDefault();
            peptide.IsUsedInAverageCalculation = key != null;
          }
        }
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        if(ms2QuantPeptides_ != null)
          foreach (var ms2peptide in ms2QuantPeptides_)
            ms2peptide.Dispose();
      }

      // The base class is disposed whether or not disposing is true, unlike in the MS2 match
      // class.
      base.Dispose(disposing);
    }

  }
}
