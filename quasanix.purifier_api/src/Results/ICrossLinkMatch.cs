using quasanix.msparser;

namespace quasanix.purifier_api.Results
{
    public interface ICrossLinkMatch
    {        
        /// <summary>
        /// IsLooplink, IsMonolink and IsIntactCrosslink describe what kind of crosslink match this
        /// is.
        /// </summary>
        bool IsLooplink { get; }
        bool IsMonolink { get; }
        bool IsIntactCrosslink { get; }
        /// <summary>
        /// Reference to the Mascot crosslink schema list all possible crosslinker type attributes of the search
        /// </summary>
        ms_linker_site_vector InterLinkSites { get; }
        ms_modvector CrossLinkModifications { get; }
        /// <summary>
        /// The residue argument here and in the IsResidue methods below is a position within the
        /// peptide.
        /// </summary>
        ms_modification GetMonoLinkModification(int residue);
        bool IsResidueMonoLink(int residue);
        bool IsResidueLoopLinkStart(int residue);
        bool IsResidueLoopLinkEnd(int residue);
        /// <summary>
        /// Only meaningful for residues where IsResidueLoopLinkStart or IsResidueLoopLinkEnd is
        /// true.
        /// </summary>
        ms_linker_site GetLoopLinkSite(int residue);
        char GetLinkerSiteFromResidue(ms_linker_site site);
        char GetLinkerSiteToResidue(ms_linker_site site);
    }
}
