/*
 * Declares one peptide match in a quantitation result: its protein, search, modifications, key and
 * peptides. Ratio values are read and written through a two-integer indexer or fetched by ratio
 * name.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using quasanix.msparser;
using quasanix.purifier_api.Peptide;

namespace quasanix.purifier_api.Results
{
    public interface IQuantitationPeptideMatch
    {
        QuantitationProtein Protein { get; }

        /// <summary>
        /// The indexer takes a ratio and a property index and gets or sets an untyped object, so
        /// callers must cast the value.
        /// </summary>
        object this[int ratio, int property] { get; set; }
        Search Search { get; }

        string Modifications { get; }

        bool IsSourceLoaded { get; }

        bool HasPeptides { get; }

        IEnumerable<IPurifierPeptide> Peptides { get; }

        /// <summary>
        /// Gets observable collection of peptide associated with peptide match.
        /// </summary>
        ObservableCollection<IPurifierPeptide> ObservablePeptides { get; }

        /// <summary>
        /// Peptide key
        /// </summary>
        ms_peptide_quant_key Key { get; }

        ms_peptide_quant_ratio GetRatio(string ratioName);    
        bool? IsUsedInAverageCalculation { get; }
    }
}
