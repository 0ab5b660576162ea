using Alphaleonis.Win32.Filesystem;
using quasanix.msparser;
using quasanix.purifier_api.denovo;
using quasanix.purifier_api.Sequence;
using quasanix.purifier_api.sequencetags;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.legacy;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.Rover;
using mdroapi;
using PurifierApiExtensionMethods;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml;


namespace quasanix.purifier_api
{
    /// <summary>
    /// Wrapper class for de novo tags.
    /// </summary>
    public class SequenceTags : ErrorHandler
    {
        #region Private member fields

        private ErrorHandlerImpl errorHandler_;
        private Project project_;

        private ms_sequencetags results_;
        private List<PurifierAminoAcids> allAAs_ = null;
        private List<PurifierAminoAcids> allTermAAs_ = null;
        private bool newResults_ = false;

        #endregion

        #region Delegates, events and event wrapper methods
        /// <summary>
        /// Event that will be fired when calculating sequence tags.
        ///  Whenever a sequence tag is calculated, this event
        ///  is triggered, providing a hook to the sequence
        ///  tag or the peaklist.
        /// </summary>
        public event NewSequenceTagEventHandler NewSequenceTag;

        #endregion

        #region Properties

        internal List<PurifierAminoAcids> AllAAs
        {
            get
            {

                // Either cache getter fills both lists, so they always come from the same
                // preferences. They are never rebuilt afterwards, so preference changes made after
                // the first use are not picked up.
                if (allAAs_ == null)
                {
                    ModdedResidues dr = new ModdedResidues(project_.ProjectManager.DistillerData.DefaultMascotServer.ConfigFiles);
                    generateAminoAcids(dr.MakeModdedResidues(project_.ProjectManager.DistillerData.DenovoTagPrefs.Parameters),
                        dr.MakeTerminalResidues(project_.ProjectManager.DistillerData.DenovoTagPrefs.Parameters));
                }
                return allAAs_;
            }
        }

        internal List<PurifierAminoAcids> AllTermAAs
        {
            get
            {

                if (allTermAAs_ == null)
                {
                    ModdedResidues dr = new ModdedResidues(project_.ProjectManager.DistillerData.DefaultMascotServer.ConfigFiles);
                    generateAminoAcids(dr.MakeModdedResidues(project_.ProjectManager.DistillerData.DenovoTagPrefs.Parameters),
                        dr.MakeTerminalResidues(project_.ProjectManager.DistillerData.DenovoTagPrefs.Parameters));
                }
                return allTermAAs_;
            }
        }


        /// <summary>
        /// Get a reference to the de novo tags.
        /// </summary>
        public ms_sequencetags Tags { get { return results_; } private set { results_ = value; } }

        /// <summary>
        /// Check if the results are valid.
        /// </summary>
        public bool IsValid { get { return isValid(); } }

        /// <summary>
        /// Are the sequence tags loaded from the project.
        /// </summary>
        public bool IsLoaded { get { return results_ != null; } }

        /// <summary>
        /// Are the sequence tags loaded to be deleted,
        /// when the project is next saved.
        /// </summary>
        public bool IsDelete { get; set; }

        /// <summary>
        /// Reference to the project the instance is for.
        /// </summary>
        public Project Project { get { return project_; } }
        #endregion

        #region Constructors and destructors
        /// <summary>
        /// Wrapper constructor
        /// </summary>
        /// <param name="owner">The project the instance is for.</param>
        public SequenceTags(Project owner, bool load = true)
        {
            project_ = owner;

            errorHandler_ = new ErrorHandlerImpl();

            if (load)
                Load();
            else
                newResults_ = true;
        }


        #endregion

        #region Public methods

