using System;
using System.Collections.Generic;
using quasanix.msparser;
using quasanix.purifier_api.config;
using quasanix.purifier_api.Results;
using quasanix.purifier_api.Sequence;

namespace quasanix.purifier_api.Peptide
{
    public interface IPurifierPeptide
    {
        /// <summary>
        /// Indicates whether the target peptide is a spectral library match, Purifier_SpectralLibrary, type.
        /// </summary>
        bool IsSpectralLibraryMatch { get; }
        /// <summary>
        /// For spectral library matches the project index of the peak list that scored the match, otherwise null.
        /// PeakList indexes are 0-based, the zero indexed peaklist is the first one.
        /// </summary>
        int? ProjectIndex { get; }
        /// <summary>
        /// For spectral library matches the peak list id that scored the match, otherwise null.
        /// PeakList ids are numbered from 1.
        /// </summary>
        int? PeakListId { get; }
        string Sequence { get; }
        string DecoratedSequence { get; }
        double MrCalc { get; }
        double MrExp { get; }
        double MoverZ { get; }
        double Delta { get; }
        double Expect { get; }
        /// <summary>
        /// IonScore and Charge are nullable, so a match may have neither. Check HasValue before
        /// using them.
        /// </summary>
        int? IonScore { get;  }
        int? Charge { get; }
        string ComponentStr { get; }
        /// <summary>
        /// Query and Rank identify the match within the search results.
        /// </summary>
        int Query { get; }
        int Rank { get; }
        string NeutralLossString { get; }
        bool IsValid { get; }
        PurifierPeptideType_e Type { get;  }
        PurifierSequence GetPurifierSequence(MascotConfigFiles msctConfig);
        /// <summary>
        /// This overload uses the fixed and variable modification lists it is given, instead of
        /// taking them from the peptide itself.
        /// </summary>
        PurifierSequence GetPurifierSequence(List<string> fixedMods, List<string> varMods, MascotConfigFiles msctConfig);
        vectori PrepareNeutralLossVector();
    }

    public enum PurifierPeptideType_e
    {
        Internal,
        Mascot,
    }
}
