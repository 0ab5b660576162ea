/*
 * Represents one peptide match in the proteins tree, usually under a parent protein, and serves it
 * as a spectrum, peptide and peak-list source. The data behind the node is resolved lazily, one
 * step after another. Project comes from the search's query-to-project lookup. PeakList comes from
 * Peptide.PeakListId, picking the precursor that matches the query. Source is either the project's
 * only source or the one whose id matches the peak list's first scan. SummedScan is built from
 * PeakList and Source. These results are cached in fields until Dispose, or until the document
 * closes while the source unloads. The constructor also sets the icon, whether the node has
 * children and the bold, italic and red display hints that Font and FontForegroundColour turn into
 * rendering.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using quasanix.msparser;

using quasanix.purifier_api;
using quasanix.purifier_api.Peptide;
using quasanix.purifier_api.Protein;
using quasanix.purifier_api.internalclasses;

using quasanix.purifier.gui.events;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Utilities;

using PurifierApiExtensionMethods;

using Brushes = System.Windows.Media.Brushes;
using Color = System.Drawing.Color;
using FontStyle = System.Drawing.FontStyle;

namespace quasanix.purifier.gui.Trees
{

    /// <include file='ProteinsTreePeptideNode.cs.xml' path='docs/class[@name="ProteinsTreePeptideNode"]/*'/>
    public partial class ProteinsTreePeptideNode : 
        PurifierNode, ISpectrumSource, IPeptideSource, INodeRenderingHints, IPeakListSource
    {
        /// <summary>
        /// Cached results of the PeakList, Source and Project lookups; the source-unload handler
        /// and Dispose set them back to null.
        /// </summary>
        private PeakList peakList_;
        private ISource source_;
        private IProject project_;

        /// <value> A value indicating whether this node can expand all. </value>
        public override bool CanExpandAll
        {
            // Expand-all is offered only once children have been added.
            get { return NodesCount > 0; }
        }

        // MP may be bold
        /// <value> true to make it bold. </value>
        public bool Bold { get; internal set; } = false;
        // UP may be red
        /// <value> true to make it red. </value>
        public bool Red { get; private set; } = false;
        /// <value> true to make it italic. </value>
        public bool Italic { get; private set; } = false;


        /// <summary>
        /// Built once from PeakList and Source by the SummedScan getter, and cleared only by
        /// Dispose.
        /// </summary>
        private SummedScan summedScan_;
        private bool disposedValue_;

        /// <value> The peptide. </value>
        public IPurifierPeptide Peptide { get; private set; }
        
        /// <value> The protein. </value>
        public IPurifierProtein Protein { get; private set; }
        
        /// <value> The search. </value>
        public Search Search { get; private set; }

        /// <value> The project. </value>
        public IProject Project
        {
            get { return project_; }
            // The handler is added only when the project actually changes and its manager is
            // independent multifile, so assigning the same project again does not subscribe twice.
            private set
            {
                if (project_ != value)
                {
                    project_ = value;

                    if ((project_ != null) && project_.ProjectManager.IsIndependentMultifile)
                    {
                        project_.Sources.First().PropertyChanged +=
                            new PropertyChangedEventHandler(source_PropertyChanged);
                    }
                }
            }
        }




        /// <value> The peak list. </value>
        public PeakList PeakList
        {
            get
            {
                // A closed document gives null even when a peak list is already cached.
                if (Application.GetProjectDocument(Project.ProjectManager).IsClosed)
                {
                    return null;
                }
                if (peakList_ == null)
                {
                    // With no peak-list id, nothing is cached and the lookup is tried again on the
                    // next read.
                    int? pl_id = Peptide.PeakListId;
                    if (pl_id.HasValue)
                    {
                        using (new ApplicationBusyLock())
                        {
                            // Precursor 1 gives the count. With a count of 2, entries 1 and 2 are
                            // tested and the first whose IsFromQuery(Peptide.Query, Search) is
                            // true is cached. If none matches, peakList_ stays null and the search
                            // repeats on the next read.
                            PeakList peaklist = Project.PeakLists[pl_id.Value, 1];
                            if (peaklist.PrecursorCount > 1)
                            {
                                for (int i = 1; i <= peaklist.PrecursorCount; i++)
                                {
                                    peaklist = Project.PeakLists[pl_id.Value, i];
                                    if (peaklist.IsFromQuery(Peptide.Query, Search))
                                    {
                                        peakList_ = peaklist;
                                        break;
                                    }
                                }
                            }
                            else
                            {
                                peakList_ = peaklist;
                            }
                        }
                    }
                }
                return peakList_;
            }
        }


        /// <value> Source for the. </value>
        public ISource Source
        {
            get
            {
                IProject pr = null;

                if (source_ == null)
                {
                    // Fills in Project when the constructor could not, which happens only for a
                    // positive query number that the search can map to a project.
                    if ((Project == null) && (Peptide.Query > 0) && Search.GetSearchQueryProject(Peptide.Query, out pr))
                    {
                        Project = pr;
                    }
                    // A project with exactly one source needs no peak list to resolve it.
                    if ((Project != null) && (Project.Sources.Count() == 1))
                    {
                        source_ = Project.Sources.First();
                        return source_;
                    }

                    try
                    {
                        if ((Project == null) || Application.GetProjectDocument(Project.ProjectManager).IsClosed)
                        {
                            return null;
                        }
                        PeakList pl = PeakList;
                        if (pl == null)
                        {
                            return null;
                        }
                        // Scans are indexed from 1. The first scan's SourceId is compared with
                        // each source's MdroDataSource.Id. If no source matches, source_ stays
                        // null and null is returned.
                        int relevant_id = ((pl.Scans[1] as mdroapi.IScan3)).SourceId;
                        foreach (ISource s in Project.Sources)
                        {
                            Source src = (Source)s;
                            if (src.MdroDataSource.Id == relevant_id)
                            {
                                source_ = src;
                                break;
                            }
                        }
                    }
                    catch (System.Runtime.InteropServices.COMException ex)
                    {
                        // COM failures during the match are logged and give null, leaving nothing
                        // cached so the next read retries.
                        Application.LoggingMonitor.LogException(ex,
                            ms_loggingmonitor.Source_e.SOURCE_GUI, PurifierApiEnvironment.IsLogExceptionStackTrace);
                        return null;
                    }
                }
                return source_;
            }
        }


        /// <value> The summed scan. </value>
        public SummedScan SummedScan
        {
            get
            {
                int rtMin;
                int rtMax;

                // As with PeakList, a closed document gives null even when a scan is already
                // cached.
                if ((Project == null) || Application.GetProjectDocument(Project.ProjectManager).IsClosed)
                {
                    return null;
                }
                if (summedScan_ == null)
                {
                    if (PeakList == null)
                    {
                        return null;
                    }
                    rtMin = PeakList.Scans[1].Id;
                    rtMax = PeakList.Scans[PeakList.Scans.Count].Id;

                    // Source may be null here, and the scan is built and cached anyway.
                    summedScan_ = new SummedScan(PeakList, Source);
                }
                return summedScan_;
            }
        }


        /// <value> Checks whether the <see cref="Search"/> is loaded. </value>
        public bool Loaded
        {
            get
            {
                // A non-merged search always counts as loaded; a merged one depends on the
                // resolved source's IsLoaded.
                return (!Search.IsMergedSearch() || Source.IsLoaded);
            }
        }


        /// <summary>
        /// Constructor for ProteinsTreePeptideNode.
        /// </summary>
        /// <param name="peptide">The peptide.</param>
        /// <param name="parentProtein">The parent protein.</param>
        /// <param name="search">The search.</param>
        /// <param name="hasChildren">true if this node has children</param>
        public ProteinsTreePeptideNode(IPurifierPeptide peptide, IPurifierProtein parentProtein, Search search,
            bool? hasChildren = null)
        {
            int? rank;
            double? threshold;

            Peptide = peptide;
            Search = search;
            IProject query_project;
            if ((Peptide.Query > 0) && search.GetSearchQueryProject(Peptide.Query, out query_project))
            {
                // Assigning through the Project setter is what subscribes to the first source's
                // PropertyChanged in independent-multifile mode.
                Project = query_project;
            }
            this[0] = Peptide.GetTreeDisplayText();
            // The icon is 13 unless the manager is independent multifile and the project's first
            // source is unknown or not loaded, in which case it is 40.
            ImageId = ((!search.ProjectManager.IsIndependentMultifile == true) ||
                       ((Project != null) && (Project.Sources.First().IsLoaded))) ?
                13 :
                40;
            Protein = parentProtein;
            ms_protein.DUPLICATE dtype;
            // An explicit hasChildren wins. Otherwise the node gets children only when the peptide
            // is a subset duplicate within the parent protein, and in any other case HasChildren
            // keeps its base value.
            if (hasChildren != null)
            {
                HasChildren = hasChildren.Value;
            }
            else if ((Protein != null) && (Protein.GetPeptideDuplicate(Peptide, out dtype) && (dtype == ms_protein.DUPLICATE.SUBSET_DUPLICATE)))
            {
                HasChildren = true;
            }

            // Display hints are set only for Mascot peptides. In PSM grouping an error-tolerant
            // match is italic and never bold, and any other match is bold when its ion score
            // reaches the standard threshold. For example, a score of 45 against a threshold of
            // 32.1 is bold, and no threshold means not bold. In other groupings italic and bold
            // can both be set, with bold taken from the parent protein's per-peptide flag.
            if (peptide is PurifierPeptideMascot)
            {
                double ionscore = ((PurifierPeptideMascot)peptide).MascotPeptide.getIonsScore();
                if (search.SearchDisplaySettings.ProteinGrouping == MascotSearchDisplaySettings.ProteinGrouping_e.PSM)
                {
                    if (((PurifierPeptideMascot)peptide).MascotPeptide.getIsFromErrorTolerant() == true)
                    {
                        Italic = true;
                    }
                    else
                    {
                        threshold = Peptide.GetPeptideThreshold(ms_mascotresults.THRESHOLD_TYPE.THRESHOLD_TYPE_STANDARD);
                        if (threshold.HasValue && (ionscore >= threshold.Value))
                        {
                            Bold = true;
                        }
                    }
                }
                else
                {
                    if (((PurifierPeptideMascot)peptide).MascotPeptide.getIsFromErrorTolerant() == true)
                    {
                        Italic = true;
                    }
                    if (parentProtein != null)
                    {
                        int? pep_num = parentProtein.GetPeptideNumber(peptide);
                        if (pep_num.HasValue)
                        {
                            Bold = parentProtein.GetMascotProtein().getPeptideIsBold(pep_num.Value);
                        }
                    }
                }
                // Red marks peptides whose pretty rank is exactly 1; a missing rank leaves the
                // node black.
                rank = Peptide.GetPrettyRank();
                if ((rank.HasValue) && (rank.Value == 1))
                {
                    Red = true;
                }
            }
        }




        /// <summary>
        /// Executes the 'node expand' action.
        /// </summary>
        /// <param name="args">Node expansion event arguments.</param>
        public override void DoExpandNode(TreeNodeExpansionEventArgs args)
        {
            // Children are added only on the first expansion; later expansions return at once.
            if (NodesCount > 0)
            {
                return;
            }

            Application.ExplorerTreesManager.ProteinsTree.SuspendLayout();
            try
            {
                // Without a parent protein there are no duplicate matches to add, so the node
                // stays empty.
                if (Protein != null)
                {
                    Application.GetProjectDocument(Search.ProjectManager).PopulateProteinsTreePeptideDuplicateMatches(this);
                }
            }
            catch (Exception ex)
            {
                // Exceptions are reported and logged, and the finally block still resumes and
                // recalculates the tree layout, so a failure does not leave the tree suspended.
                Application.ReportException(ex, ms_loggingmonitor.Source_e.SOURCE_PROJECT_GUI);
                Application.LoggingMonitor.LogException(ex,
                            ms_loggingmonitor.Source_e.SOURCE_PROJECT_GUI,
                            PurifierApiEnvironment.IsLogExceptionStackTrace);
            }
            finally
            {
                Application.ExplorerTreesManager.ProteinsTree.ResumeLayout();
                Application.ExplorerTreesManager.ProteinsTree.RecalcLayout();
            }
            
        }




        /// <summary>
        /// Executes the 'node collapse' action.
        /// </summary>
        /// <param name="args">Node expansion event arguments.</param>
        public override void DoCollapseNode(TreeNodeExpansionEventArgs args)
        {
        }




        /// <summary>
        /// Gets the tooltip.
        /// </summary>
        /// <returns>The tooltip.</returns>
        public override object GetTooltip()
        {
            RichTextBox rt = new RichTextBox()
            {
                Background = Brushes.LightYellow,
                BorderThickness = new Thickness(0.0)
            };
            // The RTF text is looked up by the peptide's query and rank.
            rt.SetRtf(Search.PeptidesManager.GetToolTipText(Peptide.Query, Peptide.Rank));
            rt.Width = 600;

            return rt;
        }


        /// <summary>
        /// Gets searchable text for the node.
        /// </summary>
        /// <returns>The searchable text.</returns>
        public override string GetSearchableText()
        {
            // Joins sequence, component string, query, m/z and the readable variable mods, so for
            // example "PEPTIDEK <component> 17 512.3 <mods>" becomes searchable; error-tolerant
            // matches also get the modification delta from the Mascot results.
            string modstr = Peptide.GetReadableVariableModsString();

            if ((Peptide is PurifierPeptideMascot) && ((PurifierPeptideMascot)Peptide).MascotPeptide.getIsFromErrorTolerant())
            {
                modstr = string.Format("{0} {1}", modstr, ((ms_mascotresults)(((PurifierPeptideMascot)Peptide).SearchResult.PeptideSummary)).
                    getErrTolModDelta(Peptide.Query, Peptide.Rank));
            }
            return string.Format("{0} {1} {2} {3} {4}", Peptide.Sequence, Peptide.ComponentStr,
                Peptide.Query, Peptide.MoverZ, modstr);
        }



        /// <summary>
        /// Determines if the node is from project manager.
        /// </summary>
        /// <param name="manager">The manager.</param>
        /// <returns>true if node is from project manager, false otherwise.</returns>
        public override bool IsNodeFromProjectManager(IProjectManager manager)
        {
            return Search.ProjectManager == manager;
        }


        /// <summary>
        /// Gets the node's id.
        /// </summary>
        /// <returns>The node's id.</returns>
        public override string GetNodeId()
        {
            // The id holds only query and rank, so two searches with the same query and rank give
            // the same id.
            return string.Format("mascot_search_prot_peptide_q{0}_rank{1}", Peptide.Query, Peptide.Rank);
        }


        /// <summary>
        /// Converts this node to a spectrum.
        /// </summary>
        /// <returns>The given data converted to a Spectrum.</returns>
        public Spectrum ToSpectrum()
        {
            return SummedScan.ToSpectrum();
        }


        /// <summary>
        /// Gets the source.
        /// </summary>
        /// <returns>The source.</returns>
        public ISource GetSource()
        {
            return Source;
        }


        /// <value> The accession. </value>
        public string Accession
        {
            get 
            {
                if (Protein != null)
                {
                    return Protein.Accession;
                }
                return string.Empty;
            }
        }


        /// <value> Zero-based index of the database. </value>
        public int DatabaseIndex
        {
            get
            {
                if ((Protein != null) && (Protein is PurifierProteinMascot))
                {
                    // Only a Mascot protein supplies the database number; any other case,
                    // including no protein, gives 1.
                    return ((PurifierProteinMascot)Protein).MascotProtein.getDB();
                }
                return 1;
            }
        }


        /// <summary>
        /// Convert this object into a peptide.
        /// </summary>
        /// <returns>
        /// A Peptide.
        /// </returns>
        public IPurifierPeptide ToPeptide()
        {
            return Peptide;
        }


        /// <summary>
        /// Gets the peptide project manager.
        /// </summary>
        /// <returns>The peptide project manager.</returns>
        public IProjectManager GetPeptideProjectManager()
        {
            return Search.ProjectManager;
        }


        /// <summary>
        /// Gets the peptide peak list.
        /// </summary>
        /// <returns>The peptide peak list.</returns>
        public PeakList GetPeptidePeakList()
        {
            return PeakList;
        }


        /// <value> The font foreground colour. </value>
        public Color FontForegroundColour
        {
            get
            {
                if (Red)
                {
                    return Color.Red;
                }
                return Color.Black;
            }
        }


        /// <value> The font. </value>
        public Font Font
        {
            get
            {
                // Each call creates a new Font from the tree's font with the combined styles; with
                // neither bold nor italic the tree's own font object is returned.
                if (Bold && Italic)
                {
                    Font f = Application.ExplorerTreesManager.ProteinsTree.Font;
                    return new Font(f.FontFamily, f.Size, FontStyle.Bold | FontStyle.Italic, f.Unit);
                }
                if (Italic)
                {
                    Font f = Application.ExplorerTreesManager.ProteinsTree.Font;
                    return new Font(f.FontFamily, f.Size, FontStyle.Italic, f.Unit);
                }
                if (Bold)
                {
                    Font f = Application.ExplorerTreesManager.ProteinsTree.Font;
                    return new Font(f.FontFamily, f.Size, FontStyle.Bold, f.Unit);
                }
                return Application.ExplorerTreesManager.ProteinsTree.Font;
            }
        }


        private void source_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only IsLoaded changes matter; the icon follows the source, 13 when loaded and 40
            // otherwise.
            if (e.PropertyName.EqualsIgnoreCase("IsLoaded"))
            {
                ImageId = ((Source)sender).IsLoaded ? 13 : 40;

                if (!((Source)sender).IsLoaded)
                {
                    try
                    {
                        // The cleanup runs when the source unloads and the project-document node
                        // is missing, has no document, or its document is closed or closing.
                        if ((GetProjectDocumentNode() == null) || (GetProjectDocumentNode().ProjectDocument == null) ||
                            (GetProjectDocumentNode() != null) && (GetProjectDocumentNode().ProjectDocument != null)
                            && (GetProjectDocumentNode().ProjectDocument.IsClosed || GetProjectDocumentNode().ProjectDocument.IsClosing))
                        {
                            ((Source)sender).PropertyChanged -= new PropertyChangedEventHandler(source_PropertyChanged);
                            // Clearing the field directly skips the Project setter, so no new
                            // subscription is made; removing the handler with a new delegate works
                            // because delegates compare equal by target and method.
                            project_ = null;
                            source_ = null;
                            Peptide = null;
                            Protein = null;
                        }
                    } 
                    catch (NullReferenceException ex)
                    {
                        // A NullReferenceException during this check is reported rather than
                        // rethrown.
                        PurifierGUISettings.PurifierApplication.ReportException(ex, ms_loggingmonitor.Source_e.SOURCE_PROJECT_GUI);
                    }
                }
            }
        }



        #region IPeakListSource Members

        /// <summary>
        /// Convert this object into a peak list.
        /// </summary>
        /// <returns>A Peak List.</returns>
        public PeakList ToPeakList()
        {
            return PeakList;
        }


        #endregion


        #region IDispose support

        /// <summary>
        /// Releases the unmanaged resources used by the
        ///  <see cref="T:quasanix.purifier.gui.Trees.ProteinsTreePeptideNode" />.
        /// </summary>
        /// <param name="disposing">true to release both managed and unmanaged
        ///  resources; false to release only unmanaged resources.</param>
        protected override void Dispose(bool disposing)
        {
            // The flag makes a second Dispose only forward to the base class; the caches, the
            // peptide, the protein and the search are all dropped on the first call.
            if (!disposedValue_)
            {
                project_ = null;
                peakList_ = null;
                summedScan_ = null;
                source_ = null;
                Protein = null;
                Peptide = null;
                Search = null;
                disposedValue_ = true;
            }
            base.Dispose(disposing);
        }


        #endregion


    }
}
