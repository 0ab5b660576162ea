/*
 * Holds the de novo sequencing results of one project. It loads them lazily from an XML file,
 * gathers new solutions, exports them as CSV, and serializes them to XML for a stream inside the
 * project file. A DeNovoSearch built with a file name counts as already stored; one built without
 * a file name starts empty and counts as new. DeNovoResults parses the file on first access unless
 * the search is marked for deletion, and newResults_ records unsaved changes so SaveToProjectFile
 * can skip rewriting a stream that is already up to date. MGFSequenceTagsQuery groups one peak
 * list's sequence tags and tagged de novo solutions by precursor charge and renders one MGF query
 * block per charge.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Alphaleonis.Win32.Filesystem;
using mdroapi;
using quasanix.msparser;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.legacy;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.sequencetags;
using quasanix.purifier_api.tasks;
using System.Xml;
using System.Reflection;
using PurifierApiExtensionMethods;
using File = Alphaleonis.Win32.Filesystem.File;

namespace quasanix.purifier_api.denovo
{
    public class DeNovoSearch : INotifyPropertyChanged
    {
        /// <summary>
        /// Supplies the project managers, the peak lists, the temp file names and the search
        /// parameters used throughout.
        /// </summary>
        private Project project_;
        /// <summary>
        /// XML file that parseResults reads; the project-only constructor leaves it unset, and the
        /// IsLoaded setter can point it at a temp file it writes.
        /// </summary>
        private string fileName_;
        /// <summary>
        /// Null means not loaded; it is filled lazily by parseResults, by AddNewSolutions, or
        /// directly by GetResultsForPeakList.
        /// </summary>
        private ms_denovo_results result_;
        /// <summary>
        /// When set, DeNovoResults no longer parses on demand and SaveToProjectFile removes the
        /// stream instead of writing it.
        /// </summary>
        private bool delete_;
        /// <summary>
        /// True while the in-memory results differ from what is stored in the project stream; only
        /// a successful write in SaveToProjectFile clears it.
        /// </summary>
        private bool newResults_;

        /// <summary>
        /// Quoted dashed line appended after each section title in the CSV header block.
        /// </summary>
        private string seperator = "\"--------------------------------------------------------\"\n";

        /// <summary>
        /// Guards the lazy creation of result_ in AddNewSolutions when several threads add
        /// solutions at once.
        /// </summary>
        private object newSolutionsLock_ = new object();

        /// <summary>
        /// The results already exist on disk, so they start as not new and an unchanged search is
        /// not rewritten on save.
        /// </summary>
        public DeNovoSearch(Project project, string fileName)
        {
            project_ = project;
            fileName_ = fileName;
            newResults_ = false;
        }

        /// <summary>
        /// There is no backing file, so the results are marked new and the first save writes the
        /// stream.
        /// </summary>
        public DeNovoSearch(Project project)
        {
            project_ = project;
            newResults_ = true;
        }

        /// <summary>
        /// Reading this forces a load through the IsLoaded setter; if parsing fails, result_ stays
        /// null and this returns false.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (!IsLoaded) IsLoaded = true;
                if (result_ == null) return false;
                return result_.isValid();
            }
        }

        /// <summary>
        /// The setter with true parses the file. With false, the results are written to a temp file
        /// and dropped only when there is no readable backing file, so a later load can parse them
        /// back; when a backing file exists, nothing changes.
        /// </summary>
        public bool IsLoaded
        {
            get { return result_ != null; }
            set
            {
                if (IsLoaded != value)
                {
                    if (value)
                    {
                        parseResults();
                    }
                    else
                    {
                        if (fileName_.IsNullOrWhiteSpace() || !File.Exists(fileName_))
                        {
                            fileName_ = project_.GetTempFileName();
                            // ToXML does not reparse here, because IsLoaded was true and result_
                            // is therefore non-null.
                            ToXML().SaveXmlFile(fileName_);
                            result_ = null;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// PropertyChanged is raised only on an actual change, so setting the same value again
        /// fires nothing.
        /// </summary>
        public bool IsDelete
        {
            get { return delete_; }
            set
            {
                if (delete_ != value)
                {
                    delete_ = value;
                    RaisePropertyChanged("IsDelete");
                }
            }
        }

        /// <summary>
        /// Can still return null, either when the search is marked for deletion or when parsing the
        /// file failed.
        /// </summary>
        public ms_denovo_results DeNovoResults
        {
            get
            {
                if (result_ == null && !IsDelete)
                {
                    parseResults();
                }
                return result_;
            }
        }

        /// <summary>
        /// Clears one peak list's solutions, or only the group for precursorMass when given,
        /// through DeNovoResults, so it loads first. Any successful removal marks the results as
        /// needing a save.
        /// </summary>
        public bool DeletePeaklistSolutions(int peakListId, double? precursorMass = null)
        {
            bool success = DeNovoResults.ClearSolutionsForPeakList(peakListId, precursorMass);
            if (success && !newResults_)
            {
                newResults_ = true;
            }
            return success;
        }

        /// <summary>
        /// Uses result_ directly rather than DeNovoResults, so a search that is not loaded starts
        /// from empty results built from the project's current search parameters instead of parsing
        /// fileName_.
        /// </summary>
        internal bool AddNewSolutions(quasanix.denovo.DenovoEngine denovo, quasanix.denovo.DenovoQuery query, int peakListID, double? precursorMass = null)
        {
            // Double-checked creation: the outer test avoids taking the lock once results exist,
            // and the inner test stops two threads that both saw null from each creating a
            // separate result set.
            if (result_ == null)
            {
                lock (newSolutionsLock_)
                {
                    if (result_ == null)
                    {
                        result_ = new ms_denovo_results(project_.DenovoManager.DenovoSearchParameters, project_.ProjectManager.XmlSchemaPath, project_.ProjectManager.MascotConfigFiles);
                    }
                }
            }

            if (!newResults_)
            {
                newResults_ = true;
            }

            return result_.AddDenovoSolutions(denovo, query, peakListID, precursorMass);
        }

        

        /// <summary>
        /// Disposes the mod file and masses held by the results and drops them, so the next
        /// DeNovoResults access reparses fileName_. Unlike IsLoaded = false, it writes nothing to
        /// disk first.
        /// </summary>
        public void Unload()
        {
            if (result_ != null)
            {
                if (result_.ModFile != null) result_.ModFile.Dispose();
                if (result_.Masses != null) result_.Masses.Dispose();
                result_ = null;
            }
        }

        /// <summary>
        /// Builds the results from fileName_ together with the de novo tag preferences XML, the
        /// schema path, the tag parameters and the Mascot config files. On any exception result_
        /// keeps its previous value, so on a first load it stays null and IsValid reports false.
        /// </summary>
        private void parseResults()
        {
            try
            {
                result_ = new ms_denovo_results(fileName_, project_.ProjectManager.DistillerData.GetPreferencesXml(DistillerData2.DistillerPreferencesSection_e.DENOVOTAG_TAB), project_.ProjectManager.XmlSchemaPath, project_.ProjectManager.DistillerData.DenovoTagPrefs.Parameters, project_.ProjectManager.MascotConfigFiles);
            }
            catch(Exception) { }
        }

        /// <summary>
        /// Writes the parameter and modification header block only when exportHeader is set, then
        /// the solution rows. Returns false if the results are invalid, the header step fails, or
        /// the row export fails or is cancelled.
        /// </summary>
        public bool ExportToCSV(StreamWriter csv, bool exportHeader = true, bool exportSubProjectColumn = false){
            bool validFlag = this.IsValid;
            if (validFlag) {
                if (exportHeader) 
                    validFlag = this.exportCSVHeader(csv);

                if(validFlag)
                    validFlag = this.exportDenovo(csv,exportHeader,exportSubProjectColumn);
            }
            return validFlag;
        }

        private bool exportDenovo(StreamWriter csv, bool exportHeader, bool exportSubProjectColumn)
        {
            // A single cancellable progress task covers both loading the peak lists and writing
            // the rows.
            using (PurifierProgressWrapper progress = new PurifierProgressWrapper(1, TaskNames.TASK_EXPORTDENOVO, true))
            {
                try
                {
                    // exportHeader also controls the column-title row. With
                    // exportSubProjectColumn, every row starts with the quoted project path to
                    // match the extra ProjectFile column.
                    if (exportHeader)
                    {
                        if (exportSubProjectColumn)
                        {
                            csv.Write("ProjectFile,PeakListIndex,PeakListTitle,Charge,ObsMOverZ,Score,EnzymeSpecific,Sequence,FullSequence\n");
                        }
                        else
                        {
                            csv.Write("PeakListIndex,PeakListTitle,Charge,ObsMOverZ,Score,EnzymeSpecific,Sequence,FullSequence\n");
                        }
                    }

                    PeakLists peakLists = project_.PeakLists;
                    // Share of the progress bar given to the row loop. If the peak lists must be
                    // loaded first, that loading counts as the first 50 percent and the rows fill
                    // the remaining 50.
                    double multiplier = 100;

                    if (!peakLists.Loaded)
                    {
                        peakLists.LoadPeaklists();
                        progress.UpdateProgress(1, 50, 50);
                        multiplier -= 50;
                    }

                    int peakListLength = peakLists.Count;

                    // Peak list indices run from 1 to Count inclusive, and the exported
                    // PeakListIndex is this index.
                    for (int i = 1; i <= peakListLength; i++)
                    {
                        if (progress.IsCancelRequested())
                        {
                            return false;
                        }
                        if (DeNovoResults.HasSolutions(i))
                        {
                            var strBuilder = new StringBuilder();
                            // A peak list can hold several solution groups, each with an optional
                            // precursor mass, and every solution in every group becomes one CSV
                            // row.
                            foreach (ms_denovo_solutions allSolutions in DeNovoResults.GetAllSolutionsForPeakList(i))
                            {
                                foreach (ms_denovo_solution solution in allSolutions)
                                {
                                    if (exportSubProjectColumn)
                                    {
                                        strBuilder.AppendFormat("\"{0}\",", project_.MdroProject.Path);
                                    }

                                    PurifierDenovoCombs denovoCombs = solution.PurifierDenovoCombs(project_.ProjectManager.MascotConfigFiles, DeNovoResults.GetParams());

                                    // ObsMOverZ uses the group's precursor mass when one is set,
                                    // otherwise the peak list's precursor m/z. Enzyme value 1
                                    // prints yes. FullSequence shows only variable modifications,
                                    // with the fixed ones passed in by their resolved names.
                                    strBuilder.AppendFormat("{0},\"{1}\",{2},{3:0.000},{4},\"{5}\",\"{6}\",\"{7}\"\n", i,
                                            peakLists[i, 1].Title, solution.GetCharge(),
                                            allSolutions.PrecursorMass ?? peakLists[i, 1].PrecursorMZRatio,
                                            solution.GetScore(), solution.GetEnzyme() == 1 ? "yes" : "no",
                                            solution.GetShortSeq(), denovoCombs.GetFullSequenceVarModsOnly(getFixedModificationNames(true), false));
                                }
                            }
                            // One write per peak list, after all of its rows have been built.
                            csv.Write(strBuilder);
                        }

                        // Example: with 200 peak lists that had to be loaded first, multiplier is
                        // 50, so at i = 100 the result is 100/200*50 = 25 plus 50 = 75 percent.
                        // Without loading, the same i gives 50.
                        short percentageDone = (short)(((double)i / (double)peakListLength) * multiplier);
                        percentageDone += (short)(100 - multiplier);
                        short percentageDoneAll = percentageDone;
                        progress.UpdateProgress(1, percentageDone, percentageDoneAll);

                    }
                    return true;
                }
                catch (Exception e)
                {
                    // Rows already written to csv before the failure remain there; the error is
                    // recorded as fatal and the caller receives false.
                    project_.ProjectManager.addError(ErrorCodes_e.ERR_FATAL, e.Message, e.GetType().Name, e.HResult);
                    project_.ProjectManager.getLoggingMonitor().logMessage(ms_loggingmonitor.Level_e.LOG_ERROR, ms_loggingmonitor.Source_e.MATRIX_PURIFIERAPI, 0, e.StackTrace);
                    return false;
                }
            }
        }

        /// <summary>
        /// Writes the Header section with the assembly version and the search parameters, then one
        /// table each for fixed and variable modifications, and finally the Denovo Solutions title
        /// that exportDenovo writes under.
        /// </summary>
        private bool exportCSVHeader(StreamWriter csv)
        {
            try
            {
                csv.Write("\nHeader," + seperator + "\n");
                StringBuilder strBuild = new StringBuilder();
                // The version comes from the assembly that defines the runtime type of this
                // object.
                strBuild.AppendFormat("Mascot Distiller Version,\"{0}\"\n",Assembly.GetAssembly(GetType()).GetName().Version);
                strBuild.AppendFormat("Instrument Type,\"{0}\"\n", DeNovoResults.GetParams().GetINSTRUMENT());
                strBuild.AppendFormat("Enzyme,\"{0}\"\n", DeNovoResults.GetParams().GetCLE());
                strBuild.AppendFormat("Maximum Missed Cleavages,{0}\n", DeNovoResults.GetParams().GetPFA());
                strBuild.AppendFormat("Peptide Mass Tolerance,{0:0.000}\n", DeNovoResults.GetParams().GetTOL());
                strBuild.AppendFormat("Peptide Mass Tolerance Units,\"{0}\"\n", DeNovoResults.GetParams().GetTOLU());
                strBuild.AppendFormat("Fragment Mass Tolerance,{0:0.000}\n", DeNovoResults.GetParams().GetITOL());
                strBuild.AppendFormat("Fragment Mass Tolerance Units,\"{0}\"\n", DeNovoResults.GetParams().GetITOLU());
                strBuild.AppendFormat("Fixed Modifications,\"{0}\"\n", DeNovoResults.GetParams().GetMODS());
                strBuild.AppendFormat("Variable Modifications,\"{0}\"\n", DeNovoResults.GetParams().GetIT_MODS());
                csv.Write(strBuild);
                
                // Pass 0 handles fixed modifications and pass 1 handles variable ones. Because &&
                // binds tighter than ||, a pass is skipped exactly when its own modification count
                // is zero.
                for (int j = 0; j < 2; j++)
                {
                    if (j == 0 && DeNovoResults.GetParams().GetNUMFIXEDMODS() == 0 || j == 1 && DeNovoResults.GetParams().GetNUMVARMODS() == 0)
                    {
                        continue;
                    }
                    csv.Write("\n" + (j == 0 ? "Fixed" : "Variable") + " Modifications," + seperator + "\n");
                    strBuild = new StringBuilder();
                    int mods = j == 0 ? DeNovoResults.GetParams().GetNUMFIXEDMODS() : DeNovoResults.GetParams().GetNUMVARMODS();
                    // Modification indices are 1-based. The column-title row is added just before
                    // the first modification, so an empty table never gets one.
                    for (int i = 1; i <= mods; i++)
                    {
                        if (i == 1)
                        {
                            strBuild.Append("Identifier,Name,Delta,Neutral loss(es)\n");
                        }

                        double delta;
                        string neutralLoss;
                        string modName = j == 0 ? DeNovoResults.GetParams().GetFixedModsName(i) : DeNovoResults.GetParams().GetVarModsName(i);

                        // Modifications found in either mod file get their monoisotopic delta and
                        // neutral losses; unknown names get only the identifier and name columns.
                        if (getModificationDeltaAndNL(modName, out delta, out neutralLoss))
                        {
                            
                            strBuild.AppendFormat("{0},\"{1}\",{2:0.0000},{3}\n", i, modName,
                                                      delta, neutralLoss);

                        }
                        else
                        {
                            strBuild.AppendFormat("{0},\"{1}\"\n", i, modName); 
                        }
                    }
                    csv.Write(strBuild.ToString());
                }
                csv.Write("\nDenovo Solutions," + seperator + "\n");
                return true;
            }
            catch (Exception e)
            {
                project_.ProjectManager.addError(ErrorCodes_e.ERR_FATAL, e.Message,e.GetType().Name,e.HResult);
                project_.ProjectManager.getLoggingMonitor().logMessage(ms_loggingmonitor.Level_e.LOG_ERROR, ms_loggingmonitor.Source_e.MATRIX_PURIFIERAPI, 0, e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Returns a new search marked as new that shares this search's parameters and schema
        /// directory but holds only the given peak list's solutions at its precursor m/z. The
        /// result set is empty when there are none. Assigning result_ directly means the copy never
        /// parses a file.
        /// </summary>
        public DeNovoSearch GetResultsForPeakList(PeakList peakList)
        {
            DeNovoSearch denovoSearch = new DeNovoSearch(project_);
            ms_denovo_results outputResults = new ms_denovo_results(DeNovoResults.GetParams(), DeNovoResults.GetSchemaDirectory(),project_.ProjectManager.MascotConfigFiles);
           if (DeNovoResults.HasSolutions(peakList.Index, peakList.PrecursorMZRatio))
            {
                outputResults.SetSolutionsForPeakList(peakList, DeNovoResults.GetSolutionsForPeakList(peakList.Index, peakList.PrecursorMZRatio).Yield());
                
            }
            denovoSearch.result_ = outputResults;
            return denovoSearch;
        }

        /// <summary>
        /// Serializes the results to a versioned XML document, parsing them first if needed.
        /// Returns null if cancelled. When the caller passes no progress id, it creates its own
        /// progress item and marks it finished at the end.
        /// </summary>
        internal XmlDocument ToXML(long progressId = PurifierProgressPump.NO_PROGRESS_ID)
        {
            if (result_ == null) parseResults();
            bool createdProgressId = false;
            if (progressId == PurifierProgressPump.NO_PROGRESS_ID)
            {
                progressId = project_.ProjectManager.ProgressPump.AddProgressItem(1, TaskNames.TASK_EXPORTDENOVO,true,false,true);
                createdProgressId = true;
            }
            short prevCompleted;
            project_.ProjectManager.ProgressPump.TryGetProgressItemPercentageCompleted(progressId, out prevCompleted);
            int taskCount = project_.ProjectManager.ProgressPump.GetProgressItemNumberOfSubTasks(progressId);
            // Fraction of the overall progress that one sub-task is worth, e.g. 4 sub-tasks give
            // 0.25.
            double taskPercentage = (100 / (double)taskCount) / 100;
            int currentTask;
            project_.ProjectManager.ProgressPump.TryGetProgressItemCurrentSubTask(progressId, out currentTask);

            XmlDocument doc = new XmlDocument();

           
            XmlNode xmlDeclaration = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            doc.AppendChild(xmlDeclaration);
            // The root element carries the de novo namespace, the schema location and format
            // version 1.2.
            XmlElement root = doc.CreateElement("DenovoResult", DistillerNamespaces.DENOVO_XMLNS);

            root.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
            root.SetAttribute("schemaLocation", "http://www.w3.org/2001/XMLSchema-instance", "http://schemas.distiller.example/xmlns/schema/distiller_denovo_result_1 http://schemas.distiller.example/xmlns/schema/distiller_denovo_result_1/distiller_denovo_result_1.xsd");
            root.SetAttribute("majorVersion", "1");
            root.SetAttribute("minorVersion", "2");
            doc.AppendChild(root);

            //Config files
            XmlElement instrumentElement = null;
            XmlElement enzymesElement = null;
            XmlElement massesElement = null;
            XmlElement modFileElement = null;

            // Each config file is embedded only when present and valid, serialized to a string and
            // escaped into a Val attribute.
            if (result_.Instrument != null && result_.Instrument.isValid() && result_.Instrument.getNumberOfInstruments() > 0)
            {
                instrumentElement = doc.CreateElement("fragmentation_rules", DistillerNamespaces.DENOVO_XMLNS);
                instrumentElement.SetAttribute("Val", result_.Instrument.SaveBuffer(project_.ProjectManager).RoverURLEscape());
            }

            if (result_.Enzymes != null && result_.Enzymes.isValid() && result_.Enzymes.getNumberOfEnzymes() > 0)
            {
                enzymesElement = doc.CreateElement("enzymes", DistillerNamespaces.DENOVO_XMLNS);
                enzymesElement.SetAttribute("Val", result_.Enzymes.ToString(project_.ProjectManager).RoverURLEscape());
            }

            if (result_.Masses != null && result_.Masses.isValid())
            {
                massesElement = doc.CreateElement("masses", DistillerNamespaces.DENOVO_XMLNS);
                massesElement.SetAttribute("Val", result_.Masses.SaveBuffer(project_.ProjectManager).RoverURLEscape());
            }

            // The mod file is written only alongside the masses element, never on its own.
            if (result_.ModFile != null && massesElement != null)
            {
                modFileElement = doc.CreateElement("mod_file", DistillerNamespaces.DENOVO_XMLNS);
                modFileElement.SetAttribute("Val", result_.ModFile.SaveBuffer(project_.ProjectManager).RoverURLEscape());
            }

            // The wrapper element is added only when at least one config file was written.
            if (instrumentElement != null || enzymesElement != null || massesElement != null || modFileElement != null)
            {
                XmlElement searchConfigFiles = doc.CreateElement("SearchConfigurationFiles", DistillerNamespaces.DENOVO_XMLNS);
                if (instrumentElement != null) searchConfigFiles.AppendChild(instrumentElement);
                if (enzymesElement != null) searchConfigFiles.AppendChild(enzymesElement);
                if (massesElement != null) searchConfigFiles.AppendChild(massesElement);
                if (modFileElement != null) searchConfigFiles.AppendChild(modFileElement);
                root.AppendChild(searchConfigFiles);
            }


            // Counts loop iterations for progress, independent of the actual peak list id values.
            int currentPeaklist = 1;

                int maxPeaklists = result_.GetMaxPeakListId();
                int minPeaklists = result_.GetMinPeakListId();
                int totalPeaklists = maxPeaklists - minPeaklists + 1;
                // Visits every id from the smallest to the largest stored peak list id, including
                // ids that have no solutions.
                for(int peaklistId = result_.GetMinPeakListId(); peaklistId <= result_.GetMaxPeakListId() ; peaklistId++)
            {
                if (project_.ProjectManager.ProgressPump.WasCancelRequested(progressId))
                {
                    return null;
                }
                if (DeNovoResults.HasSolutions(peaklistId))
                {
                    IEnumerable<ms_denovo_solutions> allSolutions = DeNovoResults.GetAllSolutionsForPeakList(peaklistId);
                    if (allSolutions != null)
                    {
                        foreach (ms_denovo_solutions solutions in allSolutions)
                        {
                            XmlElement solutionElement = doc.CreateElement("DenovoSolutions", DistillerNamespaces.DENOVO_XMLNS);

                            // Each solution group becomes a DenovoSolutions element, and the
                            // precursor attribute is present only when the group has a precursor
                            // mass.
                            solutionElement.SetAttribute("PeakListID", ""+solutions.GetPeakListId());
                            if (solutions.PrecursorMass.HasValue)
                            {
                                solutionElement.SetAttribute("Precursor", solutions.PrecursorMass.Value.ToBase64());
                            }
                            root.AppendChild(solutionElement);
                            foreach (ms_denovo_solution solution in solutions)
                            {

                                // Each solution becomes a DenovoSolution child. AllTags and
                                // fullSeq are escaped; shortSeq and denovoSpec are written as
                                // returned.
                                XmlElement solutionsElement = doc.CreateElement("DenovoSolution", DistillerNamespaces.DENOVO_XMLNS);
                                solutionElement.AppendChild(solutionsElement);

                                solutionsElement.SetAttribute("Charge", "" + solution.GetCharge());
                                solutionsElement.SetAttribute("AllTags", solution.GetCombinedTags().RoverURLEscape());
                                solutionsElement.SetAttribute("Score", "" + solution.GetScore());
                                solutionsElement.SetAttribute("Enzyme", "" + solution.GetEnzyme());
                                solutionsElement.SetAttribute("fullSeq", solution.GetFullSeq().RoverURLEscape());
                                solutionsElement.SetAttribute("shortSeq", solution.GetShortSeq());
                                solutionsElement.SetAttribute("denovoSpec", solution.GetDenovoSpec());
                                solutionsElement.SetAttribute("NTerm", "" + solution.GetNTerm());
                                solutionsElement.SetAttribute("CTerm", "" + solution.GetCTerm());
                                solutionsElement.SetAttribute("UseEtag", solution.IsUseEtags().ToOneOrZero());
                            }
                        }
                    }
                } 
                else 
                {
                    try
                    {
                        // An id with no solutions still gets an empty DenovoSolutions element
                        // carrying the peak list's precursor m/z. If the peak list lookup throws
                        // IndexOutOfRangeException, that id is skipped.
                        PeakList peakList = project_.PeakLists[peaklistId, 1];
                        XmlElement solutionElement = doc.CreateElement("DenovoSolutions", DistillerNamespaces.DENOVO_XMLNS);
                        solutionElement.SetAttribute("PeakListID", "" + peaklistId);
                        solutionElement.SetAttribute("Precursor", peakList.Precursor.MZRatio.ToBase64());
                        root.AppendChild(solutionElement);
                    }
                    catch (IndexOutOfRangeException) 
                    {
                        
                    }
                }
                // Example: with 50 ids, at the 10th percentageDone is 20. With 4 sub-tasks and 25
                // percent done before, the overall value is 25 + 20*0.25 = 30. With a single
                // sub-task, both values are 20.
                short percentageDone = (short)(((double)currentPeaklist / (double)totalPeaklists) * 100);
                short percentageDoneAll = taskCount > 1 ? (short)(prevCompleted+(percentageDone * taskPercentage)) : percentageDone;
                project_.ProjectManager.ProgressPump.UpdateProgress(progressId, currentTask, percentageDone, percentageDoneAll);
                currentPeaklist++;
            }
            // Only a progress item created here is closed here; an item owned by the caller is
            // left for the caller to finish.
            if (createdProgressId)
            {
                project_.ProjectManager.ProgressPump.UpdateProgress(progressId, 1, 100, 100, false, "", ProgressStatus.Finished);
            }
            return doc;
        }

        /// <summary>
        /// Writes the results into the project's de novo stream, removes that stream when the
        /// search is marked for deletion, or does nothing when unchanged results are already
        /// stored. With saveAs, the existing-stream checks are bypassed, so results are always
        /// written and no existing stream is deleted first.
        /// </summary>
        internal bool SaveToProjectFile(MDROProject project, bool saveAs = false, long progressId = PurifierProgressPump.NO_PROGRESS_ID, int task = 1, short taskPercentage = 100)
        {
            short startPercentage = 0;
            if (progressId != PurifierProgressPump.NO_PROGRESS_ID)
            {
                project_.ProjectManager.ProgressPump.TryGetProgressItemPercentageCompleted(progressId, out startPercentage);
            }

            // The progress message is chosen by IsDelete; the finally block advances the overall
            // value by taskPercentage whatever the outcome.
            if (progressId != PurifierProgressPump.NO_PROGRESS_ID) project_.ProjectManager.ProgressPump.UpdateProgress(progressId, task, 100, startPercentage, false, IsDelete ? "RemovingDenovoFromProject".ToResourceMessage() : "SavingDenovoToProject".ToResourceMessage(), ProgressStatus.RunningNoCancel);

            using (MDROProjectStreamHelper helper = new MDROProjectStreamHelper(project))
            {
                int stream = project_.ProjectManager.DistillerData.DenovoStreamId;
                try
                {
                    // The delete path always returns true without serializing anything; the stream
                    // is removed only when it exists and saveAs is false.
                    if (IsDelete)
                    {
                        if (!saveAs && helper.DoesStreamExist(mdroProjectStm_e.mdroProjectStmRover, stream))
                        {
                            helper.DeleteStream(mdroProjectStm_e.mdroProjectStmRover, stream);
                            return true;
                        }
                        else
                        {
                            return true;
                        }
                    }

                    // Unchanged results that already have a stream need no rewrite.
                    if (!saveAs && !newResults_ && helper.DoesStreamExist(mdroProjectStm_e.mdroProjectStmRover, stream))
                    {
                        return true;
                    }

                    // The results go through a temp file because the stream helper saves from a
                    // file path.
                    String tmpFilename = project_.ProjectManager.GetTempFileName();
                    ToXML(progressId).SaveXmlFile(tmpFilename);

                    // The old stream is deleted before saving, so the stream holds only the new
                    // content.
                    if (!saveAs && helper.DoesStreamExist(mdroProjectStm_e.mdroProjectStmRover, stream))
                    {
                        ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.LOG_DEBUG, ms_loggingmonitor.Source_e.MATRIX_PURIFIERAPI, 263069, "Deleting existing denovo results stream from project file");
                        helper.DeleteStream(mdroProjectStm_e.mdroProjectStmRover, stream);
                    }
                    ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.LOG_PROGRESS, ms_loggingmonitor.Source_e.MATRIX_PURIFIERAPI, 263068, "Saving denovo project stream " + stream);
                    helper.SaveFileToStream(tmpFilename, mdroProjectStm_e.mdroProjectStmRover, stream, true);

                    // The temp file is removed only after it has been copied into the stream.
                    if (File.Exists(tmpFilename))
                    {
                        File.Delete(tmpFilename);
                    }

                    // Clearing the flag here, after a successful write, lets the next save skip
                    // until new changes arrive.
                    if(newResults_) {
                        newResults_ = false;
                    }

                    return true;
                }
                catch (COMException ce)
                {
                    project_.ProjectManager.addError(ErrorCodes_e.ERR_MDRO_FATAL_ERROR, ce.Message, ce.HResult);
                    ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.LOG_ERROR, ms_loggingmonitor.Source_e.MATRIX_PURIFIER, project_.ProjectManager.getLastError(), ce.StackTrace);
                    return false;
                }
                catch (Exception ex)
                {
                    var e = new PurifierApiInternalException(ex);
                    project_.ProjectManager.addError(e.ErrorCode, e.InnerExceptionMessage, e.InnerExceptionType, e.InnerExceptionHResult);
                    ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.LOG_ERROR, ms_loggingmonitor.Source_e.MATRIX_PURIFIERAPI, project_.ProjectManager.getLastError(), e.InnerExceptionStackTrace);
                    return false;
                }
                finally
                {
                    if (progressId != PurifierProgressPump.NO_PROGRESS_ID) project_.ProjectManager.ProgressPump.UpdateProgress(progressId, task, 100, (short)(startPercentage + taskPercentage), false, IsDelete ? "RemovingDenovoFromProject".ToResourceMessage() : "SavingDenovoToProject".ToResourceMessage(), ProgressStatus.RunningNoCancel);
                }
            }
        }

        /// <summary>
        /// Maps fixed modifications 1..n to array slots 0..n-1, using the modification's clean
        /// title when a definition is found and the raw parameter name otherwise.
        /// </summary>
        private string[] getFixedModificationNames(bool cleanModNames = false)
        {
            string[] modNames = new string[DeNovoResults.GetParams().GetNUMFIXEDMODS()];
            for (int i = 1; i <= modNames.Length; i++) {

                ms_modification mod;
                if (getModification(DeNovoResults.GetParams().GetFixedModsName(i), out mod))
                {
                    modNames[i - 1] = mod.GetCleanTitle();
                }
                else
                {
                    modNames[i - 1] = DeNovoResults.GetParams().GetFixedModsName(i);
                }

            }
            return modNames;
        }

        /// <summary>
        /// Returns false, with delta 0 and nl empty, when the name is unknown. Otherwise it gives
        /// the monoisotopic delta and the neutral losses joined by commas with up to four decimals,
        /// or "0" when there are none. Example: losses 18.010565 and 0 give "18.0106,0".
        /// </summary>
        private bool getModificationDeltaAndNL(string modName, out double delta, out String nl)
        {
            delta = 0;
            nl = "";
            bool exists = false;
            ms_modification mod;

            if (getModification(modName, out mod))
            {
                exists = true;
                delta = mod.getDelta(MASS_TYPE.MASS_TYPE_MONO);
                vectord nlosses = mod.getNeutralLoss(MASS_TYPE.MASS_TYPE_MONO);
                StringBuilder nls = new StringBuilder();
                for (int j = 0; j < nlosses.Count; j++)
                {
                    if (j > 0) nls.Append(",");
                    nls.AppendFormat("{0:0.####}", nlosses[j]);
                }
                if (nls.Length == 0)
                {
                    nls.Append("0");
                }
                nl = nls.ToString();
  
            }

            return exists;
        }

        /// <summary>
        /// Looks in the Mascot config mod file first and falls back to the Distiller data mod file;
        /// mod is null when neither knows the name.
        /// </summary>
        private bool getModification(string modName,out ms_modification mod)
        {
            mod = null;

            if ((mod = project_.ProjectManager.MascotConfigFiles.ModFile.getModificationByName(modName)) == null)
            {
                mod = project_.ProjectManager.DistillerData.GetModFile().getModificationByName(modName);
            }

            return mod != null;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies nothing and checks for subscribers before invoking, so raising with no listeners
        /// is a no-op.
        /// </summary>
        private void RaisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(property));
            }
        }
    }

    /// <summary>
    /// Collects one peak list's sequence tags and de novo solutions by precursor charge, then
    /// produces MGF text per charge.
    /// </summary>
    public class MGFSequenceTagsQuery
    {
        /// <summary>
        /// Several tags can share one precursor charge.
        /// </summary>
        private MultiMap<int, PurifierSequenceTag> tags_;
        /// <summary>
        /// Keyed by each solution's own charge.
        /// </summary>
        private MultiMap<int, ms_denovo_solution> denovo_;
        private PeakList pklList_;

        /// <summary>
        /// Sorted, distinct charges that have at least one tag or solution.
        /// </summary>
        public int[] PrecursorCharges {
            get { return tags_.Keys.Union(denovo_.Keys).OrderBy(s => s).ToArray(); }
        }

        public MGFSequenceTagsQuery(PeakList peakList)
        {
            tags_ = new MultiMap<int, PurifierSequenceTag>();
            denovo_ = new MultiMap<int, ms_denovo_solution>();
            pklList_ = peakList;
        }

        public void AddSequenceTag(PurifierSequenceTag tag, int precursorCharge)
        {
            tags_.Add(precursorCharge, tag);
        }

        /// <summary>
        /// Only solutions that carry tags are kept, because GetQuery emits their query tags.
        /// </summary>
        public void AddDenovoTag(ms_denovo_solution denovo)
        {
            if(denovo.GetAllTags()!=null) denovo_.Add(denovo.GetCharge(), denovo);
        }

        
        /// <summary>
        /// Returns an empty string unless the charge is one of the peak list's precursor charges
        /// and has at least one tag or solution; otherwise it returns a single BEGIN IONS ... END
        /// IONS block.
        /// </summary>
        public string GetQuery(int precursorCharge)
        {
            PeakList pkl = pklList_;
            StringBuilder queryBuilder = new StringBuilder();
            if (pkl.PrecursorChargeList.Contains(precursorCharge))
            {
                if (tags_.ContainsKey(precursorCharge) || denovo_.ContainsKey(precursorCharge))
                {
                    queryBuilder.AppendLine("BEGIN IONS");
                    queryBuilder.AppendLine(String.Format("TITLE={0}", pkl.Title));

                    // Polarity is the sign of the charge, e.g. -2 gives -1, and it is passed with
                    // the charge to convert the precursor m/z for PEPMASS, written with four
                    // decimals.
                    int polarity = precursorCharge / Math.Abs(precursorCharge);
                    queryBuilder.AppendLine(String.Format("PEPMASS={0:F4}", CalcMass.Convert2Charge(pkl.PrecursorMZRatio, precursorCharge, polarity)));

                    int chargeAbs = polarity;
                    queryBuilder.AppendLine(String.Format("CHARGE={0}", String.Format("{0}{1}", chargeAbs == 0 ? "Mr" : chargeAbs + "", chargeAbs == 0 ? "" : (chargeAbs > 0 ? "+" : "-"))));

                    // Sequence tag lines come before the de novo tags, one line per tag.
                    if (tags_.ContainsKey(precursorCharge))
                    {
                        foreach (PurifierSequenceTag tag in tags_[precursorCharge])
                        {
                            queryBuilder.AppendLine(tag.ToMFGQueryTag());
                        }
                    }

                    if (denovo_.ContainsKey(precursorCharge))
                    {
                        foreach (ms_denovo_solution denovo in denovo_[precursorCharge])
                        {
                            // Each solution's query tags are appended exactly as returned, with no
                            // line break added.
                            queryBuilder.Append(denovo.GetQueryTags());
                        }
                    }

                    queryBuilder.AppendLine("END IONS");
                }
            }
            return queryBuilder.ToString();
        }
    }

    
}