        /// <summary>
        /// Loads the de novo tags from the project.
        /// </summary>
        /// <returns>Returns true if the operation is successful.</returns>
        public bool Load()
        {
            //if the tags are to be removed once the project is saved return false
            if (IsDelete)
                return false;

            //if the data has already been loaded then return true
            if (IsLoaded)
                return true;

            //reset the errors
            clearAllErrors();


            // A missing stream is logged as an error, so IsValid reports false and no tags are
            // loaded.
            if (!project_.MdroProject.DoesStreamExist(mdroapi.mdroProjectStm_e.mdroProjectStmRover, project_.ProjectSettings.SequenceTagsStreamId))
            {
                addError(ErrorCodes_e.ERR_MDRO_MISSING_STREAM, "mdroProjectStmRover", project_.ProjectSettings.SequenceTagsStreamId, project_.Title);
                return IsValid;
            }

            string tmpName = project_.GetTempFileName();

            try
            {
                //get a reference to the de novo tag stream
                mdroapi.IMDROProjectIOStream revStm = project_.MdroProject.OpenStream(1, mdroapi.mdroProjectStm_e.mdroProjectStmRover, project_.ProjectSettings.SequenceTagsStreamId);

                //open it as a text streamto read in the XML
                MdroTextStream txtStm = new MdroTextStream(revStm);
                txtStm.beginRead();

                //write XML to a temp file
                using (System.IO.StreamWriter sw = new System.IO.StreamWriter(tmpName, false))
                {
                    string textData;
                    // The stream is read in chunks of 1024 characters until an empty read signals
                    // the end of the data.
                    while (!string.IsNullOrEmpty(textData = txtStm.read(1024)))
                        sw.Write(textData);

                    sw.Flush();
                }

                txtStm.endRead();

                //close the stream
                revStm.Close();

                // A first pass only checks that the root element exists. The file is then opened
                // again, so that parsing starts at the beginning of the document.
                using (XmlReader xml_reader = XmlReader.Create(tmpName))
                {
                    //make sure the XML is valid
                    if (!xml_reader.ReadToFollowing("SequenceTags"))
                        addError(ErrorCodes_e.ERR_MISSING_XML_ELEMENT, "SequenceTags");
                }

                if (IsValid)
                {
                    //create a new instance of a de novo tag list
                    results_ = new ms_sequencetags();

                    //parse the XML
                    using (XmlReader xml_reader = XmlReader.Create(tmpName))
                        results_.ParseXML(xml_reader);
                }
            }
            catch (Exception e)
            {
                PurifierApiInternalException exception = new PurifierApiInternalException(e);
                addError(exception.ErrorCode, e.Message);
            }
            finally
            {
                //clean up
                if (File.Exists(tmpName))
                    File.Delete(tmpName);

                // The helper delegates are attached in finally, so they are set up even when
                // parsing partly failed. Tags loaded without them could not compute sequences or
                // queries.
                if (results_ != null && results_.Count > 0)
                {
                    foreach (ms_sequencetag seqTag in results_)
                    {
                        seqTag.CalculateSequenceTagHelper = calculateSequenceTags;
                        seqTag.GenerateMGFSequenceTagHelper = generateMGFQuery;
                    }
                }
            }

            return IsValid;
        }

