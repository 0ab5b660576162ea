/*
 * Writes a distiller project's dataset section into an XmlDocument and reads part of it back from
 * an XML string. ParseXml hands the SummedScans and Calculator fragments to their own parsers.
 * ToXML builds a dataset element holding the summed scans, calculator and sequence tags, one
 * search element per non-deleted search with its import options, a fixed de novo index, a
 * Quantitation element and an optional processed scan range. Searches come from the project
 * manager or, when the owning data comes from a sub-project, from that sub-project's subsearch
 * list, and the same choice decides which task IDs quant results are filtered against.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Xml;
using System.IO;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api.distillerdata
{
    /// <summary>
    /// Holds the parsed child sections of a dataset and serializes them together with search and
    /// quant data read live from the owning data object.
    /// </summary>
    internal class DistillerProjectDataSet
    {
        /// <summary>
        /// Owning data object; ToXML reads its sub-project flag, the project manager's searches,
        /// its quant results and its processed scan range from here rather than from this class's
        /// own properties.
        /// </summary>
        private DistillerData2 distillerData_;

        internal SummedScansT SummedScans
        {
            get;
            set;
        }

        internal CalculatorT Calculator
        {
            get;
            set;
        }

        internal SequenceTagsT SequenceTags
        {
            get;
            set;
        }

        internal ProcessedScanRange? ProcessedScanRange
        {
            get;
            set;
        }

        /// <summary>
        /// Creates empty section objects so ToXML can run even when ParseXml is never called or
        /// finds nothing.
        /// </summary>
        internal DistillerProjectDataSet(DistillerData2 data)
        {
            distillerData_ = data;
            this.SummedScans = new SummedScansT();
            this.Calculator = new CalculatorT();
            this.SequenceTags = new SequenceTagsT();
        }
        /// <summary>
        /// Reads the SummedScans element and then the Calculator element with a forward-only
        /// reader; every other section, sequence tags included, keeps what the constructor created.
        /// Null or whitespace input changes nothing.
        /// </summary>
        internal void ParseXml(string xml)
        {
            if (!xml.IsNullOrWhiteSpace())
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
                    {
                        // ReadToFollowing scans forward through the whole document, so SummedScans
                        // may sit at any depth.
                        if (reader.ReadToFollowing("SummedScans"))
                        {
                            this.SummedScans.ParseXML(reader.ReadOuterXml());
                        }

                        // ReadOuterXml leaves the reader on the node after SummedScans; if that
                        // node is already Calculator, ReadToFollowing would move past it, so the
                        // current node is tested first. Calculator is only searched for from
                        // SummedScans' position onward, so it must come later in the text.
                        if ((reader.NodeType == XmlNodeType.Element && reader.Name == "Calculator") || reader.ReadToFollowing("Calculator"))
                        {
                            this.Calculator.ParseXML(reader.ReadOuterXml());
                        }
                    }

            }
        }

        /// <summary>
        /// Appends a dataset element to distillerProject with children in a fixed order: summed
        /// scans, calculator, sequence tags, the search list, DenovoIndex, Quantitation and, when
        /// present, ProcessedScanRange.
        /// </summary>
        internal void ToXML(XmlDocument doc, XmlElement distillerProject)
        {


            XmlElement dataset = doc.CreateElement("dataset", purifier_api.Project.NameSpaceUrl);
            distillerProject.AppendChild(dataset);

            this.SummedScans.ToXML(doc, dataset);
            this.Calculator.ToXML(doc, dataset);
            this.SequenceTags.toXML(doc, dataset);


            // The search container is appended even when no search qualifies, so it may be written
            // empty.
            XmlElement mascotsearches = doc.CreateElement("mascotsearches", purifier_api.Project.NameSpaceUrl);
            dataset.AppendChild(mascotsearches);


            // Top-level project: every non-deleted search of the project manager gets an entry; a
            // null search list writes none.
            if (!distillerData_.IsFromSubProject)
            {
                if (distillerData_.ProjectManager.Searches != null)
                {
                    foreach (Search search in distillerData_.ProjectManager.Searches)
                    {
                        if (!search.IsDelete)
                        {
                            XmlElement msearch = doc.CreateElement("MascotSearch", purifier_api.Project.NameSpaceUrl);
                            // Loaded is stored as 1 or 0, and the firsttime import option written
                            // further down is its inverse.
                            msearch.SetAttribute("TaskID", search.TaskId);
                            msearch.SetAttribute("Loaded", (search.Loaded ? "1" : "0"));

                            if (!search.CacheFile.IsNullOrWhiteSpace())
                            {
                                // Only the file name is kept, so a cache file at dir\run.cache is
                                // stored as run.cache.
                                string cacheFileName = Alphaleonis.Win32.Filesystem.Path.GetFileName(search.CacheFile);
                                msearch.SetAttribute("cacheFileName", cacheFileName);
                            }


                            mascotsearches.AppendChild(msearch);

                            XmlElement mascotimportoptions = doc.CreateElement("MascotImportOptions", purifier_api.Project.NameSpaceUrl);

                            quasanix.msparser.ms_quant_method quantitation_method = null;
                            quantitation_method = search.QuantitationMethod;
                            if ((quantitation_method == null) && search.IsMergedSearch())
                            {
                                // Some searches don't have their own quantitation method, check
                                // merged search subsearch
                                Search subsearch = search.GetSubsearch(1);
                                // Only the first subsearch is consulted; if it has no method
                                // either, the quantMethod attribute is left out.
                                if (subsearch != null)
                                {
                                    quantitation_method = subsearch.QuantitationMethod;
                                }
                            }
                            // The method is wrapped in a fresh config object pointed at the
                            // project's schema directory, saved to a string and passed through
                            // RoverURLEscape so the whole method fits in one attribute.
                            if (quantitation_method != null)
                            {
                                quasanix.msparser.ms_quant_configfile quantconfig = new quasanix.msparser.ms_quant_configfile();
                                quantconfig.setSchemaDirectory(distillerData_.ProjectManager.XmlSchemaPath);
                                quantconfig.appendMethod(quantitation_method);
                                mascotimportoptions.SetAttribute("quantMethod", quantconfig.save_buffer().RoverURLEscape());
                            }

                            mascotimportoptions.SetAttribute("firsttime", search.Loaded ? "0" : "1");
                            // Display options are appended before the extra quant settings, so
                            // blueoptions precedes quant_method_extra inside the import options
                            // element.
                            this.blueOptionsToXML(doc, mascotimportoptions, search);
                            this.quantMethodExtraToXML(doc, mascotimportoptions, quantitation_method);
                            msearch.AppendChild(mascotimportoptions);
                        }

                    }
                }

            }
            else
            {
                // Sub-project: searches are looked up by the sub-project's subsearch task IDs, and
                // IDs that resolve to no search or to a deleted one are skipped. This branch takes
                // the quant method only from the search itself, with no merged-search fallback.
                foreach (string taskid in (distillerData_.SubProject as Project).GetSubSearchTaskIds())
                {
                    Search search = (distillerData_.SubProject as Project).GetSubSearch(taskid);

                    if (search != null)
                    {
                        if (!search.IsDelete)
                        {
                            XmlElement msearch = doc.CreateElement("MascotSearch", purifier_api.Project.NameSpaceUrl);
                            msearch.SetAttribute("TaskID", search.TaskId);
                            bool loaded = search.Loaded;
                            if (!loaded && (search.DataSearch != null))
                            {
                                loaded = search.Loaded;
                            }
                            msearch.SetAttribute("Loaded", (loaded ? "1" : "0"));

                            if (!search.CacheFile.IsNullOrWhiteSpace())
                            {
                                string cacheFileName = Alphaleonis.Win32.Filesystem.Path.GetFileName(search.CacheFile);
                                msearch.SetAttribute("cacheFileName", cacheFileName);
                            }


                            mascotsearches.AppendChild(msearch);

                            XmlElement mascotimportoptions = doc.CreateElement("MascotImportOptions", purifier_api.Project.NameSpaceUrl);

                            quasanix.msparser.ms_quant_method quantitation_method = search.QuantitationMethod;
                            if (quantitation_method != null)
                            {
                                quasanix.msparser.ms_quant_configfile quantconfig = new quasanix.msparser.ms_quant_configfile();
                                quantconfig.setSchemaDirectory(distillerData_.ProjectManager.XmlSchemaPath);
                                quantconfig.appendMethod(quantitation_method);
                                mascotimportoptions.SetAttribute("quantMethod", quantconfig.save_buffer().RoverURLEscape());
                            }

                            mascotimportoptions.SetAttribute("firsttime", search.Loaded ? "0" : "1");
                            this.blueOptionsToXML(doc, mascotimportoptions, search);
                            this.quantMethodExtraToXML(doc, mascotimportoptions, search.QuantitationMethod);
                            msearch.AppendChild(mascotimportoptions);
                        }
                    }
                }
            }

            // A DenovoIndex holding one DenovoResult with Segment 1 is written regardless of the
            // project's contents.
            XmlElement denovoindex = doc.CreateElement("DenovoIndex", purifier_api.Project.NameSpaceUrl);
            XmlElement denovoresult = doc.CreateElement("DenovoResult", purifier_api.Project.NameSpaceUrl);
            denovoresult.SetAttribute("Segment", "1");
            denovoindex.AppendChild(denovoresult);
            dataset.AppendChild(denovoindex);

            // Records whether either branch appended a Quantitation element, so that exactly one
            // is written in every case.
            bool atLeastOneQuantResult = false;

            if (!distillerData_.IsFromSubProject)
            {
                if (distillerData_.ProjectManager.Searches != null)
                {
                    //
                    // Acquire all non-deleted searches' id to list 'all_taskids'
                    //
                    HashSet<string> all_taskids = new HashSet<string>();
                    foreach (Search search in distillerData_.ProjectManager.Searches)
                    {
                        if (!search.IsDelete)
                        {
                            all_taskids.Add(search.TaskId);
                        }
                    }

                    // Built up front but attached further down only if at least one quant result
                    // passes the task ID filter.
                    XmlElement quantitation = doc.CreateElement("Quantitation", purifier_api.Project.NameSpaceUrl);

                    //
                    //Loop over all Quant results added in project
                    //
                    int max_projectstream = -1;
                    // Quant results are indexed from 1 to getQuantCount inclusive; null entries
                    // are skipped.
                    for (int i = 1; i <= distillerData_.getQuantCount(); ++i)
                    {
                        quasanix.msparser.ms_distiller_data_quant data_quant = distillerData_.getQuant(i);
                        if (data_quant != null)
                        {
                            //
                            // Check whether TaskID in quant result is in 'all_taskids' list or not.
                            //
                            if (!data_quant.getTaskId().IsNullOrWhiteSpace() && all_taskids.Contains(data_quant.getTaskId()))
                            {
                                //
                                // Append quant result to project when TaskID exists in 'all_taskids'
                                //
                                XmlElement quantresult = doc.CreateElement("QuantResult", purifier_api.Project.NameSpaceUrl);
                                quantresult.SetAttribute("TaskID", data_quant.getTaskId());
                                // The stream number is written as given and also feeds the counter
                                // computed after the loop.
                                quantresult.SetAttribute("projectStream", data_quant.getStreamNumber().ToString());
                                if (data_quant.getStreamNumber() > max_projectstream)
                                {
                                    max_projectstream = data_quant.getStreamNumber();
                                }
                                quantitation.AppendChild(quantresult);
                            }
                        }
                    }

                    // counter is one past the highest stream number seen, not the number of
                    // results: streams 0, 2 and 2 give a counter of 3.
                    if (max_projectstream > -1)
                    {
                        //
                        // Append counter and quant result when valid quant results are found.
                        //
                        quantitation.SetAttribute("counter", (max_projectstream + 1).ToString());
                        dataset.AppendChild(quantitation);

                        atLeastOneQuantResult = true;
                    }
                }
            }
            else
            {
                // In this branch the filter set holds the task IDs taken from the sub-project's
                // list rather than each search's own TaskId.
                Project subproject_data = distillerData_.SubProject as Project;

                var subsearch_taskids = subproject_data.GetSubSearchTaskIds();
                //
                // Acquire all non-deleted searches' id to list 'all_taskids'
                //
                HashSet<string> all_taskids = new HashSet<string>();
                foreach (string taskid in subsearch_taskids)
                {
                    Search search = subproject_data.GetSubSearch(taskid);
                    // A task counts only if the sub-project still resolves it to a search and that
                    // search is not deleted.
                    if (search != null && !search.IsDelete)
                    {
                        all_taskids.Add(taskid);
                    }
                }

                XmlElement quantitation = doc.CreateElement("Quantitation", purifier_api.Project.NameSpaceUrl);

                //
                //Loop over all Quant results in project
                //
                int max_projectstream = -1;
                for (int i = 1; i <= distillerData_.getQuantCount(); ++i)
                {
                    quasanix.msparser.ms_distiller_data_quant data_quant = distillerData_.getQuant(i);
                    if (data_quant != null)
                    {
                        //
                        // Check whether TaskID in quant result is in 'all_taskids' list or not.
                        //
                        if (!data_quant.getTaskId().IsNullOrWhiteSpace() && all_taskids.Contains(data_quant.getTaskId()))
                        {
                            //
                            // Append quant result to project when TaskID exists in 'all_taskids'
                            //
                            XmlElement quantresult = doc.CreateElement("QuantResult", purifier_api.Project.NameSpaceUrl);
                            quantresult.SetAttribute("TaskID", data_quant.getTaskId());
                            quantresult.SetAttribute("projectStream", data_quant.getStreamNumber().ToString());
                            if(data_quant.getStreamNumber() > max_projectstream)
                            {
                                max_projectstream = data_quant.getStreamNumber();
                            }
                            quantitation.AppendChild(quantresult);
                        }
                    }
                }

                if (max_projectstream > -1)
                {
                    //
                    // Append counter and quant result when valid quant results are found.
                    //
                    quantitation.SetAttribute("counter", (max_projectstream + 1).ToString());
                    dataset.AppendChild(quantitation);
                    atLeastOneQuantResult = true;
                }
            }
            // Reached when there is no search list, no quant results, or none whose task ID
            // belongs to a live search.
            if (!atLeastOneQuantResult)
            {
                //Still need an element with 'Quantitation' Tag. With counter equals 0.
                XmlElement quantitation = doc.CreateElement("Quantitation", purifier_api.Project.NameSpaceUrl);
                quantitation.SetAttribute("counter", "0");
                dataset.AppendChild(quantitation);
            }

            // The range comes from the owning data object, not from this class's
            // ProcessedScanRange property, and is omitted when it has no value.
            if (distillerData_.ProcessedScanRange.HasValue)
            {
                XmlElement processed_scan_range = doc.CreateElement("ProcessedScanRange", purifier_api.Project.NameSpaceUrl);
                processed_scan_range.SetAttribute("minScanNumber", distillerData_.ProcessedScanRange.Value.MinScanNumber.ToString());
                processed_scan_range.SetAttribute("maxScanNumber", distillerData_.ProcessedScanRange.Value.MaxScanNumber.ToString());
                dataset.AppendChild(processed_scan_range);
            }
        }

        /// <summary>
        /// Adds a quant_method_extra element for non-MS2 methods only; a null method adds nothing.
        /// Integration and quality attributes are each written only when that section exists, so
        /// the element can be appended with no attributes at all.
        /// </summary>
        private void quantMethodExtraToXML(XmlDocument doc, XmlElement mascotImportOptions, quasanix.msparser.ms_quant_method qm)
        {
            if (qm != null && !qm.IsMS2QuantMethod())
            {
                XmlElement quant_method_extra = doc.CreateElement("quant_method_extra", purifier_api.Project.NameSpaceUrl);
                if (qm.haveIntegration())
                {
                    quant_method_extra.SetAttribute("matchedRho", qm.getIntegration().getMatchedRho());
                    quant_method_extra.SetAttribute("allChargeStateThreshold", qm.getIntegration().getAllChargeStatesThreshold());
                    quant_method_extra.SetAttribute("XICThreshold", qm.getIntegration().getXicThreshold());
                    quant_method_extra.SetAttribute("maxXICwidth", qm.getIntegration().getXicMaxWidth().ToString());
                    quant_method_extra.SetAttribute("XICSmooth", qm.getIntegration().getXicSmoothing().ToString());
                    // Booleans go through ToOneOrZero, width and smoothing through ToString, and
                    // the thresholds are stored as the strings the method returns.
                    quant_method_extra.SetAttribute("SimpleRatio", qm.getIntegration().isSimpleRatio().ToOneOrZero());
                }
                if (qm.haveQuality())
                {
                    quant_method_extra.SetAttribute("isolatedPrecursorThreshold", qm.getQuality().getIsolatedPrecursorThreshold());
                }

                mascotImportOptions.AppendChild(quant_method_extra);
            }
        }

        /// <summary>
        /// Writes a search's display settings as attributes of a blueoptions element appended to
        /// the import options. SearchDisplaySettings is dereferenced directly and must be set;
        /// DataSearch may be null.
        /// </summary>
        private void blueOptionsToXML(XmlDocument doc, XmlElement mascotImportOptions, Search search)
        {
            MascotSearchDisplaySettings settings = search.SearchDisplaySettings;

            quasanix.msparser.ms_distiller_data_search search_data = search.DataSearch;

            XmlElement blueOptions = doc.CreateElement("blueoptions", purifier_api.Project.NameSpaceUrl);

            // Boolean settings are stored as 1 or 0 throughout this element.
            blueOptions.SetAttribute("requireBoldRed", settings.IsRequireBoldRed ? "1" : "0");
            blueOptions.SetAttribute("showSameset", settings.IsShowSamesets ? "1" : "0");
            blueOptions.SetAttribute("showSubset", settings.ShowSubsets.ToBase64());
            blueOptions.SetAttribute("loadUnassignedList", settings.IsLoadUnassigned.ToOneOrZero());


            // Auto maps to auto, MudPIT to mudpit, and every other value to standard.
            blueOptions.SetAttribute("scoringType",
                settings.ProteinScoring == MascotSearchDisplaySettings.ProteinScoring_e.Auto ? "auto"
                : (settings.ProteinScoring == MascotSearchDisplaySettings.ProteinScoring_e.MudPIT ? "mudpit"
                : "standard"));

            blueOptions.SetAttribute("reportTop", settings.ReportNumberHits.ToString());
            blueOptions.SetAttribute("ErrTolPeptide", settings.IsDisplayErrorTolPeptides.ToOneOrZero());

            // Auto maps to auto, Family to family, and every other value to standard.
            blueOptions.SetAttribute("proteinGrouping",
                settings.ProteinGrouping == MascotSearchDisplaySettings.ProteinGrouping_e.Auto ? "auto"
                : (settings.ProteinGrouping == MascotSearchDisplaySettings.ProteinGrouping_e.Family ? "family"
                : "standard"));

            blueOptions.SetAttribute("percolator", settings.IsPercolator.ToOneOrZero());

            blueOptions.SetAttribute("ScoreExpectCutOff", settings.IgnoreIonsBelow.ToString());
            blueOptions.SetAttribute("showSamesetFamily", settings.IsFamilyShowSamesets.ToOneOrZero());
            blueOptions.SetAttribute("showSubsetFamily", settings.IsFamilyShowSubsets.ToOneOrZero());
            blueOptions.SetAttribute("significanceThresholdStr", settings.SignificanceThreshold.ToString());
            blueOptions.SetAttribute("minPepLenInPepSummary", settings.MinPeptideLenInPeptideSummary.ToString());

            // The percolator flags come from the search's own data when it has any. Otherwise they
            // come from the options of the project's config dat file, and when neither exists both
            // attributes are left out.
            if (search_data != null)
            {
                blueOptions.SetAttribute("percolatorUseProteins", search_data.getPercolatorUseProteins().ToOneOrZero());
                blueOptions.SetAttribute("percolatorUseRT", search_data.getPercolatorUseRT().ToOneOrZero());
            }
            else if (search.ProjectManager.MascotConfigFiles != null)
            {
                if(search.ProjectManager.MascotConfigFiles.DatFile != null)
                {
                    blueOptions.SetAttribute("percolatorUseProteins", search.ProjectManager.MascotConfigFiles.DatFile.getMascotOptions().isPercolatorUseProteins().ToOneOrZero());
                    blueOptions.SetAttribute("percolatorUseRT", search.ProjectManager.MascotConfigFiles.DatFile.getMascotOptions().isPercolatorUseRT().ToOneOrZero());
                }
            }

            // Only the three known choices produce a value; any other enum value leaves val empty,
            // and then no attribute is written.
            if (settings.SpectralLibraryMatchOptions.HasValue)
            {
                string val = string.Empty;
                switch (settings.SpectralLibraryMatchOptions.Value)
                {
                    case MascotSearchDisplaySettings.SpectralLibrary_e.FASTA_ONLY:
                        val = "fasta";
                        break;

                    case MascotSearchDisplaySettings.SpectralLibrary_e.INTEGRATED:
                        val = "integrated";
                        break;

                    case MascotSearchDisplaySettings.SpectralLibrary_e.SL_ONLY:
                        val = "library";
                        break;

                    default:
                        break;
                }

                if (!val.IsNullOrWhiteSpace())
                {
                    blueOptions.SetAttribute("spectralLibraryDisplayOption", val);
                }
            }

            mascotImportOptions.AppendChild(blueOptions);
        }
    }
}
