using PurifierApiExtensionMethods;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace quasanix.purifier_api.distillerdata {
    /// <summary>
    /// Contains the list of options in the dialog.
    /// This class is used by the Distiller GUI and therefore implements several internal setters and getters.
    /// </summary>
    public class ProcOptList : IEnumerable<ProcOptEntry> {
        /// <summary>
        /// Holds entries in insertion order; indexing out of range throws from the underlying list.
        /// </summary>
        private List<ProcOptEntry> entries_;


        /// <summary>
        /// Gets or sets the error tolerance ion series.
        /// </summary>
        public int MDROtype { get; set; }
        
        /// <summary>
        /// Gets or sets the procopt entry at the index.
        /// </summary>
        public ProcOptEntry this[int index] {
            get { return entries_[index]; }
            set { entries_[index] = value; }
        }


        /// <summary>
        /// Gets the number of procopt entries.
        /// </summary>
        public int Count {
            // Guards against a null list even though the constructor always creates one.
            get { return entries_ == null ? 0 : entries_.Count; }
        }


        /// <summary>
        /// Creates a new and empty list.
        /// </summary>
        public ProcOptList() {
            entries_ = new List<ProcOptEntry>();

        }


        /// <summary>
        /// Adds a procopt entry to the list
        /// </summary>
        /// <param name="entry">Represents a procopt entry to insert</param>
        public void Add(ProcOptEntry entry) {
            entries_.Add(entry);
        }


        /// <summary>
        /// Writes MDROtype on the ProcOptList element, followed by one Entry child per item in list
        /// order.
        /// </summary>
        internal void ToXML(XmlDocument doc, XmlElement parent) {
            XmlElement proclist = doc.CreateElement("ProcOptList", PurifierXML.PREFERENCES_NS);
            proclist.SetAttribute("MDROtype", MDROtype + "");
            parent.AppendChild(proclist);

            foreach (ProcOptEntry entry in this) {
                entry.ToXML(doc, proclist);
            }
        }


        /// <summary>
        /// Entries read here are appended to the existing ones, so parsing twice without clearing
        /// duplicates them.
        /// </summary>
        internal void ParseXML(string xml) {
            if (!String.IsNullOrWhiteSpace(xml)) {
                using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(xml))) {
                    if (reader.ReadToFollowing("ProcOptList")) {
                        // Entry attributes are read by forward scan; any later element named Entry
                        // in the string is taken as part of this list.
                        MDROtype = reader.GetAttribute("MDROtype").ToInt();

                        while (reader.ReadToFollowing("Entry")) {
                            ProcOptEntry wf = new ProcOptEntry();
                            wf.Default = reader.GetAttribute("Default").ToBool();
                            wf.File = reader.GetAttribute("File").RoverURLUnescape();
                            wf.UserName = reader.GetAttribute("UserName").RoverURLUnescape();
                            Add(wf);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Creates DAT file procedural option list entries for serialisation
        /// </summary>
        /// <param name="regEntry"></param>
        internal void InitialiseFromString(string regEntry) {
            if (string.IsNullOrWhiteSpace(regEntry))
                return; // Nothing to do

            // The value is a flat CSV: the MDROtype first, then repeating triples of default flag,
            // user name and file. For example "2,1,Std,a.par,0,Alt,b.par" gives MDROtype 2 and two
            // entries.
            IEnumerable<string> items = regEntry.SplitCSV();
            int index = 0;
            ProcOptEntry newEntry = null;
            foreach (string item in items) {
                // Index 0 is only ever seen once, because the counter wraps from 4 back to 1 and
                // never returns to 0.
                if (index == 0) {
                    MDROtype = item.ToInt();
                }
                else {
                    switch (index) {
                        case 1:
                            newEntry = new ProcOptEntry();
                            newEntry.Default = item.ToBool();
                            break;
                        case 2:
                            newEntry.UserName = item;
                            break;
                        case 3:
                            newEntry.File = item;
                            // An entry is added only when its file item arrives, so a trailing
                            // incomplete triple is dropped.
                            Add(newEntry);
                            break;
                        default:
                            ErrorCodes_e.ERR_UNKNOWN_PARAMETER.LogMessage(msparser.ms_loggingmonitor.Source_e.BRY, String.Format("index {0} for ProcOptEntry", index));
                            break;
                    }
                }
                index++;
                // Wrapping to 1 keeps the triple cycle going, so the default branch is never
                // reached.
                if (index == 4) index = 1;
            }
        
        }



        public IEnumerator<ProcOptEntry> GetEnumerator() {
            return entries_.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return entries_.GetEnumerator();
        }
    }


    /// <summary>
    /// Represents a single entry in the .dat list.
    /// </summary>
    public class ProcOptEntry {
        /// <summary>
        /// Gets or sets if this entry is the default one.
        /// </summary>
        public bool Default { get; set; }
        
        /// <summary>
        /// Gets or sets the description UserName of the file
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// Gets or sets the name of the file on the server.
        /// </summary>
        public string File { get; set; }


        /// <summary>
        /// Creates a new and empty instance
        /// </summary>
        public ProcOptEntry() {

        }


        internal void ToXML(XmlDocument document, XmlElement parent) {
            XmlElement entry = document.CreateElement("Entry", PurifierXML.PREFERENCES_NS);
            entry.SetAttribute("Default", Default.ToOneOrZero());
            entry.SetAttribute("File", File.RoverURLEscape());
            entry.SetAttribute("UserName", UserName.RoverURLEscape());
            parent.AppendChild(entry);
        }
    }
}