        /// <summary>
        /// Write the de novo tags to disk.
        /// </summary>
        /// <param name="file">Name of the file.</param>
        /// <returns>Returns true if the operation is successful.</returns>
        public bool ToXml(string file)
        {
            Load();
            //if the data has been loaded and the data, dump it to an xml file
            if (IsLoaded && IsValid)
            {
                Tags.ToXML().SaveXmlFile(file);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Retrieve the de novo tags associated with the peak list.
        /// </summary>
        /// <param name="peakList">The peak list of interest.</param>
        /// <returns></returns>
        public ms_sequencetags GetPeakListSequenceTags(PeakList peakList)
        {
            ms_sequencetags returnSet = new ms_sequencetags();

            if (Tags != null)
            {
                // Tags are matched to the peak list by index first. The precursor rules below then
                // decide which precursor of the list a tag belongs to.
                IEnumerable<ms_sequencetag> relevantTags = Tags.Where(t => t.PeakListID == peakList.Index);

                //did we find any sequence tags for this peaklist.
                if (relevantTags != null)
                {
                    foreach (ms_sequencetag tag in relevantTags)
                    {
                        if (tag.PrecursorMass != 0) {
                            if (peakList.PrecursorCount > 1)
                            {
                                //if the precursor m/z are the same then add
                                if (peakList.PrecursorMZRatio == tag.PrecursorMass)
                                {
                                    returnSet.AddSequenceTag(tag);
                                }
                                //search through the set of precursor m/z's for this peaklist to find a match
                                else {
                                    bool foundMatch = false;
                                    // Precursors are indexed from 1 up to PrecursorCount,
                                    // inclusive.
                                    for (int i = 1; i <= peakList.PrecursorCount; i++)
                                    {
                                        if ((peakList.MdroPeakList as mdroapi.IPeakList5).Precursors[i].MZRatio == tag.PrecursorMass)
                                        {
                                            foundMatch = true;
                                            break;
                                        }
                                    }

                                    /* if we didn't find a match. we need to check
                                     * to see if the current precursor is closer
                                     * than any of the other precursors */
                                    if (!foundMatch)
                                    {
                                        // When there is no exact match, the tag is kept only if
                                        // this peak list's own precursor is at least as close as
                                        // every other precursor. A tie keeps it.
                                        double diff = Math.Abs(peakList.PrecursorMZRatio - tag.PrecursorMass);
                                        bool valid = true;

                                        for (int i = 1; i <= peakList.PrecursorCount; i++)
                                        {
                                            if (i != peakList.PrecursorIndex)
                                            {
                                                if (Math.Abs((peakList.MdroPeakList as mdroapi.IPeakList5).Precursors[i].MZRatio - tag.PrecursorMass) < diff)
                                                {
                                                    valid = false;
                                                    break;
                                                }
                                            }
                                        }

                                        if (valid)
                                            returnSet.AddSequenceTag(tag);
                                    }
                                }
                            }
                            //is their's only 1 precursor.
                            else
                                returnSet.AddSequenceTag(tag);
                        }
                        //if we don't have a precursor ... add to the first entry
                        else if (peakList.PrecursorCount <= 1 || peakList.PrecursorIndex == 1)
                            returnSet.AddSequenceTag(tag);
                    }
                }
            }

            return returnSet;
        }

        /// <summary>
        /// Does the sequence tag set contain the supplied sequence
        ///  tag.
        /// </summary>
        /// <param name="tag">The sequence tag of interest.</param>
        /// <returns></returns>
        public bool Contains(ms_sequencetag tag)
        {
            if (tag == null)
                return false;

            return Tags != null && Tags.Count > 0 && Tags.Contains(tag);
        }

        /// <summary>
        /// Clear all sequence tags. This will force a reload
        ///  from the project when the tags are next required. 
        /// This will remove all sequence tag data from the 
        ///  project.
        /// </summary>
        public void Clear()
        {
            if (Tags != null)
            {
                // Clearing marks the set dirty so the next save writes the now empty list over the
                // stored stream.
                if (!newResults_)
                    newResults_ = true;

                Tags.Clear();
            }
        }

        /// <summary>
        /// Add a sequence tag to the project.
        /// </summary>
        /// <param name="tag">The tag to add.</param>
        /// <returns>Returns true if the operation is successful</returns>
        public bool AddNewSequenceTag(ms_sequencetag tag)
        {
            // Tags can be added only in the Search Toolbox environment. A tag that is already
            // present is rejected and false is returned.
            if (PurifierApiEnvironment.IsSearchToolbox && !Contains(tag))
            {
                newResults_ = true;

                //create a new tag list if the current
                //  list doesn't exist
                if (Tags == null)
                {
                    Tags = new ms_sequencetags();
                    // Creating a new list cancels any pending delete, so the new tags are saved.
                    IsDelete = false;
                }

                tag.CalculateSequenceTagHelper = calculateSequenceTags;
                tag.GenerateMGFSequenceTagHelper = generateMGFQuery;
                Tags.AddSequenceTag(tag);

                //determine if any objects are listening to the new tag event
                //  to trigger the event
                if (NewSequenceTag != null)
                    NewSequenceTag(this, new NewSequenceTagEventArgs(tag));

                return true;
            }

            return false;
        }

        /// <summary>
        /// Add a new sequence tag using the supplied peak list
        ///  and peak identifier
        /// </summary>
        /// <param name="pkl">The peak list of interest.</param>
        /// <param name="peakid">The starting point for the tag.</param>
        /// <param name="charge">The precursor charge.</param>
        /// <param name="newTag">The newly created peak tag.</param>
        /// <returns>Returns true if the operation is successful</returns>
        public bool AddNewSequenceTag(PeakList pkl, int peakid, int charge, out ms_sequencetag newTag)
        {
            newTag = null;

            if (PurifierApiEnvironment.IsSearchToolbox)
            {
                newResults_ = true;

                newTag = new ms_sequencetag();
                newTag.MissedPeak = Project.ProjectManager.DistillerData.DenovoTagPrefs.Parameters.MissOnePeak;
                newTag.PeakListID = pkl.Index;
                newTag.PrecursorCharge = charge;
                newTag.PrecursorMass = pkl.PrecursorMZRatio;
                newTag.ShowComp = Project.ProjectManager.DistillerData.DenovoTagPrefs.Parameters.ShowComplement;
                newTag.StartPeakID = peakid;
                newTag.Left = new ms_sequencetag_peaklist();
                newTag.Right = new ms_sequencetag_peaklist();
                newTag.ErrorTag = Project.ProjectManager.DistillerData.DenovoTagPrefs.Parameters.ErrorTolTag;


                // The new tag is returned only if it was actually added. Otherwise the out value
                // is reset to null.
                if (!AddNewSequenceTag(newTag))
                    newTag = null;
            }

            return newTag != null;
        }

        internal bool IsForProject(Project project)
        {
            return project_ == project;
        }

        internal bool SaveToProjectFile(MDROProject project, bool saveAs = false, long progressId = PurifierProgressPump.NO_PROGRESS_ID, int task = 1, short taskPercentage = 100)
        {
            using (MDROProjectStreamHelper stmHlpr = new MDROProjectStreamHelper(project))
            {
                int roverStreamId = project_.ProjectSettings.SequenceTagsStreamId;

                if (!IsDelete)
                {
                    //if any of the sequence tags are to be deleted, save the tags
                    if (!newResults_ && Tags != null)
                    {
                        foreach (ms_sequencetag tag in Tags)
                        {
                            if (tag.IsDelete)
                            {
                                newResults_ = true;
                                break;
                            }
                        }
                    }

                    // Nothing has changed and the stream already exists, so the save is skipped
                    // unless the project is being saved to a new file.
                    if (!saveAs && !newResults_ && stmHlpr.DoesRoverStreamExist(roverStreamId))
                        return true;

                    //make sure all of the sequence tags have been loaded
                    if (!IsLoaded)
                        Load();

                    //if the tags are invalid ... skip
                    if (!IsValid || !IsLoaded)
                    {
                        MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.Warning, ms_loggingmonitor.Source_e.Purifier, 263067, "Sequence tag results are invalid and will not be saved to the project file");
                        // Returns true so that invalid tags do not fail the whole project save.
                        // Only a warning is logged.
                        return true;
                    }

                    //get the current project progress
                    //  percentage ... so we don't screw it up
                    short pp = 0;
                    // The current percentage is kept so that the progress step in finally adds
                    // taskPercentage on top of it instead of resetting it.
                    if (progressId != PurifierProgressPump.NO_PROGRESS_ID)
                        project_.ProjectManager.ProgressPump.TryGetProgressItemPercentageCompleted(progressId, out pp);

                    if (progressId != PurifierProgressPump.NO_PROGRESS_ID)
                        project_.ProjectManager.ProgressPump.UpdateProgress(progressId, task, 100, pp, false, ExtensionMethods.ToResourceMessage("SavingSequenceTagsToProject"), ProgressStatus.RunningNoCancel);

                    try
                    {
                        string tmpName = project_.GetTempFileName();

                        //save the XML to a temp file ...
                        results_.ToXML().SaveXmlFile(tmpName);

                        //if we are not saving the project to a different file
                        //we will need to remove any data that is already in
                        //the current project file.
                        if (!saveAs && stmHlpr.DoesRoverStreamExist(roverStreamId))
                            stmHlpr.DeleteRoverStream(roverStreamId);

                        //add the new stream
                        stmHlpr.SaveFileToRoverStream(tmpName, roverStreamId, true, "");

                        if (newResults_)
                            newResults_ = false;

                        //delete temp file
                        if (File.Exists(tmpName))
                            File.Delete(tmpName);

                        return true;
                    }
                    catch (COMException e)
                    {
                        project_.ProjectManager.addError(ErrorCodes_e.ERR_MDRO_FATAL_ERROR, e.Message, e.HResult);
                        MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.Error, ms_loggingmonitor.Source_e.Distiller, project_.ProjectManager.getLastError(), e.StackTrace);
                        return false;
                    }
                    catch (Exception e)
                    {
                        PurifierApiInternalException exception = new PurifierApiInternalException(e);

                        project_.ProjectManager.addError(exception.ErrorCode, exception.InnerExceptionMessage,
                                                                             exception.InnerExceptionType, exception.InnerExceptionHResult);

                        MsParserExtensionMethods.logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.Error, ms_loggingmonitor.Source_e.Purifier, project_.ProjectManager.getLastError(), exception.InnerExceptionStackTrace);
                        return false;
                    }
                    finally
                    {
                        if (progressId != PurifierProgressPump.NO_PROGRESS_ID)
                            project_.ProjectManager.ProgressPump.UpdateProgress(progressId, task, 100, (short)(pp + taskPercentage), false, ExtensionMethods.ToResourceMessage("SavingSequenceTagsToProject"), ProgressStatus.RunningNoCancel);
                    }
                }

                // Reached only when IsDelete is set: the tag stream is removed from the project.
                if (stmHlpr.DoesStreamExist(mdroProjectStm_e.mdroProjectStmRover, roverStreamId))
                    stmHlpr.DeleteStream(mdroProjectStm_e.mdroProjectStmRover, roverStreamId);
            }

