using PurifierApiExtensionMethods;
using System.Linq;
using System.Xml;

namespace quasanix.purifier_api.distillerdata
{
    /// <summary>
    /// Represents the preferences.
    /// </summary>
    internal class Preferences
    {
        /// <summary>
        /// Gets or sets the general preferences.
        /// </summary>
        /// <value>The general prefs.</value>
        internal GeneralPreferences GeneralPrefs { get; set; }

        /// <summary>
        /// Gets or sets the logging preferences.
        /// </summary>
        /// <value>The logging prefs.</value>
        internal LoggingPreferences LoggingPrefs { get; set; }

        /// <summary>
        /// Gets or sets the denovo tag preferences.
        /// </summary>
        /// <value>The denovo tag prefs.</value>
        internal DenovoTagPreferences DenovoTagPrefs { get; set; }

        /// <summary>
        /// Gets or sets the fragmentation preferences.
        /// </summary>
        /// <value>The fragmentation prefs.</value>
        internal FragmentationPreferences FragmentationPrefs { get; set; }

        /// <summary>
        /// Gets or sets the digest preferences.
        /// </summary>
        /// <value>The digest prefs.</value>
        internal DigestPreferences DigestPrefs { get; set; }

        /// <summary>
        /// Gets or sets the peak list preferences.
        /// </summary>
        /// <value>The peak list prefs.</value>
        internal PeakListFormatPreferences PeakListPrefs { get; set; }

        /// <summary>
        /// Gets or sets the Mascot search preferences.
        /// </summary>
        /// <value>The mascot search prefs.</value>
        internal MascotSearchPreferences MascotSearchPrefs { get; set; }

        private MascotServers mascotServers_;

        /// <summary>
        /// Gets or sets the Mascot servers.
        /// </summary>
        /// <value>The Mascot servers.</value>
        internal MascotServers MascotServers
        {
            get
            {
                return mascotServers_;
            }
            set
            {
                mascotServers_ = value;
            }
        }

        /// <summary>
        /// Gets or sets the processing options.
        /// </summary>
        /// <value>The processing options prefs.</value>
        internal ProcessingOptions ProcessingOptionsPrefs { get; set; }

        /// <summary>
        /// Gets or sets the mass delta options.
        /// </summary>
        /// <value>The delta options.</value>
        internal MassDeltaOptions MassDeltaPrefs { get; set; }

        /// <summary>
        /// Gets or sets the tic options.
        /// </summary>
        /// <value>The tic options.</value>
        internal TicOptions TicPrefs { get; set; }

        /// <summary>
        /// Gets or sets the scan options.
        /// </summary>
        /// <value>The scan options.</value>
        internal ScanOptions ScanPrefs { get; set; }

        /// <summary>
        /// Gets or sets the Blast server options.
        /// </summary>
        /// <value>The Blast server options.</value>
        internal BlastServerOptions BlastPrefs { get; set; }

        /// <summary>
        /// Gets or sets the MSBlast server options.
        /// </summary>
        /// <value>The MSBlast server options.</value>
        internal MSBlastServerOptions MSBlastPrefs { get; set; }

        /// <summary>
        /// Gets or sets the global options.
        /// </summary>
        /// <value>The global options.</value>
        internal GlobalOptions GlobalPrefs { get; set; }

