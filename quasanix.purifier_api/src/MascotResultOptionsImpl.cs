/*
 * Answers Mascot result option queries from three sources: the captured display settings, the
 * msparser options read from DAT files, and the server description. Each typed getter switches on
 * its option enum and reads one field or call from one of these sources. Some settings enums are
 * first mapped to fixed integer codes. Each getter returns a fixed fallback when an option is not
 * handled, and the two flag values are logged as they are read.
 */
using System;
using quasanix.purifier_api;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.errors;
using PurifierApiExtensionMethods;

using mdroapi;
using quasanix.msparser;
using quasanix.msquantlib;
using Alphaleonis.Win32.Filesystem;

namespace quasanix.purifier_api
{
    /// <summary>
    /// An implementation of MascotResultOptions.
    /// </summary>
    public class MascotResultOptionsImpl : MascotResultOptions
    {

        // Class fields
        private ms_mascotoptions options_;
        /// <summary>
        /// Supplies most of the bool, double and int options as well as both flag words.
        /// </summary>
        private MascotSearchDisplaySettings settings_;
        /// <summary>
        /// Read only by getStringValue, for the server URL and version.
        /// </summary>
        private MascotServer server_;

        /// <summary>
        /// MascotResultOptionsImpl
        /// </summary>
        /// <param name="displayOptions">Captured Mascot search settings.</param>
        /// <param name="options">Mascot result options from DAT files.</param>
        /// <param name="server">Mascot server parameters.</param>
        public MascotResultOptionsImpl(MascotSearchDisplaySettings displayOptions, ms_mascotoptions options, MascotServer server)
        {
            // The constructor does no null checks, so a null argument only throws later, when a
            // getter reaches a case that dereferences it.
            settings_ = displayOptions;
            options_ = options;
            server_ = server;
        }

        public override bool getBoolValue(MascotResultOptions.BoolOptions_e option)
        {
            // Two Percolator options come from the DAT-file options and all the others from the
            // display settings.
            switch (option)
            {
                case MascotResultOptions.BoolOptions_e.OFFLINE_RESULTS_IS_PERCOLATOR:
                    return settings_.IsPercolator;
                case MascotResultOptions.BoolOptions_e.IS_PERCOLATOR_USE_PROTEINS:
                    return options_.isPercolatorUseProteins();
                case MascotResultOptions.BoolOptions_e.IS_PERCOLATOR_USE_RT:
                    return options_.isPercolatorUseRT();
                case MascotResultOptions.BoolOptions_e.IS_REQUIRE_BOLD_RED:
                    return settings_.IsRequireBoldRed;
                case MascotResultOptions.BoolOptions_e.IS_FAMILY_SHOW_SUBSETS:
                    return settings_.IsFamilyShowSubsets;
                case MascotResultOptions.BoolOptions_e.IS_SHOW_SAMESETS:
                    return settings_.IsShowSamesets;
                case MascotResultOptions.BoolOptions_e.IS_FAMILY_SHOW_SAMESETS:
                    return settings_.IsFamilyShowSamesets;
                case MascotResultOptions.BoolOptions_e.IS_LOAD_UNASSIGNED:
                    return settings_.IsLoadUnassigned;
                case MascotResultOptions.BoolOptions_e.IS_DISPLAY_ERRORTOL_PEPTIDES:
                    return settings_.IsDisplayErrorTolPeptides;
            }
            // Any bool option without a case above reports false.
            return false;
        }

        public override double getDoubleValue(MascotResultOptions.DoubleOptions_e option)
        {
            switch (option)
            {
                case MascotResultOptions.DoubleOptions_e.IGNOREIONSBELOW:
                    return settings_.IgnoreIonsBelow;
                case MascotResultOptions.DoubleOptions_e.MUDPIT_SWITCH:
                    return options_.getMudpitSwitch();
                case MascotResultOptions.DoubleOptions_e.SHOW_SUBSETS:
                    return settings_.ShowSubsets;
                case MascotResultOptions.DoubleOptions_e.SIGTHRESH:
                    return settings_.SignificanceThreshold;

            }
            // Any double option without a case above reports -1.
            return -1;
        }

