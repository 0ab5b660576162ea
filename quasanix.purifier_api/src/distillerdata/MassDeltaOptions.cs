using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using Alphaleonis.Win32.Filesystem;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api.distillerdata
{
    /// <summary>
    /// Class MassDeltaOptions.
    /// </summary>
    public class MassDeltaOptions : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the deltas list.
        /// </summary>
        /// <value>The deltas.</value>
        public List<Tuple<string, double>> Deltas { get; set; }

        /// <summary>
        /// Gets the last error message.
        /// </summary>
        /// <value>The last error message.</value>
        public Tuple<ErrorCodes_e, string> LastErrorMessage { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MassDeltaOptions"/> class.
        /// </summary>
        public MassDeltaOptions() {
            // The list starts from the application setting, which holds a flat CSV of name and
            // value pairs, for example "Ox,15.99,Me,14.02".
            Deltas = new List<Tuple<string, double>>();
            quasanix.purifier_api.internalclasses.PurifierSettings settings = PurifierSettings.GetDefaultSettings();
            string deltaString = settings.GetStringValue(PurifierSettings.SettingsNames_e.MassDeltaPrefs);
            if (!string.IsNullOrWhiteSpace(deltaString)) {
                string[] split_deltas = deltaString.SplitCSV().ToArray();
                // Values are read in pairs. An odd number of fields makes i+1 run past the end and
                // the constructor throws.
                for (int i = 0; i < split_deltas.Length; i += 2) {
                    Deltas.Add( new Tuple<string, double>(split_deltas[i], split_deltas[i+1].ToDouble()));
                }
            }
        }

         /// <summary>
        /// Initializes a new instance of the <see cref="MassDeltaOptions"/> class.
        /// </summary>
        /// <param name="source">The source.</param>
        public MassDeltaOptions(MassDeltaOptions source) {
            Deltas = new List<Tuple<string, double>>();
            if (source.Deltas != null) {
                foreach (var delta in source.Deltas) {
                    // Argument order is swapped here because AddMassDelta takes (delta, name),
                    // while the tuple is (name, delta).
                    this.AddMassDelta(delta.Item2, delta.Item1);
                }
            }
        }

        /// <summary>
        /// Save the deltas to the specified path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns><c>true</c> if succeeded, <c>false</c> otherwise. Details of error
        /// are in <see cref="LastErrorMessage"/></returns>
        public bool Save(string path) {
            try {
                XmlDocument prefsDoc = new XmlDocument();
                XmlNode decl = prefsDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
                // The declaration must be added before the root element, which
                // ToDistillerMassDeltaXML appends straight to the document when no parent is
                // given.
                prefsDoc.AppendChild(decl);
                ToDistillerMassDeltaXML(prefsDoc);
                prefsDoc.SaveXmlFile(path);
                return true;
            }
            catch (Exception e) {
                var internal_exc = new quasanix.purifier_api.errors.PurifierApiInternalException(e);
                LastErrorMessage = new Tuple<errors.ErrorCodes_e, string>(internal_exc.ErrorCode, internal_exc.Message);
                return false;
            }
        }

        /// <summary>
        /// Load the deltas from the specified path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns><c>true</c> if succeeded, <c>false</c> otherwise. Details of error
        /// are in <see cref="LastErrorMessage"/></returns>
        public bool Load(string path) {
            try {
                var xml = File.ReadAllText(path);
                ParseXML(xml);
                return true;
            }
            catch (Exception e) {
                var internal_exc = new quasanix.purifier_api.errors.PurifierApiInternalException(e);
                LastErrorMessage = new Tuple<errors.ErrorCodes_e, string>(internal_exc.ErrorCode, internal_exc.Message);
                return false;
            }
        }

        /// <summary>
        /// Add a delta to the list.
        /// </summary>
        /// <param name="delta">The delta to add.</param>
        /// <param name="name">The name of the delta</param>
        public void AddMassDelta(double delta, string name = "") {
            if (Deltas == null) {
                Deltas = new List<Tuple<string, double>>();
            }
            Deltas.Add(new Tuple<string, double>(name, delta));
            // One change event is raised for each added item. SetMassDeltas raises one for the
            // whole batch.
            RaisePropertyChanged("Deltas");
        }

        /// <summary>
        /// Set the mass deltas list. This will clear any existing deltas
        /// and add the new ones. Use in preference to calling <see cref="AddMassDelta"/>
        /// repeatedly as changes to properties will only be notified once.
        /// </summary>
        /// <param name="deltas">The deltas.</param>
        public void SetMassDeltas(Tuple<double, string>[] deltas) {
            if (Deltas == null) {
                Deltas = new List<Tuple<string, double>>();
            }
            else {
                Deltas.Clear();
            }
            // A null array throws after the existing list has already been cleared.
            foreach (var delta in deltas) {
                Deltas.Add(new Tuple<string, double>(delta.Item2, delta.Item1));
            }
            RaisePropertyChanged("Deltas");
        }

        /// <summary>
        /// To the XML.
        /// </summary>
        /// <param name="doc">The document.</param>
        /// <param name="preferences">The preferences element</param>
        internal void ToXML(XmlDocument doc, XmlElement preferences) {
            XmlElement deltas = doc.CreateElement("massDeltaTab", "http://www.quasanix.com/xmlns/schema/distiller_preferences_1");
            preferences.AppendChild(deltas);
            this.ToDistillerMassDeltaXML(doc, deltas);
        }

        /// <summary>
        /// To XML document.
        /// </summary>
        /// <param name="doc">The document.</param>
        /// <param name="parent">The parent.</param>
        internal void ToDistillerMassDeltaXML(XmlDocument doc, XmlElement parent = null) {
            XmlElement  top_level = doc.CreateElement("distillerMassdelta", "http://www.quasanix.com/xmlns/schema/distiller_massdelta_1");
            top_level.SetAttribute("majorVersion", "1");
            top_level.SetAttribute("minorVersion", "0");
            top_level.SetAttribute("xmlns:xsi", "http://www.w3.org/2001/XMLSchema-instance");
            top_level.SetAttribute("schemaLocation", "http://www.w3.org/2001/XMLSchema-instance", "http://www.quasanix.com/xmlns/schema/distiller_massdelta_1 http://www.quasanix.com/xmlns/schema/distiller_massdelta_1/distiller_massdelta_1.xsd");
            // Without a parent, this element becomes the document root, which is how Save writes a
            // standalone file.
            if (parent != null) {
                parent.AppendChild(top_level);
            }
            else {
                doc.AppendChild(top_level);
            }
            XmlElement mass_deltas = doc.CreateElement("massdeltas", "http://www.quasanix.com/xmlns/schema/distiller_massdelta_1");
            top_level.AppendChild(mass_deltas);
            foreach (var delta in this.Deltas) {
                XmlElement mod = doc.CreateElement("Delta", "http://www.quasanix.com/xmlns/schema/distiller_massdelta_1");
                mod.SetAttribute("Delta", delta.Item2.ToBase64());
                mod.SetAttribute("Name", delta.Item1.RoverURLEscape());
                mass_deltas.AppendChild(mod);
            }
        }

        /// <summary>
        /// Parses the XML.
        /// </summary>
        /// <param name="xml">The XML.</param>
        internal void ParseXML(string xml) {
            // Replaces the list rather than merging. It assumes Deltas is not null, unlike
            // AddMassDelta, which recreates it.
            Deltas.Clear();
            if (!string.IsNullOrWhiteSpace(xml)) {
                using (var reader = XmlReader.Create(new System.IO.StringReader(xml))) {
                    // Delta elements are matched by name anywhere in the document, whatever their
                    // parent element.
                    while (reader.ReadToFollowing("Delta")) {
                        Deltas.Add(new Tuple<string, double>(reader.GetAttribute("Name").RoverURLUnescape(),
                            reader.GetAttribute("Delta").ToDouble()));
                    }
                }
            }
        }

        /// <summary>
        /// Occurs when a property value changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void RaisePropertyChanged([CallerMemberName] string property = "") {
            if (PropertyChanged != null) {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