            return true;
        }


        #endregion

        #region Private methods

        /// <summary>
        /// Rebuilds both caches together. allAAs_ holds every single residue plus every unordered
        /// pair (j starts at i, so XY is kept and YX is not). allTermAAs_ holds every terminal
        /// residue alone and followed by any residue. Only the first entry of each sequence element
        /// is used.
        /// </summary>
        private void generateAminoAcids(PurifierSequence aas, PurifierSequence termAAs)
        {
            //clear or reset the existing stuff...

            if (allAAs_ != null)
                allAAs_.Clear();
            else
                allAAs_ = new List<PurifierAminoAcids>();

            if (allTermAAs_ != null)
                allTermAAs_.Clear();
            else
                allTermAAs_ = new List<PurifierAminoAcids>();

            int aas_count = aas.Count;
            int termAAs_count = termAAs.Count;

            //single amino acids first
            for (int i = 0; i < aas_count; i++)
            {
                PurifierAminoAcid aa = aas[i][0];

                PurifierAminoAcids aas2 = new PurifierAminoAcids();
                aas2.Add(aa);

                allAAs_.Add(aas2);
            }

            //then the dipeptides
            for (int i = 0; i < aas_count; i++)
            {
                PurifierAminoAcid one = aas[i][0];
                for (int j = i; j < aas_count; j++)
                {
                    PurifierAminoAcid two = aas[j][0];
                    PurifierAminoAcids dipep = new PurifierAminoAcids();
                    dipep.Add(one);
                    dipep.Add(two);

                    allAAs_.Add(dipep);
                }
            }

            //single terminal residues
            for (int i = 0; i < termAAs_count; i++)
            {
                PurifierAminoAcids NTermAAs2 = new PurifierAminoAcids();
                NTermAAs2.Add(termAAs[i][0]);

                allTermAAs_.Add(NTermAAs2);
            }

            //terminal residues followed by any amino acid
            for (int i = 0; i < termAAs_count; i++)
            {
                PurifierAminoAcid one = termAAs[i][0];
                for (int j = 0; j < aas_count; j++)
                {
                    PurifierAminoAcids tickAllAAs = new PurifierAminoAcids();
                    tickAllAAs.Add(one);
                    tickAllAAs.Add(aas[j][0]);

                    allTermAAs_.Add(tickAllAAs);
                }

            }
        }

