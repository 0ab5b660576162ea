// Stand-in for quasanix.msparser: the namespace-level enumerations and constants (where callers use several names for one meaning, the other names are aliases of it).
// Written from the names the callers use.
namespace quasanix.msparser
{
    public enum DATABASE_TYPE
    {
        AA_DB = 0,
        DNA_DB = 1,
        SOFT_DB = 2,
        DBTYPE_5FRAMETRANS_FASTA = DNA_DB,
        DBTYPE_FASTA = AA_DB,
        DBTYPE_SPECTRAL_LIBRARY = SOFT_DB,
        DBTYPE_DNA = DNA_DB,
        DBTYPE_SP_LIB = SOFT_DB,
        DBTYPE_PROT = AA_DB,
        _GENOME = DNA_DB,
        SpectraDB = SOFT_DB,
        ProtDB = AA_DB,
        FastaDB = AA_DB,
        SEQ_FILE_SPECLIB = SOFT_DB,
    }

    public enum MASS_TYPE
    {
        MASS_TYPE_MONO = 0,
        MASS_TYPE_AVE = 1,
        MONOISOTOPIC = MASS_TYPE_MONO,
        AVERAGE = MASS_TYPE_AVE,
    }

    public enum MOD_TYPES
    {
        MOD_TYPE_RESIDUE = 0,
        MOD_TYPE_N_TERM = 1,
        MOD_TYPE_C_TERM = 2,
        MOD_TYPE_N_PROTEIN = 3,
        MOD_TYPE_C_PROTEIN = 4,
        MOD_TYPE_N_TERM_RESIDUE = 5,
        MOD_TYPE_C_TERM_RESIDUE = 6,
        MOD_TYPE_N_PROTEIN_RESIDUE = 7,
        MOD_TYPE_C_PROTEIN_RESIDUE = 8,
        C_PROTEIN = MOD_TYPE_C_PROTEIN,
        C_PROTEIN_RESIDUE = MOD_TYPE_C_PROTEIN_RESIDUE,
        C_TERM = MOD_TYPE_C_TERM,
        C_TERM_RESIDUE = MOD_TYPE_C_TERM_RESIDUE,
        N_PROTEIN = MOD_TYPE_N_PROTEIN,
        N_PROTEIN_RESIDUE = MOD_TYPE_N_PROTEIN_RESIDUE,
        N_TERM = MOD_TYPE_N_TERM,
        N_TERM_RESIDUE = MOD_TYPE_N_TERM_RESIDUE,
        RESIDUE = MOD_TYPE_RESIDUE,
        MOD_TYPES_N_TERM = MOD_TYPE_N_TERM,
        MOD_TYPES_C_TERM = MOD_TYPE_C_TERM,
    }

    public static partial class StatusType_s
    {
        public const int PEAK_USED_IN_MULTIPLE_MATCHES = 0x1;
    }
}