        public override int getIntValue(MascotResultOptions.IntOptions_e option)
        {
            switch (option)
            {
                // MINPEPLENINPEPSUMMARY and PROTEINFAMILYSWITCH are read from the DAT-file
                // options. The remaining cases translate display-settings enums into integer
                // codes.
                case MascotResultOptions.IntOptions_e.MINPEPLENINPEPSUMMARY:
                    return options_.getMinPepLenInPepSummary();
                case MascotResultOptions.IntOptions_e.REPORTNUMBERHITS:
                    return settings_.ReportNumberHits;
                case MascotResultOptions.IntOptions_e.PROTEINFAMILYSWITCH:
                    return options_.getProteinFamilySwitch();
                case MascotResultOptions.IntOptions_e.PROTEINGROUPING:
                    // None maps to 0 and Family maps to 2. Every other grouping value falls
                    // through to 1.
                    if (settings_.ProteinGrouping == MascotSearchDisplaySettings.ProteinGrouping_e.None)
                    {
                        return 0;
                    }
                    else if (settings_.ProteinGrouping == MascotSearchDisplaySettings.ProteinGrouping_e.Family)
                    {
                        return 2;
                    }
                    return 1;
                case MascotResultOptions.IntOptions_e.PROTEINSCORING:
                    // BestScoringPeptide maps to 0 and MudPIT maps to 1. Any other scoring value
                    // falls through to the constant below.
                    if (settings_.ProteinScoring == MascotSearchDisplaySettings.ProteinScoring_e.BestScoringPeptide)
                    {
                        return 0;
                    }
                    else if (settings_.ProteinScoring == MascotSearchDisplaySettings.ProteinScoring_e.MudPIT)
                    {
                        return 1;
                    }
                    return 99999999;

                case MascotResultOptions.IntOptions_e.MATCH_OPTION_I:
                    // Note that SL_ONLY maps to 1 and INTEGRATED maps to 2, which is not the order
                    // in which they are tested.
                    if (settings_.SpectralLibraryMatchOptions == MascotSearchDisplaySettings.SpectralLibrary_e.FASTA_ONLY)
                    {
                        return 0;
                    }
                    else if (settings_.SpectralLibraryMatchOptions == MascotSearchDisplaySettings.SpectralLibrary_e.INTEGRATED)
                    {
                        return 2;
                    }
                    else if (settings_.SpectralLibraryMatchOptions == MascotSearchDisplaySettings.SpectralLibrary_e.SL_ONLY)
                    {
                        return 1;
                    }
                    // A spectral-library value outside the three tested ones breaks out of the
                    // switch, so it shares the -1 fallback.
                    break;
            }
            return -1;
        }

        public override uint getUnsignedIntValue(MascotResultOptions.UnsignedIntOptions_e option)
        {
            // Options other than FLAGS_1 and FLAGS_2 return this initial 0.
            uint value = 0;
            switch (option)
            {
                case MascotResultOptions.UnsignedIntOptions_e.FLAGS_1:
                    // Each flag word is logged under its own error code before it is returned.
                    value = settings_.getPeptideSummaryFlags1(true);
                    EnumerationExtensions.LogMessage(ErrorCodes_e.LOG_MSPARSER_FLAGS_1, ms_loggingmonitor.Source_e.SCRAM_SEARCH, value);
                    break;
                case MascotResultOptions.UnsignedIntOptions_e.FLAGS_2:
                    value = settings_.GetPeptideSummaryFlags2(true);
                    EnumerationExtensions.LogMessage(ErrorCodes_e.LOG_MSPARSER_FLAGS_2, ms_loggingmonitor.Source_e.SCRAM_SEARCH, value);
                    break;
            }
            return value;
        }

        public override string getStringValue(MascotResultOptions.StringOptions_e option)
        {
            switch (option)
            {
                case MascotResultOptions.StringOptions_e.MASCOTSERVERURL:
                    string url = server_.URL;
                    // Ensures exactly one trailing slash is present for callers that append paths.
                    // For example, a URL ending in "mascot" becomes "mascot/", and one already
                    // ending in "/" is left unchanged.
                    if (!url.EndsWith("/"))
                    {
                        url = string.Format("{0}/", url);
                    }
                    return url;
                case MascotResultOptions.StringOptions_e.MASCOTSERVERVERSION:
                    return server_.Version;
            }
            // String options without a case above return an empty string.
            return "";
        }
    }
}