        private List<PurifierSequenceTag> calculateSequenceTags(ms_sequencetag tag, PeakList peaks)
        {
            SequenceTagConverter converter = new SequenceTagConverter(this, tag, peaks);
            return converter.CalculateSequenceTags();
        }

        private string generateMGFQuery(ms_sequencetag tag, PeakList peaks)
        {
            // Deleted tags and missing inputs give an empty query string.
            if (tag != null && peaks != null && !tag.IsDelete)
            {
                MGFSequenceTagsQuery mgfQuery = new MGFSequenceTagsQuery(peaks);

                List<PurifierSequenceTag> localList = tag.CalculateSequenceTag(peaks);

                if (localList.Count > 0)
                {
                    foreach (PurifierSequenceTag localTag in localList)
                        mgfQuery.AddSequenceTag(localTag, tag.PrecursorCharge);

                    //get the string representation.
                    return mgfQuery.GetQuery(tag.PrecursorCharge);
                }
            }

            return string.Empty;
        }
        #endregion

        #region Wrapped members

        /// <summary>
        /// Method to set a instance of the logging monitor.
        /// </summary>
        /// <param name="monitor">An instance of the logging monitor</param>
        public void setLoggingMonitor(ms_loggingmonitor monitor)
        {
            errorHandler_.setLoggingMonitor(monitor);
        }

        /// <summary>
        /// Method to retrieve an instance of the logging monitor.
        /// </summary>
        /// <returns>Returns an instance of the logging monitor.</returns>
        public ms_loggingmonitor getLoggingMonitor()
        {
            return errorHandler_.getLoggingMonitor();
        }

        /// <summary>
        /// Method to indicate whether the class is in a valid state.
        /// </summary>
        /// <returns>Returns a boolean value indicating whether the class is in a valid state.</returns>
        public bool isValid()
        {
            return errorHandler_.isValid();
        }

        /// <summary>
        /// Method to get the code of the last error encountered.
        /// </summary>
        /// <returns>Returns the code of the last error encountered.</returns>
        public int getLastError()
        {
            return errorHandler_.getLastError();
        }

        /// <summary>
        /// Method to get a string description for the last error encountered.
        /// </summary>
        /// <returns>Returns a string description for the last error encountered.</returns>
        public string getLastErrorString()
        {
            return errorHandler_.getLastErrorString();
        }

        /// <summary>
        /// Method to get the number of errors or messages in the class's error buffer.
        /// </summary>
        /// <returns>Returns the number of errors or messages in the error buffer.</returns>
        public int getNumberOfErrors()
        {
            return errorHandler_.getNumberOfErrors();
        }

        /// <summary>
        /// Method to get the severity of the error at the specified index. The index must be within the rand of the class's error buffer, i.e. a value from 0 to the number of errors currently in the error buffer - 1. If no errors have been logged in the error buffer a value of MessageLevel.Message is returned.
        /// </summary>
        /// <param name="num">The index of the error or message in the error buffer.</param>
        /// <returns>Returns the severity of the error at the specified index. The index must be within the rand of the class's error buffer, i.e. a value from 0 to the number of errors currently in the error buffer - 1. If no errors have been logged in the error buffer a value of MessageLevel.Message is returned. </returns>
        public ms_loggingmonitor.Level_e getErrorSeverity(int num= -1)
        {
            return errorHandler_.getErrorSeverity(num);
        }

        /// <summary>
        /// Method to clear the error buffer.
        /// </summary>
        public void clearAllErrors()
        {
            errorHandler_.clearAllErrors();
        }

