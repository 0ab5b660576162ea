using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using quasanix.purifier_api.internalclasses;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api.distillerdata
{
    /// <summary>
    /// Class MSBlastServer.
    /// </summary>
    public class MSBlastServer : INotifyPropertyChanged
    {
        private string server_;
        private string htmlField_;

        /// <summary>
        /// MSBlast server.
        /// </summary>
        public string Server
        {
            get { return server_; }
            set
            {
                if (server_ != value)
                {
                    server_ = value;
                    RaisePropertyChanged("Server");
                }
            }
        }

        /// <summary>
        /// Gets or sets the HTML field.
        /// </summary>
        /// <value>The HTML field.</value>
        public string HTMLField
        {
            get { return htmlField_; }
            set
            {
                if (htmlField_ != value)
                {
                    htmlField_ = value;
                    RaisePropertyChanged("HTMLField");
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MSBlastServer"/> class.
        /// </summary>
        public MSBlastServer() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="MSBlastServer"/> class.
        /// </summary>
        /// <param name="source">The source.</param>
        public MSBlastServer(MSBlastServer source)
        {
            Server = source.Server;
            HTMLField = source.HTMLField;
        }

        /// <summary>
        /// Attributes are written after the element is attached. A null Server or HTMLField is
        /// stored as an empty attribute value by SetAttribute.
        /// </summary>
        internal void ToXML(XmlDocument doc, XmlElement parent)
        {
            XmlElement server = doc.CreateElement("MSBlast", "http://www.quasanix.com/xmlns/schema/distiller_preferences_1");
            parent.AppendChild(server);
            server.SetAttribute("Server", Server);
            server.SetAttribute("HTMLField", HTMLField);
        }

        /// <summary>
        /// The property changed
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged([CallerMemberName] string property = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }

    /// <summary>
    /// Class MSBlastServerOptions.
    /// </summary>
    public class MSBlastServerOptions : IEnumerable<MSBlastServer>
    {
        /// <summary>
        /// Gets or sets the index of the selected server in MSBlastServers
        /// </summary>
        public int Default { get; set; }
        /// <summary>
        /// Gets or sets the MSBlast servers.
        /// </summary>
        /// <value>The MSBlast servers.</value>
        public System.Collections.ObjectModel.ObservableCollection<MSBlastServer> MSBlastServers { get; private set; }

        /// <summary>
        /// Gets the default server.
        /// </summary>
        public MSBlastServer DefaultServer {
            get {
                var count = MSBlastServers.Count;
                // This getter has a side effect: it resets an out-of-range Default to 0. It
                // returns null only when the list is empty.
                if (Default < 0 || Default >= count) {
                    Default = 0;
                }
                if (Default >= 0 && Default < count) {
                    return MSBlastServers[Default];
                } else {
                    return null;
                }
            }
            set {
                // Assigning a server that is not in the list appends it and makes it the default.
                if (MSBlastServers.Contains(value)) {
                    Default = MSBlastServers.IndexOf(value);
                } else {
                    MSBlastServers.Add(value);
                    Default = MSBlastServers.Count - 1;
                }
            }
        }

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>The count.</value>
        public int Count
        {
            get { return MSBlastServers.Count; }
        }

        /// <summary>
        /// Like an array indexer into the MSBlastServers.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <returns>MSBlastServer.</returns>
        public MSBlastServer this[int index]
        {
            get { return MSBlastServers[index]; }
            set
            {
                if (MSBlastServers[index] != value)
                {
                    MSBlastServers[index] = value;
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MSBlastServerOptions"/> class.
        /// </summary>
        public MSBlastServerOptions()
        {
            MSBlastServers = new System.Collections.ObjectModel.ObservableCollection<MSBlastServer>();
            // Check the settings
            var settings = PurifierSettings.GetDefaultSettings();
            var value = settings.GetStringValue(PurifierSettings.SettingsNames_e.MSBlastServers);
            if (!value.IsNullOrWhiteSpace()) {
                // The string contains three values separated by comma -> Default, Server, HTMLField
                var list = value.SplitCSV().ToArray();
                // Entries come in threes (flag, server, html field). A flag of 1 marks the
                // default, for example i=3 gives Default=1. A field count that is not a multiple
                // of three throws.
                for (int i = 0; i < list.Length; i += 3) {
                    if (list[i].ToInt() == 1) {
                        Default = i / 3;
                    }
                    var server = new MSBlastServer();
                    server.Server = list[i + 1];
                    server.HTMLField = list[i + 2];
                    MSBlastServers.Add(server);
                }
            }
        }

        /// <summary>
        /// Adds the specified server.
        /// </summary>
        /// <param name="server">The server.</param>
        public void Add(MSBlastServer server)
        {
            MSBlastServers.Add(server);
        }

        /// <summary>
        /// Removes the specified server. Might change the index of the default server
        /// returned by <see cref="DefaultServer"/> and <see cref="Default"/>, but if all other servers are deleted
        /// it is guaranteed to be the zeroth server.
        /// </summary>
        /// <param name="server">The server.</param>
        public bool Remove(MSBlastServer server)
        {
            // Read before removal. Reading it also normalises Default, and the captured object is
            // used to find the new index afterwards.
            var default_server = DefaultServer;
            var returnval = MSBlastServers.Remove(server);
            if (returnval) {
                if (default_server != server) {
                    DefaultServer = default_server;
                } else {
                    Default = 0;
                    return returnval;
                }
            }
            return returnval;
        }

        /// <summary>
        /// Clears this instance.
        /// </summary>
        public void Clear()
        {
            // Default is left as it is, and DefaultServer corrects it on the next read.
            MSBlastServers.Clear();
        }

        internal void ToXML(System.Xml.XmlDocument doc, System.Xml.XmlElement preferences)
        {
            // Create the msBlastserverTab element
            XmlElement msblastserver = doc.CreateElement("msBlastserverTab", "http://www.quasanix.com/xmlns/schema/distiller_preferences_1");
            preferences.AppendChild(msblastserver);
            // Create the MSBlast Servers element and set its Default attribute
            XmlElement servers = doc.CreateElement("MSBlastServers", "http://www.quasanix.com/xmlns/schema/distiller_preferences_1");
            msblastserver.AppendChild(servers);
            // Default is written on the MSBlastServers element, unlike the search servers, which
            // put it on the tab element.
            servers.SetAttribute("Default", Default.ToString());
            // Add the actual servers
            foreach (var server in MSBlastServers)
            {
                server.ToXML(doc, servers);
            }
        }

        internal void ParseXML(string xml)
        {
            Default = 0;
            MSBlastServers.Clear();
            if (!string.IsNullOrWhiteSpace(xml))
            {
                using (var reader = XmlReader.Create(new System.IO.StringReader(xml)))
                {
                    if (reader.ReadToFollowing("MSBlastServers"))
                    {
                        // The parsed Default is not checked against the number of servers.
                        // DefaultServer corrects it when it is read.
                        Default = reader.GetAttribute("Default").ToInt();
                        while (reader.ReadToFollowing("MSBlast"))
                        {
                            var server = new MSBlastServer();
                            server.Server = reader.GetAttribute("Server");
                            server.HTMLField = reader.GetAttribute("HTMLField");
                            MSBlastServers.Add(server);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
        /// <returns>IEnumerator&lt;MSBlastServer&gt;.</returns>
        public IEnumerator<MSBlastServer> GetEnumerator()
        {
            return MSBlastServers.GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>An <see cref="T:System.Collections.IEnumerator" /> object that can be used to iterate through the collection.</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return MSBlastServers.GetEnumerator();
        }
    }
}
