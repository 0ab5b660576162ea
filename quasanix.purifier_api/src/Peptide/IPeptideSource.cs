namespace quasanix.purifier_api.Peptide
{
    /// <summary>
    /// A search result entry that can be turned into a peptide, together with its accession and its
    /// database index.
    /// </summary>
    public interface IPeptideSource
    {
        string Accession { get; }
        int DatabaseIndex { get; }
        IPurifierPeptide ToPeptide();
        IProjectManager GetPeptideProjectManager();

        /// <summary>
        /// PeakList must be loaded to acces peptides created from spectral libraries. 
        /// The spectra to which peptides are connected are stored in the matched_peptide_set_peptide 
        /// PerformedSearchResults.xml file.
        /// </summary>
        PeakList GetPeptidePeakList();
    }
}
