using System.Xml;

using PurifierApiExtensionMethods;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.errors;

namespace quasanix.purifier_api.distillerdata {
    /// <summary>
    /// Distiller's Mascot file import options - accessed and set by 
    /// quasanix.msparser.MascotOptions.Get and .Set
    /// </summary>
    public class MascotImportOptions {

        /// <summary>
        /// Quantitation method
        /// </summary>
        public string QuantMethod { get; set; }

        /// <summary>
        /// Has Distiller been used before?
        /// </summary>
        public bool FirstTime { get; set; }

        /// <summary>
        /// Only import bold red results
        /// </summary>
        public bool RequireBoldRed { get; set; }

        /// <summary>
        /// Mascot setting Show sets of identical peptides in the Protein Summary panel
        /// </summary>
        public bool ShowSameset { get; set; }

        /// <summary>
        /// Mascot setting Show sub-set proteins (peptide set of one protein is fully 
        /// contained in the peptide set of another)
        /// </summary>
        public double ShowSubset { get; set; }

        /// <summary>
        /// Load full list of unassigned spectra as well as the limited list in the .dat file
        /// </summary>
        public bool LoadUnassignedList { get; set; }

        /// <summary>
        /// Scoring type: MOWSE or Simple
        /// </summary>
        public string ScoringType { get; set; }

        /// <summary>
        /// Mascot setting: lower limit for number of search results to return per query
        /// Takes precedence over Mascot setting maxhit.
        /// </summary>
        public int ReportTop { get; set; }

        /// <summary>
        /// Score cut off value in Distiller's blue options. Reset to the Mascot setting
        /// for ions score cut off.
        /// </summary>
        public int IonScoreCutOff { get; set; }

        /// <summary>
        /// Error tolerant peptide search used
        /// </summary>
        public bool ErrTolPeptide { get; set; }

        /// <summary>
        /// Protein grouping algorithm
        /// </summary>
        public string ProteinGrouping { get; set; }

        /// <summary>
        /// Distiller automatically uses Percolator on search results, so this setting is not necessary
        /// at present
        /// </summary>
        public bool Percolator { get; set; }

        /// <summary>
        /// Mascot setting minimum expectation value to report PSM. Takes precedence over ion score cut off
        /// </summary>
        public double ScoreExpectCutOff { get; set; }

        /// <summary>
        /// Mascot setting Show sets of identical peptides in the Protein Summary panel
        /// </summary>
        public bool ShowSamesetFamily { get; set; }

        /// <summary>
        /// Mascot setting Show sub-set proteins (peptide set of one protein is fully 
        /// contained in the peptide set of another)
        /// </summary>
        public bool ShowSubsetFamily { get; set; }

        /// <summary>
        /// Mascot setting for significance threshold.
        /// </summary>
        public double SignificanceThreshold { get; set; }

        /// <summary>
        /// Proteins and spectra with a sequence tag length greater than this threshold are considered identical
        /// </summary>
        public double MatchedRho { get; set; }

        /// <summary>
        /// ADVANCED FEATURE
        /// In TSM actual thresholds for  whether or not to show a combine the spectra to show only one
        /// XIC which is applied to all charges states in the assignment table
        /// </summary>
        public double AllChargeStatesThreshold { get; set; }

        /// <summary>
        /// Peaks above this intensity will be shown in the XIC panel
        /// </summary>
        public double XICThreshold { get; set; }

        /// <summary>
        /// Peaks with an XIC width after combining all isotopes above this value will not be displayed
        /// </summary>
        public double MaxXICWidthThreshold { get; set; }

        /// <summary>
        /// Controls the isolated precursor dot colouring in the XIC panel. A lower value
        /// will change colouring at a higher score, a higher value will lower the score threshold
        /// to get colouring.
        /// </summary>
        public double IsolatedPrecursorThreshold { get; set; }

        /// <summary>
        /// Value used to smooth
        /// </summary>
        public double XICSmooth { get; set; }

        /// <summary>
        /// Use simplified XIC display which doesn't show all peaks
        /// </summary>
        public bool SimpleRatio { get; set; }

