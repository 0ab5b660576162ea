/*
 * Shows one protein's enzyme digest in a table and a mass error graph, for whatever protein source
 * is assigned. Setting ProteinSource turns the source into a protein, fetches its sequence and
 * builds an EnzymeDigest, possibly on a worker thread, then publishes it through EnzymeDigest. The
 * digest table listens to this control's PropertyChanged, so every ProteinSource, EnzymeDigest and
 * Title change is passed on to it. While a source is set, the panel also watches its project
 * document and rebuilds the digest when the document's current peak list changes.
 */
using System;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Trees;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using quasanix.purifier_api.Utils;
using System.ComponentModel;
using System.Threading.Tasks;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api.Protein;
using quasanix.purifier_api.Digest;
using quasanix.purifier.gui.resources;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Dialogs
{
    /// <summary>
    /// Interaction logic for ProteinViewPanel.xaml
    /// </summary>
    public partial class ProteinViewPanel : System.Windows.Controls.UserControl, INotifyPropertyChanged
    {
        public ProteinViewPanel() : base()
        {
            InitializeComponent();
            // Runs after InitializeComponent because it uses digestTable_ and massErrorGraph_,
            // which only exist once the XAML has been loaded.
            MSInitialise();
        }
        /// <summary>
        /// Clears the table and graph first, then nulls EnzymeDigest and ProteinSource; the null
        /// source also drops the project document subscription.
        /// </summary>
        internal void ClearTableData()
        {
            digestTable_.TableData.Clear();
            digestTable_.MassErrorGraph.ClearData();
            EnzymeDigest = null;
            ProteinSource = null;
        }

        private void MSInitialise()
        {
            // Wiring the table to this control's own change events is how the table hears of new
            // digests, sources and titles; without it the table would stay empty.
            PropertyChanged += digestTable_.ProteinView_PropertyChanged;
            digestTable_.MassErrorGraph = massErrorGraph_;

            Title = "Protein Table";
            this.FontSize = 10;
        }
        private IProteinSource proteinSource_;
        public IProteinSource ProteinSource
        {
            get { return proteinSource_; }
            set
            {
                if(proteinSource_ != value)
                {
                    // projectDocument is worked out from proteinSource_, so reading it before the
                    // assignment finds the old source's document to unsubscribe from, and reading
                    // it after finds the new one to subscribe to.
                    if (projectDocument != null)
                        projectDocument.DynamicPropertyChanged -= projectDocument_DynamicPropertyChanged;
                    proteinSource_ = value;
                    if (proteinSource_ != null)
                    {
                        var protein = proteinSource_.ToProtein();
                        // Starts an async rebuild, so EnzymeDigest may change after this setter
                        // has returned.
                        displayProteinDigest(protein);                        
                    }
                    else
                    {
                        massErrorGraph_.ClearData();
                        this.EnzymeDigest = null;
                    }
                    if (projectDocument != null)
                        projectDocument.DynamicPropertyChanged += projectDocument_DynamicPropertyChanged;
                    raisePropertyChanged("ProteinSource");
                }
                else
                {
                    // Assigning the same non-null source again still raises the change, so
                    // listeners refresh; assigning null again does nothing.
                    if (value != null)
                        raisePropertyChanged("ProteinSource");
                }
            }
        }

        /// <summary>
        /// Only a change of the current peak list matters, and only when the protein has no peak
        /// list of its own, because the digest then falls back to the document's current peak list.
        /// </summary>
        void projectDocument_DynamicPropertyChanged(object sender, string property)
        {
            if (property == DynamicFieldNames.CURRENTPEAKLIST)
            {
                if(ProteinSource != null)
                {
                    var protein = ProteinSource.ToProtein();
                    if (protein.PeakList == null)
                    {
                        // Nulling first makes the later assignment raise an EnzymeDigest change
                        // even if the rebuild returns the same digest object.
                        this.EnzymeDigest = null;
                        displayProteinDigest(ProteinSource.ToProtein());
                    }
                }
            }
        }


        private GUIProjectDocument projectDocument
        {
            get
            {
                // Returns null when there is no source or it has no project manager, so callers
                // must check before subscribing.
                if (proteinSource_ != null && proteinSource_.ProjectManager != null)
                    return PurifierGUISettings.PurifierApplication.GetProjectDocument(proteinSource_.ProjectManager);
                return null;
            }
        }

        /// <summary>
        /// The wait helpers are disposed only when the using blocks end, which is after the awaited
        /// digest task has finished, so the wait state covers the whole background build.
        /// </summary>
        private async void displayProteinDigest(IPurifierProtein protein)
        {
            if (protein != null)
            {
                using (new WFHLongWaitHelper(this.FindPurifierApplication().ScanViewManager,this.FindPurifierApplication().ExplorerTreesManager))
                {
                    using (new WaitCursor())
                    {
                        // If the sequence cannot be fetched, no digest is built; the else branch
                        // clears the digest and graph and reports any Mascot error.
                        if (protein.GetSequence())
                        {
                            var document = PurifierGUISettings.PurifierApplication.GetProjectDocument(this.ProteinSource.ProjectManager);

                            massErrorGraph_.ClearData();
                            massErrorGraph_.ProjectDocument = PurifierGUISettings.PurifierApplication.GetProjectDocument(protein.ProjectManager);
                            // The title takes the form "<view name> (<accession>, <score>)"; a
                            // digest node source later replaces it with its digest's name.
                            Title = String.Format("{0} ({1})", resources.Purifier.IDS_PROTEINVIEW, String.Format("{0}, {1}", protein.Accession, protein.Score));
                            EnzymeDigest digest = null;

                            // Builds the digest into the captured local digest so that the same
                            // code can run either inline or on a worker thread.
                            System.Action createDigest = () =>
                            {
                                if ((ProteinSource != null) && (ProteinSource is PurifierCalculatorTreeDigestNode))
                                {
                                    var search = (ProteinSource as PurifierCalculatorTreeDigestNode).Digest;   

                                    digest = document.GetDigest(search);
                                    Title = (ProteinSource as PurifierCalculatorTreeDigestNode).Digest.Name;
                                }
                                else
                                {
                                    digest = new EnzymeDigest(protein.ProjectManager);
                                }

                                // Peak list order: the protein's own list first, else the
                                // document's current peak list if that field exists and is
                                // non-null, else no peak list.
                                if (protein.PeakList != null)
                                {
                                    digest.PeakList = protein.PeakList.MdroPeakList as mdroapi.IPeakList2;
                                }
                                else
                                {

                                    if (ProteinSource.ProjectManager != null)
                                        if((document != null) && (document.IsDynamicFieldPresent(DynamicFieldNames.CURRENTPEAKLIST)))
                                            if(document.GetDynamicFieldValue<quasanix.purifier_api.PeakList>(DynamicFieldNames.CURRENTPEAKLIST) != null)
                                                digest.PeakList = document.GetDynamicFieldValue<quasanix.purifier_api.PeakList>(DynamicFieldNames.CURRENTPEAKLIST).MdroPeakList as mdroapi.IPeakList2;
                                }

                                digest.AddProtein(protein);
                                digest.ApplyPreferences();
                            };

                            // In this environment the build runs on the thread pool with the
                            // application disabled; the finally block enables it again even if the
                            // build throws.
                            if (quasanix.purifier_api.internalclasses.PurifierApiEnvironment.IsMDRONTA == true)
                            {
                                PurifierGUISettings.PurifierApplication.SetIsEnabled(false);
                                try
                                {
                                    await Task.Factory.StartNew(createDigest);
                                }
                                finally
                                {
                                    PurifierGUISettings.PurifierApplication.SetIsEnabled(true);
                                }
                            }
                            else
                            {
                                createDigest();
                            }

                            // Published only after the build has finished, so listeners never see
                            // a half-built digest.
                            EnzymeDigest = digest;
                        }
                        else
                        {
                            EnzymeDigest = null;
                            if (protein is PurifierProteinMascot)
                                this.FindPurifierApplication().ReportError(String.Format(ErrorMessagesGUI.ERR_GETTING_PROTEIN_SEQUENCE, protein.Accession, ((protein as PurifierProteinMascot).SearchResult).getLastErrorString()));
                            massErrorGraph_.ClearData();

                        }
                    }
                }
            }
            else
                EnzymeDigest = null;
        }

        private EnzymeDigest digest_;
        public EnzymeDigest EnzymeDigest
        {
            get { return digest_; }
            set
            {
                if (digest_ != value)
                {
                    digest_ = value;
                    raisePropertyChanged("EnzymeDigest");
                }
            }
        }

        public System.Windows.Controls.DataGrid DigestTable
        {
            get { return digestTable_.DataGrid; }
        }

        public quasanix.purifier.gui.Graphs.MassErrorGraph ErrorGraph
        {
            get { return massErrorGraph_; }
        }

        private string title_;
        public string Title
        {
            get { return title_; }
            set
            {
                if (title_ != value)
                {
                    title_ = value;
                    raisePropertyChanged("Title");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void raisePropertyChanged(string property)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        private void stackPanel_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }
    }
}
