/*
 * Declares a protein with its sequence, termini, accession, optional score and peak list. It also
 * declares hooks that prepare modifications, and that count peptides or build modification vectors
 * over a start-end range.
 */
using quasanix.msparser;

namespace quasanix.purifier_api.Protein
{
    public interface IPurifierProtein
    {
        IProjectManager ProjectManager { get; }
        string NTerm { get; }
        string CTerm { get; }
        string PepNTerm { get; }
        string PepCTerm { get; }
        string Sequence { get; }
        string Accession { get; }
        long? Score { get; }
        PeakList PeakList { get; }
        void PrepareModsForDigest(ms_modvector fixedMods, ms_modvector varMods, IProjectManager manager = null);
        int GetPeptideCount(int start, int end);
        vectori CreateModVector(int index, int start, int end, ms_modvector selectedVariableMods = null);
    }
}