        /// <summary>
        /// Gets or sets the quantitation table options.
        /// </summary>
        /// <value>The quantitation table options.</value>
        internal QuantitationTableOptions QuantTablePrefs { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        internal Preferences()
        {
            GeneralPrefs = new GeneralPreferences();
            LoggingPrefs = new LoggingPreferences();
            DenovoTagPrefs = new DenovoTagPreferences();
            FragmentationPrefs = new FragmentationPreferences();
            DigestPrefs = new DigestPreferences();
            PeakListPrefs = new PeakListFormatPreferences();
            MascotSearchPrefs = new MascotSearchPreferences();
            ProcessingOptionsPrefs = new ProcessingOptions();
            MassDeltaPrefs = new MassDeltaOptions();
            TicPrefs = new TicOptions();
            ScanPrefs = new ScanOptions();
            BlastPrefs = new BlastServerOptions();
            MSBlastPrefs = new MSBlastServerOptions();
            GlobalPrefs = new GlobalOptions();
            QuantTablePrefs = new QuantitationTableOptions();
            MascotServers = new MascotServers();
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="source">The source to copy from.</param>
        internal Preferences(Preferences source) : this()
        {
            // Only the first six sections are copied. MascotSearchPrefs, MascotServers and the
            // other sections start with their default values.
            GeneralPrefs = new GeneralPreferences(source.GeneralPrefs);
            LoggingPrefs = new LoggingPreferences(source.LoggingPrefs);
            DenovoTagPrefs = new DenovoTagPreferences(source.DenovoTagPrefs);
            FragmentationPrefs = new FragmentationPreferences(source.FragmentationPrefs);
            DigestPrefs = new DigestPreferences(source.DigestPrefs);
            PeakListPrefs = new PeakListFormatPreferences(source.PeakListPrefs);
        }

        /// <summary>
        /// Converts the preferences to XML, adding a preferences element that holds each preference section.
        /// </summary>
        /// <param name="document">The document.</param>
        /// <param name="distillerPreferences">The distiller preferences element to add to.</param>
        internal void ToXML(XmlDocument document, XmlElement distillerPreferences)
        {
            XmlElement preferences = document.CreateElement("preferences", "http://www.quasanix.com/xmlns/schema/distiller_preferences_1");
            distillerPreferences.AppendChild(preferences);

            // Sections are written in this fixed order, and MascotServers comes right after
            // MascotSearchPrefs.
            GeneralPrefs.ToXML(document, preferences);
            LoggingPrefs.ToXML(document, preferences);
            DenovoTagPrefs.ToXML(document, preferences);
            FragmentationPrefs.ToXML(document, preferences);
            DigestPrefs.ToXML(document, preferences);
            PeakListPrefs.ToXML(document, preferences);
            MascotSearchPrefs.ToXML(document, preferences);
            MascotServers.ToXML(document, preferences);
            ProcessingOptionsPrefs.ToXML(document, preferences);
            MassDeltaPrefs.ToXML(document, preferences);
            TicPrefs.ToXML(document, preferences);
            ScanPrefs.ToXML(document, preferences);
            BlastPrefs.ToXML(document, preferences);
            MSBlastPrefs.ToXML(document, preferences);
            GlobalPrefs.ToXML(document, preferences);
            QuantTablePrefs.ToXML(document, preferences);
        }

        /// <summary>
        /// Initializes the preferences from an XML document.  This will merge with any existing preferences data.
        /// </summary>
        /// <param name="xml">The XML to initialize from.</param>
        internal void ParseXML(string xml)
        {
            // Each section parses the full XML into its existing object, so values missing from
            // the XML can keep their earlier settings.
            if(!string.IsNullOrWhiteSpace(xml))
            {
                GeneralPrefs.ParseXML(xml);
                LoggingPrefs.ParseXML(xml);
                DenovoTagPrefs.ParseXML(xml);
                FragmentationPrefs.ParseXML(xml);
                DigestPrefs.ParseXML(xml);
                PeakListPrefs.ParseXML(xml);
                MascotSearchPrefs.ParseXML(xml);
                ProcessingOptionsPrefs.ParseXML(xml);
                MassDeltaPrefs.ParseXML(xml);
                TicPrefs.ParseXML(xml);
                ScanPrefs.ParseXML(xml);
                BlastPrefs.ParseXML(xml);
                MSBlastPrefs.ParseXML(xml);
                GlobalPrefs.ParseXML(xml);
                QuantTablePrefs.ParseXML(xml);
                // Servers are merged by URL rather than replaced. A parsed server whose URL is
                // already present is skipped, and existing servers are never removed.
                MascotServers parsed = MascotServers.ParseXml(xml, null);

                if(parsed != null && parsed.Count() > 0)
                {
                    if(MascotServers == null)
                    {
                        MascotServers = new MascotServers();
                    }
                    foreach(MascotServer server in parsed)
                    {
                        if(MascotServers.GetMascotServer(server.URL) == null)
                        {
                            MascotServers.Add(server);
                        }
                    }
                }
            }
        }
    }
}
