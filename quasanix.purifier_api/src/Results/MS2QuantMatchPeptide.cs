/*
 * Wraps one peptide match, identified by query and rank, from an MS2 quantitation result, and ties
 * it to the QuantitationProtein that created it. Per-ratio values are read live from the search's
 * quantitation results through a two-argument indexer. Include or exclude choices are written back
 * through the owning protein, which then rebuilds its cached figures. For merged searches the
 * constructor subscribes to the first source of the peptide's project and relays its IsLoaded
 * changes as IsSourceLoaded. Dispose removes that subscription, so every instance that subscribed
 * must be disposed.
 */
using quasanix.msparser;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Peptide;
using quasanix.purifier_api.Protein;
using PurifierApiExtensionMethods;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace quasanix.purifier_api.Results
{
  /// <summary>
  /// represents a MS2 quantitation peptide within a search result.
  /// </summary>
  public class MS2QuantMatchPeptide : PurifierPeptideMascot, IQuantitationPeptideMatch, INotifyPropertyChanged
  {
    /// <summary>
    /// Owning protein. It may be null, and then include or exclude writes do nothing and exclusion
    /// checks are made without an accession.
    /// </summary>
    public QuantitationProtein Protein
    {
      get
      {
        return protein_;
      }
      private set
      {
        protein_ = value;
      }
    }

    public Search Search {
      get {
        return SearchResult;
      }
    }

    /// <summary>
    /// Iterator that yields at most one peptide, looked up by Query and Rank in a loaded search. If
    /// the search is null or disposed, it disposes this match instead. That happens only when the
    /// sequence is enumerated, not when the property is read.
    /// </summary>
    public IEnumerable<IPurifierPeptide> Peptides
    {
      get
      {
        IPurifierPeptide peptide;
        if (Search != null && Search.Loaded && Search.PeptidesManager.GetPurifierPeptide(Query, Rank, out peptide))
          yield return peptide;
        else if (!disposed && (Search == null || Search.Disposed))
          this.Dispose();
        yield break;
      }
    }

    public System.Collections.ObjectModel.ObservableCollection<IPurifierPeptide> ObservablePeptides
    {
      // Builds a new collection on every read, so changes to it are not kept.
      get { return new System.Collections.ObjectModel.ObservableCollection<IPurifierPeptide>(Peptides); }
    }

    public bool HasPeptides
    {
      get {
        return true;
      }
    }

    public bool IsSourceLoaded
    {
      get
      {
        // ProjectIndex is set only by the constructor for merged searches. Without it, an
        // independent multifile project reports false, and any other project reports true.
        if (Search.ProjectManager.IsIndependentMultifile)
        {
          if (ProjectIndex.HasValue)
            return Search.ProjectManager.GetProject(ProjectIndex.Value).Sources.First().IsLoaded;
          return false;
        }
        return true;
      }
    }

    /// <summary>
    /// The ratio argument is the zero-based report ratio number. Property 0 gives the ratio value,
    /// with "###" for infinite and "---" for missing. Property 2 gives true when the ratio is not
    /// excluded. Any other property, or a ratio past the method's count, yields null.
    /// </summary>
    public object this[int ratio, int property]
    {
      get
      {
        object retVal = null;

        ms_quant_method method = Search.QuantitationMethod;
        if (ratio < method.getNumberOfReportRatios()) {

          ms_quant_ratio retRatio = method.getReportRatioByNumber(ratio);

          ms_peptide_quant_ratio peptideRatio = Search.QuantitationResults.GetPeptideRatio(new ms_peptide_quant_key(Query, Rank), retRatio.getName());

          switch (property)
          {
            case 0: //ratio
              if (peptideRatio.isInfinite())
                retVal = "###";
              else if (peptideRatio.isMissing())
                retVal = "---";
              else
                retVal = peptideRatio.getValue();
              break;

            case 2: //use
              retVal = !Search.QuantitationResults.IsPeptideRatioExcluded(new ms_peptide_quant_key(Query, Rank), retRatio.getName(),
                                                                      Protein != null ? Protein.Accession : null, Protein != null ? Protein.DB : 1, null);
              break;
          }
        }

        return retVal;
      }

      set
      {
        ms_quant_method method = Search.QuantitationMethod;

        // Only property 2 with a bool value is writable. Other writes are silently ignored.
        if (property == 2 && value is bool && ratio < method.getNumberOfReportRatios())
        {
          bool toIncludeRatio = (bool)value;
          ms_quant_ratio retRatio = method.getReportRatioByNumber(ratio);
          if (toIncludeRatio)
          {
            if (Protein != null)
            {
              Protein.Quantitation.IncludePeptideRatio(
                                  Protein.Accession,
                                  Protein.DB,
                                  retRatio.getName(),
                                  new ms_peptide_quant_key(Query, Rank));

              // Makes the protein rebuild its ratio table and raise change notifications, so views
              // bound to it show the new inclusion state.
              Protein.RefreshQuantitationData();
            }
          }
          else if (Protein != null)
          {
            Protein.Quantitation.ExcludePeptideRatio(
                                    Protein.Accession,
                                    Protein.DB,
                                    retRatio.getName(),
                                    new ms_peptide_quant_key(Query, Rank));

            Protein.RefreshQuantitationData();
          }
        }
      }
    }

    public string Modifications
    {
      get
      {
        return Search.Summary.getReadableVarMods(Query, Rank);
      }
    }

    public ms_peptide_quant_key Key
    {
      // Creates a new key on each read.
      get { return new ms_peptide_quant_key(Query, Rank); }
    }

    /// <summary>
    /// Indicates whether this match is used in the ratio calculation.
    /// This will most often reflect the DB filter.
    /// To determine whether a match has been included or excluded
    /// from the calculation use the MS1QuantMatchPeptide.QuantMatch
    /// if it is an MS1 Quantitation. However, for MS2 Quantitation
    /// matches, use MS2QuantMatchPeptide.IsSelectedForCalculation.
    /// Returns null if it cannot be determined that the peptide is
    /// used in the calculation.
    /// </summary>
    public bool? IsUsedInAverageCalculation
    {
      // MS2 matches never report this and always return null.
      get { return null; }
    }

    private QuantitationProtein protein_;

    public MS2QuantMatchPeptide(int query, int rank, Search result, QuantitationProtein protein)
      : base(query, rank, result)
    {
      Protein = protein;

      IPurifierPeptide peptide;
      // The lookup succeeds only for merged searches whose peptides manager knows this query and
      // rank. Only then is a handler attached, and Dispose detaches it.
      if (result.IsMergedSearch() && result.PeptidesManager.GetPurifierPeptide(query, rank, out peptide))
      {
        ProjectIndex = peptide.ProjectIndex;
        Search.ProjectManager.GetProject(ProjectIndex.Value).Sources.First().PropertyChanged += source_PropertyChanged;
      }
    }

    public ms_peptide_quant_ratio GetRatio(string ratioName)
    {
      return Search.QuantitationResults.GetPeptideRatio(Key, ratioName);
    }

    public event PropertyChangedEventHandler PropertyChanged;

    private void source_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Relays just the "IsLoaded" change, under this object's "IsSourceLoaded" name.
      if (e.PropertyName == "IsLoaded" && PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs("IsSourceLoaded"));
    }

    private void raisePropertyChanged(string property)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(property));
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        // Detaching needs the same project lookup as the constructor. Failures are swallowed so
        // that base disposal still runs.
        if (ProjectIndex.HasValue)
        {
          try
          {
            if(Search != null)Search.ProjectManager.GetProject(ProjectIndex.Value).Sources.First().PropertyChanged -= source_PropertyChanged;
          }
          catch { }
        }

        // Base disposal runs only when disposing is true.
        base.Dispose(disposing);
      }
    }
 }
}
