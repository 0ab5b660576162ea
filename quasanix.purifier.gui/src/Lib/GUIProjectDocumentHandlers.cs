/*
 * Declares the delegate types through which a GUI project document reaches search loading,
 * protein-tree filling, digestion, fragmentation, sequence tags, de novo runs and quantitation.
 * None of these needs a reference to the code that does the work. Most take the GUIProjectDocument
 * they act for, and some take the tree node to fill instead. Each also takes whatever the job
 * needs: a search, a peak list, a scan range, a peptide or number ranges.
 */
using System.Windows.Controls;
using quasanix.purifier.gui.ScanView;
using quasanix.purifier.gui.Trees;
using quasanix.purifier_api;
using quasanix.purifier_api.Peptide;
using quasanix.purifier_api.Utils;

namespace quasanix.purifier.gui.Lib
{
    // The hooks a GUIProjectDocument calls for its jobs; the search and quantitation toolkits
    // (Toolkits/STBDelegates, Toolkits/QTBDelegates) plug their handlers in through Connect().
    internal delegate void LoadSearchHandler(GUIProjectDocument document, Search search, bool waitForLoaded);
    /// <summary>
    /// Takes a parent tree node and the application rather than a document, so matches can be hung
    /// under any node.
    /// </summary>
    internal delegate void LoadPeakListMascotMatchesHandler(IPurifierTreeNode parentNode, Search search, IPurifierGUIApplication application);
    internal delegate void LoadProteinsTreeHandler(GUIProjectDocument document, Search search);
    /// <summary>
    /// The protein-tree loaders each take the node whose children they fill, from the project-level
    /// node down to the protein, peptide and unassigned nodes.
    /// </summary>
    internal delegate void LoadProteinsTreeProteinsHandler(ProteinsTreeProjectDocumentNode node);
    internal delegate void LoadProteinsTreeProteinPeptideMatchesHandler(ProteinsTreeProteinNode node);
    /// <summary>
    /// The asynchronous flag lets a caller choose whether the duplicates are loaded before the call
    /// returns.
    /// </summary>
    internal delegate void LoadProteinsTreePeptideNodeDuplicatesHandler(ProteinsTreePeptideNode node, bool asynchronous);
    internal delegate void LoadUnassignedPeptidesNodesHandler(ProteinsTreeUnassignedNode node);
    internal delegate void UpdateSearchFormatOptionsHandler(GUIProjectDocument document);
    internal delegate void DigestProteinHandler(GUIProjectDocument document);
    internal delegate void FragmentPeptideHandler(GUIProjectDocument document);
    /// <summary>
    /// Receives the ActiveX scan viewer's right-click event arguments together with the WPF context
    /// menu to be filled.
    /// </summary>
    internal delegate void StartSequenceTagMenuHandler(GUIProjectDocument document, ContextMenu menu, ScanViewAxWrapper scanViewer, AxScanViewLib._IScanViewerEvents_ItemRClickEvent e);
    /// <summary>
    /// The left-click counterpart of the menu handler, given the clicked item's event arguments.
    /// </summary>
    internal delegate void UpdateSequenceTagHandler(GUIProjectDocument document, ScanViewAxWrapper scanViewer, AxScanViewLib._IScanViewerEvents_ItemLClickEvent e);
    internal delegate void DeNovoPeakListHandler(GUIProjectDocument document, PeakList peaklist);
    internal delegate void DeNovoAllPeakListsHandler(GUIProjectDocument document);
    /// <summary>
    /// The scan range arrives as two integers.
    /// </summary>
    internal delegate void DeNovoScanRangeHandler(GUIProjectDocument document, int startScan, int endScan);
    internal delegate void DeNovoUnassignedListHandler(GUIProjectDocument document);
    internal delegate void DisplayAnalysisInfoHandler(GUIProjectDocument document);
    internal delegate void CopyQuantitationTableHandler(GUIProjectDocument document);
    internal delegate void CalculateXICHandler(GUIProjectDocument document);
    internal delegate void CalculatePeptideXICHandler(GUIProjectDocument document, IPurifierPeptide peptide);
    internal delegate void DoMS1QuantitationHandler(GUIProjectDocument document, PurifierNumberRanges ranges);
    /// <summary>
    /// The completeReport flag picks between the complete and the shorter XML export.
    /// </summary>
    internal delegate void ExportQuantitationXMLHandler(GUIProjectDocument document, bool completeReport);
    internal delegate void ExportStatisticsReportHandler(GUIProjectDocument document);
}

namespace quasanix.purifier.gui.Lib
{
    // The quantitation toolkit's calculators of the perfect (DPP) and single (SPP) peak of the current quantitation match.
    internal delegate System.Tuple<System.Collections.Generic.List<quasanix.purifier_api.PurifierXYTrace>, mdroapi.IPeakListCollection2> DPPPerfectPeakCalculator(quasanix.purifier_api.Results.MS1QuantMatch match, ISpectrumSource spectrum);
    /// <summary>
    /// The markers and selected lists are passed by ref, so the calculator may replace either list
    /// and the caller's variables then see the new lists.
    /// </summary>
    internal delegate mdroapi.IPeakListCollection2 SPPPeakCalculator(quasanix.purifier_api.Results.MS1QuantMatch match, mdroapi.IScanCollection2 oneScan, ref System.Collections.Generic.List<quasanix.purifier_api.Rover.MassMark> markers, ref System.Collections.Generic.List<bool> selected);
}