        /// <summary>
        /// Method to get the error code for the error at the specified index. The index must be within the rand of the class's error buffer, i.e. a value from 0 to the number of errors currently in the error buffer - 1. Use either GetNumberOfErrors or Valid in conjunction with GetErrorString to get the error code of the most recent error.
        /// </summary>
        /// <param name="num">The index of the error or message in the error buffer.</param>
        /// <returns>Returns the error code for the error at the specified index. The index must be within the rand of the class's error buffer, i.e. a value from 0 to the number of errors currently in the error buffer - 1. Use either GetNumberOfErrors or Valid in conjunction with GetErrorString to get the error code of the most recent error.</returns>
        public int getErrorNumber(int num = -1)
        {
            return errorHandler_.getErrorNumber(num);
        }

        /// <summary>
        /// Method to get the error message for a particular error. The error message for the most recent error is returned if no errors are present in the error buffer. The returned string includes any errors added to the error buffer by the base class as well as any errors added by the class itself.
        /// </summary>
        /// <param name="num">The index of the error or message in the error buffer.</param>
        /// <returns>Returns the error message for the error at the specified index. The index must be within the rand of the class's error buffer, i.e. a value from 0 to the number of errors currently in the error buffer - 1. Use either GetNumberOfErrors or Valid in conjunction with GetErrorString to get the full text of the most recent error message.</returns>
        public string getErrorString(int num = -1)
        {
            return errorHandler_.getErrorString(num);
        }

        /// <summary>
        /// Query whether the error handler is set to combine error messages with repeated messages and heuristics.
        /// </summary>
        /// <returns>Returns a boolean indicating whether the error handler is set to combine error messages with repeated messages and heuristics.</returns>
        public bool isCombineRepeats()
        {
            return errorHandler_.isCombineRepeats();
        }

        /// <summary>
        /// Set whether the error handler will combine error messages with repeated messages and heuristics.
        /// </summary>
        /// <param name="flag">A Boolean indicating whether messages are to be repeated or combined.	</param>
        public void setCombineRepeats(bool flag)
        {
            errorHandler_.setCombineRepeats(flag);
        }

        /// <summary>
        /// Method to add an error to the class's error buffer.
        /// </summary>
        /// <param name="ec">The code of the error to log.</param>
        /// <param name="substitutions">Error message substitutions.</param>
        public void addError(ErrorCodes_e ec, params object[] substitutions)
        {
            errorHandler_.addError(ec, substitutions);
        }

        /// <summary>
        /// Method to add an error to the class's error buffer.
        /// </summary>
        /// <param name="ec">The code of the error to log.</param>
        /// <param name="message">The error message.</param>
        public void addError(ErrorCodes_e ec, string message)
        {
            errorHandler_.addError(ec, message);
        }

