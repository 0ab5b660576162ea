using System.Xml;
using quasanix.msparser;
using quasanix.purifier_api.Utils;
using System.IO;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api
{
    /// <summary>
    /// Describes a project subsearch.
    /// This is a wrapper for ms_distiller_subsearch so modifications can be made without
    /// changing mascotdatfile
    /// </summary>
    public class PurifierSubsearch : ms_distiller_subsearch
    {
        private string taskId_, title_, resultsFile_;

        /// <summary>
        /// Initializes a new instance of the <see cref="PurifierSubsearch"/> class.
        /// </summary>
        public PurifierSubsearch()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PurifierSubsearch"/> class.
        /// </summary>
        /// <param name="source">Source ms_distiller_search object</param>
        public PurifierSubsearch(ms_distiller_subsearch source)
        {
            taskId_ = source.getTaskId();
            title_ = source.getTitle();
            resultsFile_ = source.getResultsFile();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PurifierSubsearch"/> class.
        /// </summary>
        /// <param name="taskId">Search task identifier</param>
        /// <param name="title">Search title</param>
        /// <param name="resultsFile">result file</param>
        public PurifierSubsearch(string taskId, string title, string resultsFile)
        {
            taskId_ = taskId;
            title_ = title;
            resultsFile_ = resultsFile;
        }

        /// <summary>
        /// See ms_distiller_subsearch
        /// </summary>
        /// <returns>results file name</returns>
        public override string getResultsFile()
        {
            // A null or whitespace override falls back to the base value. Null is checked first,
            // so the extension method is only ever called on a non-null string.
            return resultsFile_ == null || resultsFile_.IsNullOrWhiteSpace() ? base.getResultsFile() : resultsFile_;
        }

        /// <summary>
        /// See ms_distiller_subsearch
        /// </summary>
        /// <returns>search taskid</returns>
        public override string getTaskId()
        {
            return taskId_ == null || taskId_.IsNullOrWhiteSpace() ? base.getTaskId() : taskId_;
        }

        /// <summary>
        /// See ms_distiller_subsearch
        /// </summary>
        /// <returns>search title</returns>
        public override string getTitle()
        {
            return title_ == null || title_.IsNullOrWhiteSpace() ? base.getTitle() : title_;
        }

        /// <summary>
        /// This always returns true. Null or whitespace xml leaves the fields unchanged. Only the
        /// first SubSearch element is read, and a missing attribute gives null, which sends that
        /// getter to the base value.
        /// </summary>
        internal bool ParseXML(string xml)
        {
            var ok = true;
            if (!string.IsNullOrWhiteSpace(xml))
            {
                using (XmlReader reader = XmlReader.Create(new StringReader(xml)))
                {
                    //read file details
                    if (reader.ReadToFollowing("SubSearch"))
                    {
                        taskId_ = reader.GetAttribute("taskID");
                        title_ = reader.GetAttribute("title");
                        resultsFile_ = reader.GetAttribute("resultFile");
                    }
                }
            }
            return ok;
        }

        /// <summary>
        /// Values are written through the getters, so base fallbacks are written too. The attribute
        /// names match the ones ParseXML reads back.
        /// </summary>
        internal void ToXML(XmlDocument doc, XmlElement search)
        {
            XmlElement subsearchnode = doc.CreateElement("SubSearch",
                    "http://www.quasanix.com/xmlns/schema/distiller_master_project_1");
            search.AppendChild(subsearchnode);
            subsearchnode.SetAttribute("resultFile", this.getResultsFile());
            subsearchnode.SetAttribute("taskID", this.getTaskId());
            subsearchnode.SetAttribute("title", this.getTitle());
        }
    }
}
