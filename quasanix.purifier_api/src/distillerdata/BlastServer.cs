/*
 * Stores BLAST server entries, each holding a server string plus peptide and protein strings, and
 * keeps an index that marks one of them as the default. Each BlastServer raises PropertyChanged
 * when one of its three values actually changes. BlastServerOptions keeps these entries in an
 * observable list. Its constructor fills the list from a flat CSV settings value, and ParseXML
 * rebuilds it from a blastserverTab fragment. ToXML writes the list back out as a BlastServers
 * element with a Default attribute and one Blast child per entry. Peptide and Protein are escaped
 * on write and unescaped on read, but Server is stored unchanged in both directions.
 */
using PurifierApiExtensionMethods;
using quasanix.purifier_api.internalclasses;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;

namespace quasanix.purifier_api.distillerdata {

    public class BlastServer : System.ComponentModel.INotifyPropertyChanged {
        private string server_;
        private string protein_;
        private string peptide_;

        public string Server {
            get {
                return server_;
            }
            set {
                // Comparing before assigning means PropertyChanged fires only for a real change.
                // String != compares contents, so setting the same text again raises no event.
                if (server_ != value) {
                    server_ = value;
                    RaisePropertyChanged();
                }
            }
        }


        public string Protein {
            get {
                return protein_;
            }
            set {
                if (protein_ != value) {
                    protein_ = value;
                    RaisePropertyChanged();
                }
            }
        }


        public string Peptide {
            get {
                return peptide_;
            }
            set {
                if (peptide_ != value) {
                    peptide_ = value;
                    RaisePropertyChanged();
                }
            }
        }


        public BlastServer() {
        }

        /// <summary>
        /// Copies the three strings through the setters. The new object has no subscribers yet, so
        /// the events raised here reach no one.
        /// </summary>
        public BlastServer(BlastServer source) {
            Server = source.Server;
            Protein = source.Protein;
            Peptide = source.Peptide;
        }

