/*
 * PurifierSearchStatus records one submitted search: id, task id, title, server, submit time,
 * results file, status message, error code and delete flag. UpdateSearchStatus refreshes the
 * error, message and results file from a polled ms_http_client_search. PurifierSearchStatusList
 * holds these statuses under one lock. It hands out unique integer ids through nextId_ and a
 * reserved set, and finds searches by task id, one-based index or id. It also passes each item's
 * IsDelete change on as a NumberOfSearches change. Saving runs GenerateXML over the searches not
 * flagged for deletion to build the mdro_search_status_1 document. That document is written to a
 * temp file, which replaces the project's search status stream and is then deleted.
 */
using quasanix.msparser;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.distillerdata;
using mdroapi;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Tracing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.AccessControl;
using System.Text;
using System.Xml;
using Alphaleonis.Win32.Filesystem;
using PurifierApiExtensionMethods;
using quasanix.purifier_api.internalclasses;

namespace quasanix.purifier_api
{
    /// <summary>
    /// Contains the status details of a distiller search submitted via the purifier api
    /// </summary>
    public class PurifierSearchStatus : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills property with the calling member's name when none is passed;
        /// SetDelete passes IsDelete explicitly.
        /// </summary>
        private void RaisePropertyChanged([CallerMemberName] string property = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        private int id_;
        /// <summary>
        /// All kept as strings; submitTime_ holds formatted text rather than a DateTime.
        /// </summary>
        private string taskId_, title_, server_, submitTime_, resultsFile_, statusMsg_;
        /// <summary>
        /// Compared with ms_mascotsearch.OK in UpdateSearchStatus; set to 0 by the default
        /// constructor.
        /// </summary>
        private int error_;
        /// <summary>
        /// Changed only through SetDelete and false after every constructor.
        /// </summary>
        private bool delete_;

        /// <summary>
        /// Gets a flag that indicates if this search if flagged for deletion
        /// </summary>
        public bool IsDelete
        {
            get
            {
                return this.isDelete();
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PurifierSearchStatus"/> class.
        /// </summary>
        public PurifierSearchStatus()
        {
            // -1 marks a status that is not held by a list; getSearch(int) returns such a
            // placeholder for an index out of range.
            id_ = -1;
            error_ = 0;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PurifierSearchStatus"/> class.
        /// </summary>
        /// <param name="status"><see cref="ms_distiller_search_status"/> object</param>
        public PurifierSearchStatus(ms_distiller_search_status status)
        {
            // Copies every field from the parser object; the delete flag starts false.
            id_ = status.getId();
            taskId_ = status.getTaskId();
            title_ = status.getTitle();
            server_ = status.getServer();
            submitTime_ = status.getSubmitTime();
            resultsFile_ = status.getResultsFile();
            statusMsg_ = status.getStatusMsg();
            error_ = status.getError();
        }

        /// <summary>
        /// Creates a new instance of the <see cref="PurifierSearchStatus"/> class
        /// </summary>
        /// <param name="statusId">unique search id</param>
        /// <param name="taskId">search task identifier</param>
        /// <param name="title"></param>
        /// <param name="server"></param>
        /// <param name="submitTime"></param>
        public PurifierSearchStatus(int statusId, string taskId, string title, string server, DateTime submitTime)
        {
            id_ = statusId;
            taskId_ = taskId;
            title_ = title;
            server_ = server;
            // The DateTime is stored as text in the custom pattern yyyy-MM-ddTHH:mm:ssZ, where T
            // and Z are literal characters.
            submitTime_ = submitTime.ToString("yyyy-MM-ddTHH:mm:ssZ");
        }

        /// <summary>
        /// Gets the unique search id
        /// </summary>
        /// <returns>search id</returns>
        public int getId()
        {
            return id_;
        }

        /// <summary>
        /// Gets the search task identifier
        /// </summary>
        /// <returns>task identifier</returns>
        public string getTaskId()
        {
            return taskId_;
        }

        /// <summary>
        /// Gets the title of the search
        /// </summary>
        /// <returns></returns>
        public string getTitle()
        {
            return title_;
        }

        /// <summary>
        /// Gets the Mascot server the search was submitted to
        /// </summary>
        /// <returns></returns>
        public string getServer()
        {
            return server_;
        }

        /// <summary>
        ///  Gets the time the search was submitted 
        /// </summary>
        /// <returns></returns>
        public string getSubmitTime()
        {
            return submitTime_;
        }

        /// <summary>
        /// Gets the results file for the search once complete
        /// </summary>
        /// <returns></returns>
        public string getResultsFile()
        {
            return resultsFile_;
        }

        internal void SetResultsFile(string resultsFile)
        {
            resultsFile_ = resultsFile;
        }

        /// <summary>
        /// Gets a string to describe the current status
        /// </summary>
        /// <returns></returns>
        public string getStatusMessage()
        {
            return statusMsg_;
        }

        internal void SetStatusMessage(string message)
        {
            statusMsg_ = message;
        }

        /// <summary>
        /// Gets an error code to describe the current status.
        /// This will be OK when searching, COMPLETE when the search is complete, or a non-zero error code
        /// if something has gone wrong.
        /// </summary>
        /// <returns></returns>
        public int getError()
        {
            return error_;
        }

        internal void SetError(int errorCode)
        {
            error_ = errorCode;
        }

        /// <summary>
        /// Gets the unique stream name for storing this search
        /// </summary>
        /// <returns>stream name</returns>
        public string getResfileStreamName()
        {
            var fileStreamName = new StringBuilder();
            //copy code from MSPARSER
            fileStreamName.Append("mdro_search_status");
            fileStreamName.Append("+");
            // The id is written in uppercase hexadecimal, so id 26 gives "mdro_search_status+1A".
            fileStreamName.Append(this.id_.ToString("X"));
            return fileStreamName.ToString();
        }

        /// <summary>
        /// Gets the unique stream name for producing a temporary roverdata cache for this search
        /// </summary>
        /// <returns></returns>
        public string getPeptideSummaryCacheStreamName()
        {
            StringBuilder cachedPeptideStreamName = new StringBuilder();
            cachedPeptideStreamName.Append("rover_data");
            cachedPeptideStreamName.Append("+");
            // The offset plus the id is written in uppercase hexadecimal, the same scheme
            // PurifierMasterSearch uses; a sum of 255 gives "rover_data+FF".
            cachedPeptideStreamName.Append((RovFileStreamNamesAndOffsets.PEPTIDE_SUMMARY_CACHE_OFFSET + this.id_).ToString("X"));
            return cachedPeptideStreamName.ToString();
        }

        public bool isDelete()
        {
            return this.delete_;
        }

        internal void SetDelete(bool delete)
        {
            // The event is raised only on a real change, so repeated calls with the same value
            // cause no recount in the owning list.
            if (delete_ != delete)
            {
                this.delete_ = delete;
                this.RaisePropertyChanged(nameof(IsDelete));
            }
        }

        /// <summary>
        /// Does nothing when the client's task id differs from this one or its status cannot be
        /// fetched. No change notification is raised here.
        /// </summary>
        internal void UpdateSearchStatus(ms_http_client_search clientSrch, MascotServer server)
        {
            int status, lastError;
            if (clientSrch.getSearchTaskID().Equals(this.getTaskId()))
            {
                if (clientSrch.getStatus(out status, out lastError))
                {

                    // Only these three states copy the client's last error into error_; for any
                    // other state error_ keeps the value it already had.
                    if (status == quasanix.msparser.ms_mascotsearch.STATUS_ERROR ||
                        status == quasanix.msparser.ms_mascotsearch.STATUS_CANCELED ||
                        status == quasanix.msparser.ms_mascotsearch.STATUS_NOT_FOUND)
                    {
                        error_ = lastError;
                    }

                    //check for error
                    if (error_ != quasanix.msparser.ms_mascotsearch.OK)
                    {
                        // Because error_ persists between polls, an error recorded earlier still
                        // takes this branch and skips the completion check. The message comes from
                        // the server's error text when a server is given, otherwise from the
                        // client's last error string.
                        if (server != null)
                            statusMsg_ = server.GetErrorString(error_);
                        else
                            statusMsg_ = clientSrch.getLastErrorString();
                    }
                    else
                    {
                        //check if complete
                        if (status == quasanix.msparser.ms_mascotsearch.STATUS_COMPLETE)
                        {
                            // the search has completed - get the results file name
                            if (!clientSrch.getResultsFileName(out resultsFile_))
                            {
                                // Reached when fetching the results file name fails; resultsFile_
                                // was passed as the out argument, and the client's last error code
                                // and text are stored instead.
                                error_ = clientSrch.getLastError();
                                statusMsg_ = clientSrch.getLastErrorString();
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Utility method to store the stream in an xml container
        /// </summary>
        /// <param name="doc">xml document</param>
        /// <param name="parent">parent node pointer</param>
        internal void ToXML(XmlDocument doc, XmlElement parent)
        {
            // Builds a searchStatus element with the id as an attribute and one child element per
            // field in a fixed order, and appends it to parent only at the end.
            XmlElement searchNode = doc.CreateElement("searchStatus",
                "http://www.quasanix.com/xmlns/schema/mdro_search_status_1");
            searchNode.SetAttribute("id", getId().ToString());

            XmlElement taskIdNode = doc.CreateElement("taskId",
                "http://www.quasanix.com/xmlns/schema/mdro_search_status_1");
            taskIdNode.InnerText = getTaskId();
            searchNode.AppendChild(taskIdNode);

            XmlElement titleNode = doc.CreateElement("title",
                "http://www.quasanix.com/xmlns/schema/mdro_search_status_1");
            titleNode.InnerText = getTitle();
            searchNode.AppendChild(titleNode);

            XmlElement serverNode = doc.CreateElement("server",
                "http://www.quasanix.com/xmlns/schema/mdro_search_status_1");
            serverNode.InnerText = getServer();
            searchNode.AppendChild(serverNode);

            XmlElement submitTimeNode = doc.CreateElement("submitTime",
                "http://www.quasanix.com/xmlns/schema/mdro_search_status_1");

            // An empty submit time gives an element marked nil in the XML Schema instance
            // namespace instead of empty text.
            if (this.getSubmitTime().IsNullOrWhiteSpace())
                submitTimeNode.SetAttribute("nil", "http://www.w3.org/2001/XMLSchema-instance", "true");
            else
                submitTimeNode.InnerText = getSubmitTime();
            searchNode.AppendChild(submitTimeNode);

            XmlElement resultsFileNode = doc.CreateElement("resultsFile",
                "http://www.quasanix.com/xmlns/schema/mdro_search_status_1");
            resultsFileNode.InnerText = getResultsFile();
            searchNode.AppendChild(resultsFileNode);

            XmlElement statusMesageNode = doc.CreateElement("statusMsg",
                "http://www.quasanix.com/xmlns/schema/mdro_search_status_1");
            statusMesageNode.InnerText = getStatusMessage();
            searchNode.AppendChild(statusMesageNode);

            XmlElement errorNode = doc.CreateElement("error",
                "http://www.quasanix.com/xmlns/schema/mdro_search_status_1");
            // The error code is written as decimal integer text.
            errorNode.InnerText = getError().ToString();
            searchNode.AppendChild(errorNode);

            parent.AppendChild(searchNode);



        }
    }

    /// <summary>
    /// Contains a list of purifier search statuses
    /// </summary>
    public class PurifierSearchStatusList : IEnumerable<PurifierSearchStatus>, INotifyPropertyChanged
    {
        /// <summary>
        /// Notification that a search has been added.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged([CallerMemberName] string property = "")
        {
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// Guards searches_, nextId_ and reserved_; the lock is re-entrant, so locked methods can
        /// call each other, as AddSearchStatus does with GetNextStatusId and getSearch(int) does
        /// with getNumSearches.
        /// </summary>
        private readonly object lock_ = new object();
        private List<PurifierSearchStatus> searches_;
        /// <summary>
        /// Candidate for the next automatic id; ids start at 1.
        /// </summary>
        private int nextId_ = 1;
        /// <summary>
        /// Ids already handed out or claimed; GetNextStatusId skips every id in this set.
        /// </summary>
        private HashSet<int> reserved_;

        /// <summary>
        /// Gets the number of searches not marked as deleted
        /// </summary>
        public int NumberOfSearches
        {
            get
            {
                // Counts only searches not flagged for deletion, whereas getNumSearches counts all
                // of them.
                return this.GetRetainedSearches().Count();
            }
        }

        public PurifierSearchStatusList()
        {
            searches_ = new List<PurifierSearchStatus>();
            reserved_ = new HashSet<int>();
        }

        /// <summary>
        /// Reads the source list with one-based indexes and sets nextId_ to one above the largest
        /// id seen: ids 3, 7 and 5 give 8, and an empty list leaves 1. Loaded ids are not added to
        /// reserved_, since nextId_ already lies above them.
        /// </summary>
        public PurifierSearchStatusList(ms_distiller_search_status_list searches)
        {
            searches_ = new List<PurifierSearchStatus>();
            reserved_ = new HashSet<int>();

            for (int i = 1; i <= searches.getNumSearches(); i++)
            {
                if (searches.getSearch(i).getId() >= nextId_)
                    nextId_ = searches.getSearch(i).getId() + 1;

                searches_.Add(new PurifierSearchStatus(searches.getSearch(i)));
                // Subscribing lets a later change of this status's delete flag appear as a
                // NumberOfSearches change on the list.
                searches_[i - 1].PropertyChanged += purifierSearchStatusList_PropertyChanged;
            }
        }

        internal bool UpdateSearchStatus(ms_http_client_search clientSrch, MascotServer server)
        {
            var srch = getSearch(clientSrch.getSearchTaskID());
            // A missing search or one with id 0 counts as unknown; the task id is then logged and
            // false is returned.
            if (srch != null && srch.getId() != 0)
            {
                srch.UpdateSearchStatus(clientSrch, server);
                return true;
            }

            ErrorCodes_e.ERR_UNKNOWN_TASKID.LogMessage(ms_loggingmonitor.Source_e.API, clientSrch.getSearchTaskID());
            return false;
        }

        internal bool AddSearchStatus(string taskid, string searchTitle, string server, DateTime submittedTime, int statusId = 0)
        {
            lock (lock_)
            {
                // A positive id is refused, logged and false returned when any held search already
                // uses it. It is accepted if it was only reserved, so an id claimed by
                // ReserveStatusId can be used here later.
                if (statusId > 0)
                {
                    if (this.searches_.Where(s => s.getId() == statusId).Count() > 0)
                    {
                        ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.TERSE, ms_loggingmonitor.Source_e.API, 263066, string.Format("Status id {0} is already in use", statusId));
                        return false;
                    }

                    if (!reserved_.Contains(statusId))
                        reserved_.Add(statusId);
                }
                else
                {
                    // Zero or a negative id asks for the next free automatic id.
                    statusId = this.GetNextStatusId();
                }

                var status = new PurifierSearchStatus(statusId, taskid, searchTitle, server, submittedTime);
                status.PropertyChanged += purifierSearchStatusList_PropertyChanged;
                searches_.Add(status);
                // Raised after the add so listeners recount the searches not flagged for deletion.
                this.RaisePropertyChanged(nameof(NumberOfSearches));
                return true;
            }
        }

        internal int GetNextStatusId()
        {
            lock (lock_)
            {
                // Skips reserved ids, reserves the result and leaves nextId_ on it, so the next
                // call finds it reserved and moves on. With nextId_ at 4 and 4 and 5 reserved,
                // this call returns 6 and the next returns 7.
                while (reserved_.Contains(nextId_))
                {
                    nextId_++;
                }
                reserved_.Add(nextId_);
                return nextId_;
            }
        }

        /// <summary>
        /// Attempts to reserve an identifier for a future search. 
        /// </summary>
        /// <param name="id">id to reseve</param>
        /// <returns>true if the identifier is not in use, otherwise false</returns>
        internal bool ReserveStatusId(int id)
        {
            lock (lock_)
            {
                // Fails when a held search already has the id or the id is already reserved;
                // otherwise reserves it so GetNextStatusId will skip it.
                if (this.searches_.Where(s => s.getId() == id).Count() > 0)
                    return false;

                if (reserved_.Contains(id))
                    return false;

                reserved_.Add(id);
                return true;
            }
        }

        public int getNumSearches()
        {
            lock (lock_)
            {
                return searches_.Count;
            }
        }

        public PurifierSearchStatus getSearch(string taskId)
        {
            lock (lock_)
            {
                // Returns the first search whose task id matches exactly, or null when none does.
                return searches_.Where(s => s.getTaskId().Equals(taskId)).FirstOrDefault();
            }
        }

        public PurifierSearchStatus getSearch(int index)
        {
            lock (lock_)
            {
                // The index is one-based, like the parser list. An out-of-range index yields a new
                // empty status with id -1 rather than null.
                if (index >= 1 && index <= this.getNumSearches())
                {
                    return searches_[index - 1];
                }
                else
                {
                    return new PurifierSearchStatus();
                }
            }
        }

        public PurifierSearchStatus getSearchById(int id)
        {
            lock (lock_)
            {
                // Returns null when no search has the id.
                return searches_.Where(s => s.getId() == id).FirstOrDefault();
            }
        }

        public XmlDocument GenerateXML()
        {
            lock (lock_)
            {
                // create a new xml document
                XmlDocument doc = new XmlDocument();
                XmlNode docNode = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
                doc.AppendChild(docNode);

                // root node and schema
                XmlElement xmlStreamNode = doc.CreateElement("mdroMascotSearchStatusStream",
                    "http://www.quasanix.com/xmlns/schema/mdro_search_status_1");
                xmlStreamNode.SetAttribute("majorVersion", "1");
                xmlStreamNode.SetAttribute("minorVersion", "0");
                // The xsi namespace declaration is written as an ordinary attribute on the root,
                // alongside the schemaLocation attribute in that namespace.
                xmlStreamNode.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
                xmlStreamNode.SetAttribute(
                            "schemaLocation",
                            "http://www.w3.org/2001/XMLSchema-instance",
                            "http://www.quasanix.com/xmlns/schema/mdro_search_status_1 http://www.quasanix.com/xmlns/schema/mdro_search_status_1/mdro_search_status_1.xsd");
                doc.AppendChild(xmlStreamNode);

                XmlElement searchesNode = doc.CreateElement("searchStatusList",
                    "http://www.quasanix.com/xmlns/schema/mdro_search_status_1");
                // The count comes from the searches not flagged for deletion, matching the
                // searchStatus children written below.
                searchesNode.SetAttribute("count", GetNumberRetainedSearches().ToString());
                xmlStreamNode.AppendChild(searchesNode);

                foreach (var s in GetRetainedSearches())
                {
                    s.ToXML(doc, searchesNode);
                }

                return doc;
            }
        }

        public void SaveXmlFile(string filename)
        {
            // Builds the document under the lock, then writes it to filename through the
            // SaveXmlFile extension.
            GenerateXML().SaveXmlFile(filename);
        }

        internal int GetNumberRetainedSearches()
        {
            lock (lock_)
            {
                // Returns 0 for an empty list before filtering; the filter alone would give the
                // same result.
                if (searches_.Count() == 0)
                {
                    return 0;
                }
                return searches_.Where(s => !s.isDelete()).Count();
            }
        }

        internal IEnumerable<PurifierSearchStatus> GetRetainedSearches()
        {
            lock (lock_)
            {
                // Where is deferred, so the delete flags are read when the caller enumerates the
                // result, not here.
                return searches_.Where(s => !s.isDelete());
            }
        }

        internal IEnumerable<PurifierSearchStatus> getSearchesToDelete()
        {
            lock (lock_)
            {
                // Also deferred; yields the searches flagged for deletion at the time of
                // enumeration.
                return searches_.Where(s => s.isDelete());
            }
        }

        internal void DeleteAllSearches()
        {
            // Flags each search not yet flagged; each flip raises IsDelete, which the list turns
            // into one NumberOfSearches notification per search.
            foreach (var s in this)
            {
                if (!s.IsDelete)
                {
                    s.SetDelete(true);
                }
            }
        }

        internal bool saveToProjectFile(MDROProject project, IProjectManager manager, bool saveAs = false, long progressId = -1)
        {
            // The temp file name comes from the manager, and the finally block removes that file
            // whether saving succeeds or throws.
            string searchStatusFile = manager.GetTempFileName();
            try
            {
                // Writes the XML to the temp file, then removes an existing search status stream 0
                // unless saveAs is true, and copies the temp file into that stream.
                using (MDROProjectStreamHelper projectHelper = new MDROProjectStreamHelper(project))
                {
                    //store search status
                    this.SaveXmlFile(searchStatusFile);

                    //remove any old Mascot search stream
                    if (!saveAs && projectHelper.DoesStreamExist(mdroProjectStm_e.mdroProjectStmSearchStatus, 0))
                        projectHelper.DeleteStream(mdroProjectStm_e.mdroProjectStmSearchStatus, 0);

                    // save.
                    projectHelper.SaveFileToStream(searchStatusFile, mdroProjectStm_e.mdroProjectStmSearchStatus, 0, true, "");
                    return true;
                }
            }
            catch (Exception e)
            {
                // Any exception is wrapped so its error code can be reported. The manager gets the
                // original message with stack trace, type name and HResult, and the method returns
                // false.
                var ex = new PurifierApiInternalException(e);
                manager.addError(ex.ErrorCode, ex.InnerException.Message + "\n" + ex.InnerException.StackTrace, ex.InnerException.GetType().Name, ex.InnerException.HResult);
                return false;
            }
            finally
            {
                if (Alphaleonis.Win32.Filesystem.File.Exists(searchStatusFile))
                    Alphaleonis.Win32.Filesystem.File.Delete(searchStatusFile);
            }
        }

        public IEnumerator<PurifierSearchStatus> GetEnumerator()
        {
            // Enumerates the underlying list directly, so searches flagged for deletion are
            // included.
            return searches_.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return searches_.GetEnumerator();
        }

        private void purifierSearchStatusList_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsDelete changes are forwarded, as a NumberOfSearches change, since only the
            // delete flag alters that count.
            if (e.PropertyName.Equals(nameof(PurifierSearchStatus.IsDelete)))
            {
                this.RaisePropertyChanged(nameof(NumberOfSearches));
            }
        }
    }
}