        /// <summary>
        /// Mascot server setting controlling how libray search results are displayed:
        /// FASTA_ONLY - only FASTA search results are displayed
        /// INTEGRATED - FASTA and library search results integrated into a single result set
        /// SL_ONLY -    only show SL (library) search results
        /// This setting will be applied in the Distiller workspace
        /// </summary>
        public MascotSearchDisplaySettings.SpectralLibrary_e? SpectralLibraryDisplayOption { get; set; }

        /// <summary>
        /// Minimum length of peptide sequence required to show the peptide in the
        /// Peptide Summary panel. Defaults to 5
        /// </summary>
        public int MinPepLenInPeptideSummary { get; set; }

        /// <summary>
        /// Use proteins in percolator
        /// </summary>
        public bool? PercolatorUseProteins { get; set; }

        /// <summary>
        /// Use retention time in percolator
        /// </summary>
        public bool? PercolatorUseRT { get; set; }

        /// <summary>
        /// True to use the TargetFDR settings - this will override percolator and matchscore results
        /// </summary>
        public bool? UseTargetFDR { get; set; }

        /// <summary>
        /// Holds TargedFDR settings, if the <c>UseTargetFDR</c> flag is true then these are applied.
        /// </summary>
        public TargetFDR TargetFDR { get; set; }


        /// <summary>
        /// Constructor intialising from registry values
        /// </summary>
        public MascotImportOptions() {
            // Every property is first seeded from the saved default settings, so ParseXML only
            // overwrites values whose attributes are present and readable; numeric fields with a
            // failed parse keep these values.
            PurifierSettings settings = PurifierSettings.GetDefaultSettings();
            QuantMethod = settings.GetStringValue(PurifierSettings.SettingsNames_e.MascotImport_QuantMethod).RoverURLUnescape();
            FirstTime = settings.GetBoolValue(PurifierSettings.SettingsNames_e.MascotImport_FirstTime);
            RequireBoldRed = settings.GetBoolValue(PurifierSettings.SettingsNames_e.MascotImport_RequireBoldRed);
            ShowSameset = settings.GetBoolValue(PurifierSettings.SettingsNames_e.MascotImport_ShowSameset);
            ShowSubset = settings.GetDoubleValue(PurifierSettings.SettingsNames_e.MascotImport_ShowSubset);
            LoadUnassignedList = settings.GetBoolValue(PurifierSettings.SettingsNames_e.MascotImport_LoadUnassigned);
            ScoringType = settings.GetStringValue(PurifierSettings.SettingsNames_e.MascotImport_ScoringType);
            ReportTop = settings.GetIntValue(PurifierSettings.SettingsNames_e.MascotImport_ReportTop);
            IonScoreCutOff = settings.GetIntValue(PurifierSettings.SettingsNames_e.MascotImport_IonsScoreCutoff);
            ErrTolPeptide = settings.GetBoolValue(PurifierSettings.SettingsNames_e.MascotImport_ErrTolPeptide);
            ProteinGrouping = settings.GetStringValue(PurifierSettings.SettingsNames_e.MascotImport_ProteinGrouping);
            Percolator = settings.GetBoolValue(PurifierSettings.SettingsNames_e.MascotImport_Percolator);
            ScoreExpectCutOff = settings.GetDoubleValue(PurifierSettings.SettingsNames_e.MascotImport_ScoreExpectCutoff);
            ShowSamesetFamily = settings.GetBoolValue(PurifierSettings.SettingsNames_e.MascotImport_ShowSamesetFamily);
            ShowSubsetFamily = settings.GetBoolValue(PurifierSettings.SettingsNames_e.MascotImport_ShowSubsetFamily);
            // Falls back to 0.05 when no significance threshold has been saved.
            SignificanceThreshold = settings.GetDoubleValue(PurifierSettings.SettingsNames_e.MascotImport_SigThreshold, 0.05);
            // Falls back to a minimum peptide length of 5 when nothing has been saved.
            MinPepLenInPeptideSummary = settings.GetIntValue(PurifierSettings.SettingsNames_e.MascotImport_MinPeptideLenInPeptideSummary, 5);

            // The saved text is mapped to the enum by exact, case-sensitive match; any other
            // non-blank value, like a blank one, leaves SpectralLibraryDisplayOption null, so
            // ToXML then omits the attribute.
            string SpectralLibDisplayOption = settings.GetStringValue(PurifierSettings.SettingsNames_e.MascotImport_SpectralLibraryDisplayOption);
            if (!SpectralLibDisplayOption.IsNullOrWhiteSpace()) {
                if (SpectralLibDisplayOption == "fasta") {
                    SpectralLibraryDisplayOption = MascotSearchDisplaySettings.SpectralLibrary_e.FASTA_ONLY;
                }
                else if (SpectralLibDisplayOption == "integrated") {
                    SpectralLibraryDisplayOption = MascotSearchDisplaySettings.SpectralLibrary_e.INTEGRATED;
                }
                else if (SpectralLibDisplayOption == "library") {
                    SpectralLibraryDisplayOption = MascotSearchDisplaySettings.SpectralLibrary_e.SL_ONLY;
                }
            }

            // Advanced options
            MatchedRho = settings.GetDoubleValue(PurifierSettings.SettingsNames_e.MascotImport_MatchedRho);
            AllChargeStatesThreshold = settings.GetDoubleValue(PurifierSettings.SettingsNames_e.MascotImport_AllChargeStatesThreshold);
            XICThreshold = settings.GetDoubleValue(PurifierSettings.SettingsNames_e.MascotImport_XICThreshold);
            MaxXICWidthThreshold = settings.GetDoubleValue(PurifierSettings.SettingsNames_e.MascotImport_XICWidthThreshold);
            IsolatedPrecursorThreshold = settings.GetDoubleValue(PurifierSettings.SettingsNames_e.MascotImport_IsolatedPrecThreshold);
            // Smoothing falls back to 3 when no value has been saved.
            XICSmooth = settings.GetDoubleValue(PurifierSettings.SettingsNames_e.MascotImport_XICSmoothing, 3);
            SimpleRatio = settings.GetBoolValue(PurifierSettings.SettingsNames_e.MascotImport_SimpleRatio);
        }

