/*
 * Keeps an observable list of quantitation proteins, built from a search's peptide summary, for a
 * grid to bind to. Assigning SEARCH clears the list and moves change handlers from the old search
 * and its quantitation results to the new ones. If the results are valid and loaded, it walks
 * every hit in the quantified range and each hit's family proteins, adding those with peptide
 * quantitation matches. Two handlers react to "Loaded" changes: a results load rebuilds the list
 * by assigning the search away and back, and any search change drops the search. Work started off
 * the UI thread is passed to the UI thread before it touches the list or the search.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

using quasanix.msparser;

using quasanix.purifier_api;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.Protein;
using quasanix.purifier_api.Results;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.Utils;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Utilities;
using PurifierApiExtensionMethods;


namespace quasanix.purifier.gui
{
    /// <summary>
    /// 
    /// This class holds the underlying data model for a quantitation protein table grid control.
    /// 
    /// </summary>
	public class ProteinTableData
	{
		#region Data

		/// <summary>
		/// Created once in the constructor and never replaced, only cleared and refilled, so a
		/// binding to PROTEINS stays attached across searches.
		/// </summary>
		private ObservableCollection<QuantitationProtein> quantitationProteins_;

		/// <summary>
		/// The bound search. While it is set, search__PropertyChanged is subscribed to it and, when
		/// it has results, quantitationResults_PropertyChanged to its QuantitationResults.
		/// </summary>
		private Search search_;

		#endregion
		
		#region Public Interface

		/// <summary>
		/// The collection of quantitation proteins.
		/// This propert is used in the XAML binding for the
		/// protein grid and provides the main entry point for the
		/// quantitation results data.  
		/// </summary>
		public ObservableCollection<QuantitationProtein> PROTEINS
		{
			get
			{
                return quantitationProteins_;
			}
		}

        /// <summary>
        /// 
        /// Construct a new protein table data model instance.
        /// 
        /// </summary>
        public ProteinTableData()
		{
            quantitationProteins_ = new ObservableCollection<QuantitationProtein>();
		}

        /// <summary>
        /// Get/set the search.  If this is null, or the this search is not loaded, then no data.
        /// </summary>
        public Search SEARCH
        {
            get
            {
                return search_;

            }

            set
            {
                // Every assignment empties the grid first, null included, so rows from an earlier
                // search never remain.
                PROTEINS.Clear();

                // If a search is already bound, a null or unloaded value replaces it after the old
                // handlers are removed, and no handlers are added for it. If no search is bound,
                // an unloaded value falls through to the branch below and is subscribed to.
                if (value == null || !value.Loaded)
                {
                    if (search_ != null)
                    {
                        search_.PropertyChanged -= search__PropertyChanged;

                        if (search_.QuantitationResults != null)
                        {
                            search_.QuantitationResults.PropertyChanged -= quantitationResults_PropertyChanged;
                        }

                        search_ = value;

                        return;
                    }
                }

                if (value != null)
                {
                    // Handlers are removed before they are added, so assigning the same search
                    // again does not attach them twice.
                    if (search_ != null)
                    {
                        search_.PropertyChanged -= search__PropertyChanged;

                        if (search_.QuantitationResults != null)
                        {
                            search_.QuantitationResults.PropertyChanged -= quantitationResults_PropertyChanged;
                        }
                    }

                    search_ = value;
                    search_.PropertyChanged += search__PropertyChanged;

                    if (search_.QuantitationResults != null)
                    {
                        search_.QuantitationResults.PropertyChanged += quantitationResults_PropertyChanged;
                    }

                    ms_peptidesummary summary = value.PeptideSummary;

                    QuantitationData qd = value.QuantitationResults;
                    // Only valid, loaded results fill the list. Invalid results that have an
                    // msparser results object report that object's last error, and in every other
                    // case the list stays empty.
                    if (qd != null && qd.IsValid && qd.Loaded)
                    {
                        using (PurifierProgressWrapper ppw
                                   = new PurifierProgressWrapper(1,
                                                                 quasanix
                                                                    .purifier
                                                                    .gui
                                                                    .resources
                                                                    .Purifier
                                                                    .IDS_POPULATING_QUANT_TABLE))
                        {
                            // The work is shown as one indeterminate step, and the progress
                            // wrapper is disposed when the using block ends.
                            ppw.UpdateProgressIndeterminate(string.Empty, ProgressStatus.StepStart);

                            PurifierNumberRanges quantitationRange
                                = qd.QuantifiedRange;

                            int numHits = summary.getNumberOfHits();
                            // Hit numbers start at 1 and run up to numHits inclusive.
                            for (int ih = 1; ih <= numHits; ih++)
                            {
                                // A null range lets every hit through. Otherwise only hit numbers
                                // the range accepts are added.
                                if (quantitationRange == null
                                    || quantitationRange.InRange(ih))
                                {
                                    msparser.ms_protein protein = summary.getHit(ih);

                                    // The first family member after the hit's own protein is at
                                    // index 1. If it is null the hit has no family, and family
                                    // becomes 0. The walk then stops after the hit protein itself,
                                    // since index 0 would hand it back again.
                                    int family
                                        = summary.getNextFamilyProtein(ih, 1)
                                          == null
                                              ? 0
                                              : 1;

                                    // True until the first protein of this hit is added, whether
                                    // that is the hit protein or a family member. That protein
                                    // passes true to ClearAnyCachedQuantitationValues.
                                    bool firstMatch = true;

                                    while (protein != null)
                                    {
                                        PurifierProteinMascot mp
                                            = value.ProteinsManager.GetProtein(protein);

                                        if (mp != null
                                            && mp.HasPeptideQuantitationMatches())
                                        {
                                            // A QuantitationProtein already held by
                                            // ProteinsManager is reused and always cleared with
                                            // firstMatch. Otherwise a new wrapper is made, and it
                                            // is cleared only when it is the hit's first match.
                                            if (mp is QuantitationProtein)
                                            {
                                                (mp as QuantitationProtein).ClearAnyCachedQuantitationValues
                                                    (firstMatch);
                                                PROTEINS.Add(mp as QuantitationProtein);
                                            }
                                            else
                                            {
                                                QuantitationProtein qp
                                                    = new QuantitationProtein(protein, value);
                                                if (firstMatch)
                                                {
                                                    qp.ClearAnyCachedQuantitationValues(firstMatch);
                                                }
                                                PROTEINS.Add(qp);
                                            }

                                            firstMatch = false;
                                        }

                                        // family grows by one on each step until
                                        // getNextFamilyProtein returns null. Example: for a hit
                                        // with two family members, the loop visits the hit, then
                                        // index 1 (family becomes 2), then index 2 (family becomes
                                        // 3), and index 3 gives null, which ends the loop.
                                        protein
                                            = family == 0
                                                  ? null
                                                  : summary.getNextFamilyProtein(ih, family++);
                                    }
                                }
                            }
                        }
                    }
                    else if (qd != null && !qd.IsValid
                             && qd.MsParserQuantitationResults != null)
                    {
                        // The report carries both the parser's last error text and its error code.
                        GUIUtils.ReportError(ErrorCodes_e.WRAPPER_MS_2arg_RES_QUANT_READ
                                                         .GetErrorString(qd.MsParserQuantitationResults
                                                                           .getLastErrorString(),
                                                                        qd.MsParserQuantitationResults
                                                                          .getLastError()));
                    }
                }
            }
        }

        /// <summary>
        /// 
        /// Handle property changed events for a search prior to it having loaded a results file.
        /// 
        /// </summary>
        private void quantitationResults_PropertyChanged
                            (object sender, PropertyChangedEventArgs e)
        {
            // Only QuantitationData senders are handled, and other events are ignored.
            if (sender is QuantitationData)
            {
                QuantitationData data = sender as QuantitationData;

                // search__PropertyChanged clears search_ but leaves this handler on the results. A
                // later results change then rebinds to the results' own search, and the handler is
                // removed first because the setter adds it again.
                if (SEARCH == null)
                {
                    if (GUIUtils.IsUIThread)
                    {
                        data.PropertyChanged -= quantitationResults_PropertyChanged;

                        SEARCH = data.Search;
                    }
                    else
                    {
                        PurifierGUISettings.PurifierApplication.InvokeOnUIThread
                            (() =>
                                      {
                                          data.PropertyChanged -= quantitationResults_PropertyChanged;

                                          SEARCH = data.Search;
                                      });

                        // Off the UI thread the rebind is queued and the "Loaded" check below is
                        // skipped for this event. The queued assignment still fills the list if
                        // the results are loaded.
                        return;
                    }
                }

                // On a load, assigning null and then the same search detaches the old handlers,
                // clears the list, rebuilds it and subscribes again. On an unload, only the list
                // is cleared, and the search and its handlers stay in place.
                if (e.PropertyName == "Loaded")
                {
                    if (GUIUtils.IsUIThread)
                    {
                        if (data.Loaded)
                        {
                            // Kept in a local because assigning null sets search_ to null.
                            Search s = search_;
                            SEARCH = null;
                            SEARCH = s;
                        }
                        else
                        {
                            PROTEINS.Clear();
                        }
                    }
                    else
                    {
                        // The same steps as the UI-thread branch, passed to the UI thread.
                        PurifierGUISettings.PurifierApplication.InvokeOnUIThread
                            (() =>
                                      {
                                          if (data.Loaded)
                                          {
                                              Search s = search_;
                                              SEARCH = null;
                                              SEARCH = s;
                                          }
                                          else
                                          {
                                              PROTEINS.Clear();
                                          }
                                      });
                    }
                }
            }
        }

        /// <summary>
        /// A linear scan of the list as currently displayed. With a database, the DB must match as
        /// well. It returns the first match in list order, or null when there is none.
        /// </summary>
        public QuantitationProtein FindProteinByAccession(string accession, int? database = null)
        {
            return quantitationProteins_.Where
                (p => database.HasValue
                          ? p.Accession == accession && p.DB == database.Value
                          : p.Accession == accession).FirstOrDefault();
        }

		#endregion 

        #region Private Interface

        /// <summary>
        /// 
        /// Handle the property changed event for a search, so we can check for when the
        /// search results file gets unloaded and unbind us when it does.
        /// 
        /// </summary>
        private void search__PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // It reacts to any "Loaded" change on the bound search, whatever the new value, and
            // ignores events from a search that has already been replaced.
            if (e.PropertyName == "Loaded" && sender == search_)
            {
                if (GUIUtils.IsUIThread)
                {
                    PROTEINS.Clear();

                    search_.PropertyChanged -= search__PropertyChanged;
                    search_ = null;
                }
                else
                {
                    // The handler is removed at once on this thread, while the list clear and the
                    // search reset are passed to the UI thread.
                    search_.PropertyChanged -= search__PropertyChanged;

                    PurifierGUISettings.PurifierApplication.InvokeOnUIThread
                        (() =>
                                 {
                                     PROTEINS.Clear();

                                     search_ = null;
                                 });
                }
            }
        }

		#endregion
    }
}