        /// <summary>
        /// Log Message Event Handler.
        /// </summary>
        /// <param name="eSeverity">Message Level</param>
        /// <param name="lMsgId">Message ID</param>
        /// <param name="sMessage">Message Text</param>
        /// <param name="lContextId">ID of thread calling this callback</param>
        public void mdro_OnLogMessage(mdroapi.mdroLogLevel_e eSeverity, int lMsgId, string sMessage, int lContextId)
        {
            errorHandler_.mdro_OnLogMessage(eSeverity, lMsgId, sMessage, lContextId);
        }
        #endregion

    }

    /// <summary>
    /// Handy class for calculated de novo tags. Event
    ///  is called whenever a sequence tag is created.
    /// </summary>
    public class NewSequenceTagEventArgs : EventArgs
    {
        #region Properties
        /// <summary>
        /// Get the newly created de novo tag.
        /// </summary>
        public ms_sequencetag NewSequenceTag { get; private set; }
        #endregion
        #region Constructors
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="tag">The newly created sequence tag.</param>
        public NewSequenceTagEventArgs(ms_sequencetag tag)
        {
            NewSequenceTag = tag;
        }

        #endregion
    }

    /// <summary>
    /// This is a helper class, it's entire purpose is to allow us
    /// to keep the size of the sequence tag class manageable
    /// </summary>
    internal class SequenceTagConverter
    {
        #region Private member fields
        private SequenceTags parent_;

        private int peakCharge_;
        private int precursorCharge_;

        private double precursorMass_;
        private double precursorNeutral_;

        private ms_sequencetag sourceTag_;
        private PeakList peaks_;

        private List<PurifierSequenceTag> calculatedTags_;
        #endregion
        #region Constructors
        internal SequenceTagConverter(SequenceTags parent, ms_sequencetag sourceTag, PeakList peaks)
        {
            parent_ = parent;
            sourceTag_ = sourceTag;
            peaks_ = peaks;
        } 
        #endregion

        internal List<PurifierSequenceTag> CalculateSequenceTags()
        {
            calculatedTags_ = new List<PurifierSequenceTag>();

            PurifierSequenceTag tag = new PurifierSequenceTag(sourceTag_);
            // StartPeakID is used directly as the index into the peak collection, so it must be
            // valid for this peak list.
            IPeak centerPeak = peaks_.MdroPeakList.Peaks[sourceTag_.StartPeakID];

            /* Get the peak charge, some loaders don't provide charge
               for all peaks */
            try
            {
                peakCharge_ = centerPeak.Charge;
            }
            catch (COMException)
            {
                // Peaks without a charge throw a COMException on access; in that case the peak is
                // treated as singly charged.
                peakCharge_ = 1;
            }

            double pkm = centerPeak.MZRatio;
            
            precursorCharge_ = sourceTag_.PrecursorCharge;
            
            precursorNeutral_ = CalcMass.CalcRelMassFromMZ(peaks_.PrecursorMZRatio, precursorCharge_);
            // Converts the precursor to the fragment's charge state so that terminal checks
            // compare like with like. For example, a precursor at m/z 500 with charge 2 checked
            // against a charge-1 peak is compared at about m/z 999.
            precursorMass_ = CalcMass.CalcMzFromRelMass(precursorNeutral_, peakCharge_);

            tag.StartMass = pkm;
            tag.EndMass = pkm;
            tag.FragmentCharge = peakCharge_;

            /* If the sequence tag starting peak (the start of the first label) doesn't
               start at the lighter end of the label, we need to get the number of nodes it
               has as a heavier peak and so determine how many label offsets to use to get
               the starting position on the lighter end of the label.
             
               Let the system work it out for us. */
            if (sourceTag_.Right != null && sourceTag_.Right.Count > 0)
            {
                //place the stream at the beginning
                sourceTag_.Right.Reset();

                //get the first peak
                ms_sequencetag_peak? rtpk = sourceTag_.Right.GetNextEntry();

                if (rtpk != null)
                    calcRight(tag, rtpk.Value);
            }
            //if there isn't a right label make sure there's a left
            else if (sourceTag_.Left != null && sourceTag_.Left.Count > 0)
            {
                sourceTag_.Left.Reset();

                ms_sequencetag_peak? left = sourceTag_.Left.GetNextEntry();

                if (left != null)
                    calcLeft(tag, left.Value);
            }

            return calculatedTags_;
        }

        private void calcRight(PurifierSequenceTag localTag, ms_sequencetag_peak tagPeak)
        {
            if (tagPeak.Nodes == 0)
            {
                // At a leaf of the right tree, the end mass is fixed before the left side is
                // walked. Each left leaf then completes a tag that combines this right path with
                // that left path.
                localTag.EndMass = tagPeak.MoverZ;

                //if there is also a left label, work through it
                //  before adding the tag
                if (sourceTag_.Left != null && sourceTag_.Left.Count > 0)
                {
                    // Reset re-reads the left list from its start for every right leaf. Without
                    // it, later right paths would find the list already consumed.
                    sourceTag_.Left.Reset();

                    ms_sequencetag_peak? left = sourceTag_.Left.GetNextEntry();

                    if (left != null)
                        calcLeft(localTag, left.Value);
                }
                else
                    addTag(localTag);
            }
            else
            {
                // Nodes is the number of branches that follow this peak in the flat list. Each
                // branch is read next in turn and explored depth first.
                for (int j = 0; j < tagPeak.Nodes; j++)
                {
                    ms_sequencetag_peak? tmpRight = sourceTag_.Right.GetNextEntry();

                    if (tmpRight != null)
                    {
                        PurifierSequence localRightSeq = findSequence(tmpRight.Value.MoverZ, tagPeak.MoverZ, tmpRight.Value.Miss);
                        if (parent_.Project.ProjectManager.getLoggingMonitor().IsLogLevelSet 
                                (ms_loggingmonitor.Level_e.MsParser,ms_loggingmonitor.Source_e.Purifier))
                        parent_.Project.ProjectManager.getLoggingMonitor().logMessage(ms_loggingmonitor.Level_e.MsParser, ms_loggingmonitor.Source_e.Purifier,
                            0, "Tag " + localTag.SequenceTag);
                        // AddRight and the RemoveRight after the recursion must stay paired. The
                        // tag is reused as a backtracking buffer, and every leaf reached in the
                        // recursion gets its own copy through addTag.
                        localTag.AddRight(localRightSeq);
                        if (parent_.Project.ProjectManager.getLoggingMonitor().IsLogLevelSet
                                (ms_loggingmonitor.Level_e.MsParser, ms_loggingmonitor.Source_e.Purifier))
                            parent_.Project.ProjectManager.getLoggingMonitor().logMessage(ms_loggingmonitor.Level_e.MsParser, ms_loggingmonitor.Source_e.Purifier,
                                0, "Tag " + localTag.SequenceTag);
                        calcRight(localTag, tmpRight.Value);
                        localTag.RemoveRight();
                    }
                }
            }
        }

        private void calcLeft(PurifierSequenceTag localTag, ms_sequencetag_peak tagPeak)
        {
            if (tagPeak.Nodes == 0)
            {
                localTag.StartMass = tagPeak.MoverZ;
                addTag(localTag);
            }
            else
            {
                for (int j = 0; j < tagPeak.Nodes; j++)
                {
                    ms_sequencetag_peak? tmpLeft = sourceTag_.Left.GetNextEntry();

                    if (tmpLeft != null)
                    {
                        PurifierSequence localLeftSeq = findSequence(tmpLeft.Value.MoverZ, tagPeak.MoverZ, tmpLeft.Value.Miss);
                        if (parent_.Project.ProjectManager.getLoggingMonitor().IsLogLevelSet
                                (ms_loggingmonitor.Level_e.MsParser, ms_loggingmonitor.Source_e.Purifier))
                        parent_.Project.ProjectManager.getLoggingMonitor().logMessage(ms_loggingmonitor.Level_e.MsParser, ms_loggingmonitor.Source_e.Purifier,
                            0, "Seq " + localLeftSeq.Sequence);
                        localTag.AddLeft(localLeftSeq);
                        if (parent_.Project.ProjectManager.getLoggingMonitor().IsLogLevelSet
                                (ms_loggingmonitor.Level_e.MsParser, ms_loggingmonitor.Source_e.Purifier))
                            parent_.Project.ProjectManager.getLoggingMonitor().logMessage(ms_loggingmonitor.Level_e.MsParser, ms_loggingmonitor.Source_e.Purifier,
                                0, "Tag " + localTag.SequenceTag);
                        calcLeft(localTag, tmpLeft.Value);
                        localTag.RemoveLeft();
                    }
                }
            }
        }
        /// <summary>
        /// The copy matters because the working tag keeps changing as the recursion backtracks.
        /// </summary>
        private void addTag(PurifierSequenceTag tag)
        {
            PurifierSequenceTag newTag = new PurifierSequenceTag(tag.ProjectTag);
            newTag.Copy(tag);
            calculatedTags_.Add(newTag);
        }

        private PurifierSequence findSequence(double peakMass, double mass, int missedPeaks)
        {
            PurifierSequence seqs = new PurifierSequence();

            bool term = false;

            bool zerocharge = false;

            //if either end point is at the precursor mass or at zero,
            //  the terminal residues are used.

            Tolerance tol = parent_.Project.ProjectManager.DistillerData.DenovoTagPrefs.Parameters.GetPeptideTolerance();

            if (tol.Check(precursorMass_, peakMass))
                term = true;

            // A peak near zero marks the zero-charge terminal case, which changes how massCheck is
            // worked out below.
            if (tol.Check(0.0, peakMass))
            {
                term = true;
                zerocharge = true;
            }

            if (tol.Check(precursorMass_, mass))
                term = true;

            if (tol.Check(0.0, mass))
                term = true;

            // Ends at the precursor or at zero are matched with the peptide tolerance and the
            // terminal residue list. All other ends use the fragment tolerance and the plain
            // residue list.
            Tolerance tolthing = term ? tol : parent_.Project.ProjectManager.DistillerData.DenovoTagPrefs.Parameters.GetFragmentTolerance();

            List<PurifierAminoAcids> workingAAs = term ? parent_.AllTermAAs : parent_.AllAAs;

            foreach (PurifierAminoAcids pAAs in workingAAs)
            {
                // Filters out combinations whose internal breaks exceed the allowed missed peaks.
                // A single residue needs 0 missed peaks and a dipeptide needs 1, so with
                // missedPeaks 0 only single residues are tried.
                if ((pAAs.Count - 1 <= missedPeaks))
                {
                    double peptideMass = pAAs.MonoMass;
                    // Nested ternary. If peakMass < mass, the residues are subtracted from mass,
                    // otherwise they are added. In the subtracted case, a zero-charge terminal end
                    // also subtracts one proton mass per fragment charge. For example, with mass
                    // 500, a residue sum of 200 and peakCharge_ 2, the non-terminal result is 500
                    // - 200/2 = 400.
                    double massCheck = peakMass < mass ? 
                        term ? zerocharge ? 
                        mass - (1.00727641 * peakCharge_ + peptideMass) / peakCharge_
                        : mass - peptideMass / peakCharge_ : mass - peptideMass / peakCharge_ : mass + peptideMass / peakCharge_;

                    if (tolthing.Check(peakMass, massCheck))
                        seqs.AddToFront(pAAs);
                }
            }

            return seqs;
        }
    }
}