        /// <summary>
        /// Generates and XML element for an instance of MascotImportOptions
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="parent"></param>
        internal void ToXML(XmlDocument doc, XmlElement parent) {
            // The quantitation method is URL-escaped here and unescaped in ParseXML and the
            // constructor, so both sides must keep the same escaping pair.
            XmlElement options = doc.CreateElement("MascotImportOptions", PurifierXML.PREFERENCES_NS);
            options.SetAttribute("quantMethod", QuantMethod.RoverURLEscape());
            options.SetAttribute("firsttime", FirstTime.ToOneOrZero());
            parent.AppendChild(options);

            XmlElement blue = doc.CreateElement("blueoptions", PurifierXML.PREFERENCES_NS);
            blue.SetAttribute("ErrTolPeptide", ErrTolPeptide.ToOneOrZero());
            blue.SetAttribute("ionScoreCutOff", IonScoreCutOff + "");
            blue.SetAttribute("loadUnassignedList", LoadUnassignedList.ToOneOrZero());
            blue.SetAttribute("percolator", Percolator.ToOneOrZero());
            blue.SetAttribute("proteinGrouping", ProteinGrouping);
            blue.SetAttribute("reportTop", ReportTop + "");
            blue.SetAttribute("requireBoldRed", RequireBoldRed.ToOneOrZero());
            blue.SetAttribute("ScoreExpectCutOff", ScoreExpectCutOff + "");
            blue.SetAttribute("scoringType", ScoringType);
            blue.SetAttribute("showSameset", ShowSameset.ToOneOrZero());
            blue.SetAttribute("showSamesetFamily", ShowSamesetFamily.ToOneOrZero());
            blue.SetAttribute("showSubset", ShowSubset.ToBase64());
            blue.SetAttribute("showSubsetFamily", ShowSubsetFamily.ToOneOrZero());
            // Numbers are written with default string concatenation, so their text format follows
            // the current culture's number formatting.
            blue.SetAttribute("significanceThresholdStr", SignificanceThreshold + "");
            blue.SetAttribute("minPepLenInPepSummary", MinPepLenInPeptideSummary + "");
            // A null display option writes no attribute, which ParseXML reads as "leave the
            // current value".
            if (SpectralLibraryDisplayOption != null) {
                // Any value that is neither SL_ONLY nor INTEGRATED is written as "fasta".
                blue.SetAttribute("spectralLibraryDisplayOption", 
                    SpectralLibraryDisplayOption == MascotSearchDisplaySettings.SpectralLibrary_e.SL_ONLY ? "library" :
                (SpectralLibraryDisplayOption == MascotSearchDisplaySettings.SpectralLibrary_e.INTEGRATED ? "integrated" : "fasta"));
            }

            // The nullable Percolator flags are written only when set, so an unset flag stays
            // unset after a round trip.
            if (PercolatorUseProteins != null) {
                blue.SetAttribute("percolatorUseProteins", PercolatorUseProteins.Value.ToOneOrZero());
            }
            if (PercolatorUseRT != null) {
                blue.SetAttribute("percolatorUseRT", PercolatorUseRT.Value.ToOneOrZero());
            }

            options.AppendChild(blue);

            // quant_method_extra is a sibling of blueoptions under MascotImportOptions; ParseXML
            // relies on this order when it reads forward.
            XmlElement quants = doc.CreateElement("quant_method_extra", PurifierXML.PREFERENCES_NS);
            quants.SetAttribute("allChargeStateThreshold", AllChargeStatesThreshold + "");
            quants.SetAttribute("isolatedPrecursorThreshold", IsolatedPrecursorThreshold + "");
            quants.SetAttribute("matchedRho", MatchedRho + "");
            quants.SetAttribute("maxXICwidth", MaxXICWidthThreshold + "");
            quants.SetAttribute("SimpleRatio", SimpleRatio.ToOneOrZero());
            quants.SetAttribute("XICSmooth", XICSmooth + "");
            quants.SetAttribute("XICThreshold", XICThreshold + "");
            options.AppendChild(quants);

            // Will add the targetfdr if specified, however we will not set UseTargetFDR to true
            if (TargetFDR != null) {
                // A calculated p-value forces the written "use" flag to 0 and also clears
                // UseTargetFDR on this instance as a side effect of serialising.
                if (TargetFDR.CalculatedPValue != null) {
                    // If we have a calculated PValue then make sure it overrides 
                    UseTargetFDR = false;
                }
                XmlElement fdr = doc.CreateElement("targetfdr", PurifierXML.PREFERENCES_NS);
                // A null UseTargetFDR is written as "0".
                fdr.SetAttribute("use", UseTargetFDR == true ? "1" : "0");
                string fdrType = string.Empty;
                // Every FDR type other than PSMS is written as "sequence", matching ParseXML,
                // which maps only "sequence" to PROTEIN_SEQUENCES.
                if (TargetFDR.FDRType == msparser.ms_mascotresults.DECOY_STATS_COUNT_TYPE.PSMS) {
                    fdrType = "psm";
                }
                else {
                    fdrType = "sequence";
                }
                fdr.SetAttribute("fdrType", fdrType);
                fdr.SetAttribute("targetFDRStr", TargetFDR.FDRTarget.ToBase64());
                options.AppendChild(fdr);
            }
        }