        internal void ToXML(XmlDocument doc, XmlElement parent) {
            XmlElement server = doc.CreateElement("Blast", PurifierXML.PREFERENCES_NS);
            parent.AppendChild(server);

            server.SetAttribute("Server", this.Server);
            // Only Peptide and Protein go through RoverURLEscape, and ParseXML unescapes only
            // these two. Keep the two sides symmetric when adding fields.
            server.SetAttribute("Peptide", Peptide.RoverURLEscape());
            server.SetAttribute("Protein", Protein.RoverURLEscape());
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property, so the Server setter reports "Server".
        /// </summary>
        void RaisePropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String property = "") {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(property));
        }

    }

    public class BlastServerOptions : IEnumerable<BlastServer> {
        /// <summary>
        /// Zero-based index into BlastServers. It is not checked when set; DefaultServer corrects
        /// it lazily.
        /// </summary>
        public int Default { get; set; }

        public ObservableCollection<BlastServer> BlastServers { get; private set; }


        /// <summary>
        /// Gets/sets the default Blast server
        /// </summary>
        public BlastServer DefaultServer {
            get {
                // Reading the default has a side effect: an out-of-range index is reset to 0. For
                // example, Default 5 with three servers becomes 0 and returns the first entry.
                // With an empty list, the second check returns null.
                if (Default < 0 || Default >= BlastServers.Count) {
                    Default = 0;
                }
                if (Default >= 0 && Default < BlastServers.Count)
                    return BlastServers[Default];
                else
                    return null;
            }
            set {
                // BlastServer does not override Equals, so Contains and IndexOf match by
                // reference. A copy with identical contents is appended as a new entry.
                if (BlastServers.Contains(value)) {
                    // The server already exists;
                    Default = BlastServers.IndexOf(value);
                }
                else {
                    // Will be added to the end
                    BlastServers.Add(value);
                    Default = BlastServers.Count - 1;
                }
            }
        }

        /// <summary>
        /// Gets the number of items in the configuration
        /// </summary>
        public int Count {
            get { return BlastServers.Count; }
        }


        /// <summary>
        /// Gets/Sets a Blast server for the index
        /// </summary>
        /// <param name="index">index within range of BlastServers count</param>
        /// <returns></returns>
        public BlastServer this[int index] {
            get {
                return BlastServers[index];
            }
            set {
                // Only update the value if its different
                if (BlastServers[index]!= value) {
                    BlastServers[index] = value;
                }
            }
        }

        public BlastServerOptions() {
            BlastServers = new System.Collections.ObjectModel.ObservableCollection<BlastServer>();

            // The setting is read in groups of four values: default flag, server, peptide,
            // protein. For "0,a,p1,q1,1,b,p2,q2", the second group has flag 1, so Default becomes
            // 4/4 = 1. If no group has flag 1, Default keeps its initial 0.
            string regvalue = PurifierSettings.GetDefaultSettings().GetStringValue(PurifierSettings.SettingsNames_e.BlastServers);
            if (!regvalue.IsNullOrWhiteSpace()) {
                string[] regvalues = regvalue.SplitCSV().ToArray(); // assign to array, for convenience

                for (int regroot = 0; regroot < regvalues.Length; regroot += 4) {
                    if (regvalues[regroot].ToInt() == 1)
                        Default = regroot / 4;

                    BlastServer blast = new BlastServer();
                    blast.Server = regvalues[regroot + 1];
                    blast.Peptide = regvalues[regroot + 2];
                    blast.Protein = regvalues[regroot + 3];
                    BlastServers.Add(blast);
                }
            }
        }


        public void Add(BlastServer server) {
            BlastServers.Add(server);
        }

        /// <summary>
        /// Removes the specified Blast server.
        /// </summary>
        /// <param name="server">Server to remove</param>
        /// <returns>if the element is successfully removed; otherwise, false</returns>
        public bool Remove(BlastServer server) {
            // The default is captured before removal because indexes shift afterwards. With
            // servers [a,b,c] and Default 2, removing a moves c to index 1, and reassigning
            // DefaultServer finds it there. If the removed server was the default, the index falls
            // back to 0.
            BlastServer def = DefaultServer;
            bool ret = BlastServers.Remove(server);
            if (ret) {
                if (def == server) {
                    Default = 0;
                    return ret;
                }
                else {
                    DefaultServer = def;
                }
            }
            return ret;
        }

        /// <summary>
        /// Clears the list of servers
        /// </summary>
        public void Clear() {
            // Default is left as it was. The DefaultServer getter resets it once it no longer fits
            // the list.
            BlastServers.Clear();
        }

        /// <summary>
        /// Returns the available Blast servers using the internal default one.
        /// </summary>
        internal void ToXML(XmlDocument doc, XmlElement preferences) {
            XmlElement server = doc.CreateElement("blastserverTab", PurifierXML.PREFERENCES_NS);
            preferences.AppendChild(server);

            XmlElement blasts = doc.CreateElement("BlastServers", PurifierXML.PREFERENCES_NS);
            server.AppendChild(blasts);
            // Written as a plain decimal index; ParseXML reads it back with ToInt.
            blasts.SetAttribute("Default", Default + "");
            foreach (BlastServer entry in BlastServers) {
                entry.ToXML(doc, blasts);
            }
        }

        /// <summary>
        /// Parse xml for a <c>blastserverTab</c> element to initialise an instance .
        /// </summary>
        /// <param name="xml"></param>
        internal void ParseXML(string xml) {
            // The state is cleared first, so null or blank xml leaves an empty list with Default
            // 0.
            Default = 0;
            BlastServers.Clear();
            if (!String.IsNullOrWhiteSpace(xml)) {
                using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(xml))) {
                    if (reader.ReadToFollowing("BlastServers")) {
                        Default = reader.GetAttribute("Default").ToInt();
                        // Every Blast element that follows the BlastServers start is read in
                        // document order and appended.
                        while (reader.ReadToFollowing("Blast")) {
                            BlastServer blast = new BlastServer();
                            blast.Server = reader.GetAttribute("Server");
                            blast.Peptide = reader.GetAttribute("Peptide").RoverURLUnescape();
                            blast.Protein = reader.GetAttribute("Protein").RoverURLUnescape();
                            BlastServers.Add(blast);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enumerates the live collection, so changing BlastServers during a foreach invalidates
        /// the enumerator.
        /// </summary>
        public IEnumerator<BlastServer> GetEnumerator() {
            return this.BlastServers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return this.BlastServers.GetEnumerator();
        }
    }
}
