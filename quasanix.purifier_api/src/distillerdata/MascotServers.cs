using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api.distillerdata
{
    /// <summary>
    /// Holds the search servers and the index of the default one; the default is stored as an
    /// index, so adding, removing or reordering servers can leave it pointing at a different
    /// server.
    /// </summary>
    public class MascotServers : System.Collections.Generic.IEnumerable<MascotServer>, System.ComponentModel.INotifyPropertyChanged
    {
        private System.Collections.ObjectModel.ObservableCollection<MascotServer> servers_;

        /// <summary>
        /// Index into servers_, not a reference. It starts at zero and is never range-checked, so
        /// an empty list or a stale index makes GetDefaultServer throw.
        /// </summary>
        private int defaultServer_;

        internal bool ExportPasswords { get; set; }

        /// <summary>
        /// Gets the servers.
        /// </summary>
        /// <value>The servers.</value>
        public System.Collections.ObjectModel.ObservableCollection<MascotServer> Servers {
            get {
                return this.servers_;
            }
        }

        /// <summary>
        /// Gets the default server.
        /// </summary>
        /// <value>The default server.</value>
        public MascotServer DefaultServer {
            get {
                return this.GetDefaultServer();
            }
        }

        /// <summary>
        /// Gets or sets the <see cref="MascotServer"/> at the specified index.
        /// </summary>
        /// <value>The <see cref="MascotServer"/>.</value>
        /// <param name="index">The index.</param>
        /// <returns>MascotServer.</returns>
        public MascotServer this[int index] {
            get {
                return this.servers_[index];
            }
            set {
                // Only a different instance is stored. ObservableCollection raises its change
                // events only when the slot really changes.
                if (this.servers_[index] != value) {
                    this.servers_[index] = value;
                }
            }
        }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>The count.</value>
        public int Count {
            get {
                return this.servers_.Count;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MascotServers"/> class.
        /// </summary>
        public MascotServers() {
            this.servers_ = new System.Collections.ObjectModel.ObservableCollection<MascotServer>();
            this.ExportPasswords = true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MascotServers"/> class.
        /// </summary>
        /// <param name="source">The source.</param>
        public MascotServers(MascotServers source) {
            this.servers_ = new System.Collections.ObjectModel.ObservableCollection<MascotServer>();
            foreach (var server in source) {
                this.servers_.Add(new MascotServer(server));
            }
            ExportPasswords = source.ExportPasswords;
            // The index is copied unchecked; it is valid only because the servers are copied in
            // the same order.
            defaultServer_ = source.defaultServer_;
        }

        /// <summary>
        /// Sets the default server and returns its index.
        /// </summary>
        /// <param name="server">The server.</param>
        /// <returns>System.Int32.</returns>
        public int SetDefaultServer(MascotServer server) {
            // The old index is kept so the change event fires only when the default actually
            // moves.
            var original = this.defaultServer_;
            if (this.servers_.Contains(server)) {
                this.defaultServer_ = this.servers_.IndexOf(server);
            }
            else {
                // A server not already in the list is appended and becomes the default. For
                // example, with three servers the new default index is 3.
                this.servers_.Add(server);
                this.defaultServer_ = this.servers_.Count - 1;
            }
            if (original != this.defaultServer_) {
                RaisePropertyChanged("DefaultServer");
            }
            return this.defaultServer_;
        }

        /// <summary>
        /// To the XML.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="preferences">The preferences.</param>
        internal void ToXML(System.Xml.XmlDocument document, System.Xml.XmlElement preferences) {
            // Create the mascotserverTab element and set its Default attribute
            System.Xml.XmlElement mascotserver = document.CreateElement("mascotserverTab", "http://www.quasanix.com/xmlns/schema/distiller_preferences_1");
            // The default is written as an index, so it only makes sense together with the server
            // order written below.
            mascotserver.SetAttribute("Default", this.defaultServer_.ToString());
            // Create the Mascot Servers element
            System.Xml.XmlElement servers = document.CreateElement("MascotServers", "http://www.quasanix.com/xmlns/schema/distiller_preferences_1");
            mascotserver.AppendChild(servers);
            // Add the actual servers
            foreach (var server in this) {
                // Whether passwords are written depends on ExportPasswords, which is true by
                // default and copied by the copy constructor.
                server.ToXML(document, servers, ExportPasswords);
            }
            // Add the MascotServerTab to the preferences
            preferences.AppendChild(mascotserver);
        }

        /// <summary>
        /// Parses the XML.
        /// </summary>
        /// <param name="xml">The XML.</param>
        /// <param name="dd">The dd.</param>
        public static MascotServers ParseXml(string xml, DistillerData2 dd = null) {
            MascotServers servers = new MascotServers();
            using (var reader = System.Xml.XmlReader.Create(new System.IO.StringReader(xml))) {
                // With no mascotserverTab element the result is an empty list with default index
                // 0, and DefaultServer then throws.
                if (reader.ReadToFollowing("mascotserverTab")) {
                    string default_str = reader.GetAttribute("Default");
                    int default_int;
                    // An attribute that is missing or not a number leaves the default at 0. The
                    // parsed value is not checked against the number of servers read.
                    if (!string.IsNullOrWhiteSpace(default_str) && int.TryParse(default_str, out default_int)) {
                        servers.defaultServer_ = default_int;
                    }
                    while ((reader.NodeType == System.Xml.XmlNodeType.Element && reader.Name == "Server") || reader.ReadToFollowing("Server")) {
                        // ReadOuterXml moves the reader past the element, possibly onto the next
                        // server, which the loop condition then accepts without reading further.
                        string serverXml = reader.ReadOuterXml();
                        // With no DistillerData2, the string constructor is used. Otherwise Init
                        // parses the element, and password managers are set up after the loop only
                        // if dd asks for it.
                        if (dd == null) {
                            servers.Add(new MascotServer(serverXml));
                        }
                        else {
                            MascotServer m = new MascotServer();
                            m.Init(serverXml);
                            servers.Add(m);
                        }
                    }
                }
            }
            if (dd != null && dd.initialisePasswordManagerInConstructor_) {
                foreach (var server in servers) {
                    server.InitialisePasswordManager();
                }
            }
            return servers;
        }

        /// <summary>
        /// Gets the mascot server.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns>MascotServer.</returns>
        public MascotServer GetMascotServer(string url) {
            // Matching on URL ignores case, and the first match wins. It returns null when nothing
            // matches.
            return this.servers_.Where(m => m.URL.EqualsIgnoreCase(url)).FirstOrDefault();

        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>IEnumerator&lt;MascotServer&gt;.</returns>
        public IEnumerator<MascotServer> GetEnumerator() {
            return this.servers_.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return this.servers_.GetEnumerator();
        }

        /// <summary>
        /// Adds the specified server.
        /// </summary>
        /// <param name="server">The server.</param>
        public void Add(MascotServer server) {
            this.servers_.Add(server);
        }

        /// <summary>
        /// Removes the specified server.
        /// </summary>
        /// <param name="server">The server.</param>
        public bool Remove(MascotServer server) {
            // The default server is captured before removal, because removal shifts the indices of
            // later servers.
            var original = DefaultServer;
            var returnval = this.servers_.Remove(server);
            if (returnval) {
                // If another server was removed, the index is recomputed from the captured object.
                // If the default itself was removed, it falls back to index 0.
                if (original != server) {
                    SetDefaultServer(original);
                }
                else {
                    this.defaultServer_ = 0;
                }
            }
            return returnval;
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear() {
            // The default goes back to the first server, as when the default itself is removed.
            this.servers_.Clear();
            this.defaultServer_ = 0;
        }

        /// <summary>
        /// Gets the default server.
        /// </summary>
        /// <returns>MascotServer.</returns>
        public MascotServer GetDefaultServer() {
            // Throws ArgumentOutOfRangeException when the list is empty or the index is out of
            // range.
            return this.servers_[this.defaultServer_];
        }

        /// <summary>
        /// The property changed
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the property changed.
        /// </summary>
        /// <param name="property">The property.</param>
        private void RaisePropertyChanged(string property) {
            if (this.PropertyChanged != null) {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
            }
        }
    }
}