        /// <summary>
        /// Initialises an instance of MascotImportOptions from xml
        /// </summary>
        /// <param name="xml"></param>
        internal void ParseXML(string xml) {
            // Blank or null input leaves every value as the constructor loaded it.
            if (!string.IsNullOrWhiteSpace(xml)) {
                using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(xml))) {
                    // ReadToFollowing only moves forward, so blueoptions, quant_method_extra and
                    // targetfdr are found only if they come after the element read before them, in
                    // that order.
                    if (reader.ReadToFollowing("MascotImportOptions")) {
                        QuantMethod = reader.GetAttribute("quantMethod").RoverURLUnescape();
                        FirstTime = MSUtils.GetBooleanValue(reader.GetAttribute("firsttime"));

                        if (reader.ReadToFollowing("blueoptions")) {
                            // Boolean attributes that are missing go through ToBool without a
                            // fallback, unlike the numeric ones, which keep the current value on a
                            // missing or bad attribute.
                            ShowSameset = reader.GetAttribute("showSameset").ToBool();
                            ShowSubset = reader.GetAttribute("showSubset").ToDouble(ShowSubset);
                            LoadUnassignedList = reader.GetAttribute("loadUnassignedList").ToBool();
                            ScoringType = reader.GetAttribute("scoringType");
                            ReportTop = reader.GetAttribute("reportTop").ToInt(ReportTop);
                            IonScoreCutOff = reader.GetAttribute("ionScoreCutOff").ToInt(IonScoreCutOff);
                            ErrTolPeptide = reader.GetAttribute("ErrTolPeptide").ToBool();
                            ProteinGrouping = reader.GetAttribute("proteinGrouping");
                            Percolator = reader.GetAttribute("percolator").ToBool();
                            ScoreExpectCutOff = reader.GetAttribute("ScoreExpectCutOff").ToDouble(ScoreExpectCutOff);
                            ShowSamesetFamily = reader.GetAttribute("showSamesetFamily").ToBool();
                            ShowSubsetFamily = reader.GetAttribute("showSubsetFamily").ToBool();
                            SignificanceThreshold = reader.GetAttribute("significanceThresholdStr").ToDouble(SignificanceThreshold);
                            // Optional attributes are guarded so that older XML without them keeps
                            // the current value rather than resetting it.
                            if (!reader.GetAttribute("minPepLenInPepSummary").IsNullOrWhiteSpace()) {
                                MinPepLenInPeptideSummary = reader.GetAttribute("minPepLenInPepSummary").ToInt();
                            }
                            if (!reader.GetAttribute("percolatorUseProteins").IsNullOrWhiteSpace()) {
                                PercolatorUseProteins = reader.GetAttribute("percolatorUseProteins").ToBool();
                            }
                            if (!reader.GetAttribute("percolatorUseRT").IsNullOrWhiteSpace()) {
                                PercolatorUseRT = reader.GetAttribute("percolatorUseRT").ToBool();
                            }
                            // Unlike the constructor, any non-blank value other than "library" or
                            // "integrated" maps to FASTA_ONLY here.
                            if (!reader.GetAttribute("spectralLibraryDisplayOption").IsNullOrWhiteSpace()) {
                                string SpectralLibDisplayOption = reader.GetAttribute("spectralLibraryDisplayOption");
                                if (SpectralLibDisplayOption == "library") {
                                    SpectralLibraryDisplayOption = MascotSearchDisplaySettings.SpectralLibrary_e.SL_ONLY;
                                }
                                else if (SpectralLibDisplayOption == "integrated") {
                                    SpectralLibraryDisplayOption = MascotSearchDisplaySettings.SpectralLibrary_e.INTEGRATED;
                                }
                                else {
                                    SpectralLibraryDisplayOption = MascotSearchDisplaySettings.SpectralLibrary_e.FASTA_ONLY;
                                }
                            }

                        }

                        // The ReadToNextSibling call runs only when ReadToFollowing has already
                        // failed.
                        if (reader.ReadToFollowing("quant_method_extra") || reader.ReadToNextSibling("quant_method_extra")) {
                            SimpleRatio = reader.GetAttribute("SimpleRatio").ToBool();
                            XICSmooth = reader.GetAttribute("XICSmooth").ToDouble(XICSmooth);
                            IsolatedPrecursorThreshold = reader.GetAttribute("isolatedPrecursorThreshold").ToDouble(IsolatedPrecursorThreshold);
                            MaxXICWidthThreshold = reader.GetAttribute("maxXICwidth").ToDouble(MaxXICWidthThreshold);
                            XICThreshold = reader.GetAttribute("XICThreshold").ToDouble(XICThreshold);
                            AllChargeStatesThreshold = reader.GetAttribute("allChargeStateThreshold").ToDouble(AllChargeStatesThreshold);
                            MatchedRho = reader.GetAttribute("matchedRho").ToDouble(MatchedRho);
                        }

                        if (reader.ReadToFollowing("targetfdr") || reader.ReadToNextSibling("targetfdr")) {
                            // A present targetfdr element always replaces TargetFDR; the target
                            // defaults to 0.01 and any fdrType other than "sequence", including a
                            // missing one, means PSMS.
                            UseTargetFDR = reader.GetAttribute("use").ToBool();

                            string strDecoyType = reader.GetAttribute("fdrType");
                            this.TargetFDR = new TargetFDR(reader.GetAttribute("targetFDRStr").ToDouble(0.01), 
                                strDecoyType.EqualsIgnoreCase("sequence") ? 
                                msparser.ms_mascotresults.DECOY_STATS_COUNT_TYPE.PROTEIN_SEQUENCES : 
                                msparser.ms_mascotresults.DECOY_STATS_COUNT_TYPE.PSMS);
                        }

                    }
                }
            }
        }
    }

}
