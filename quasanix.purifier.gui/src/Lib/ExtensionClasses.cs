using DevExpress.Xpf.Docking;
using quasanix.msparser;
using quasanix.purifier.gui.events;
using quasanix.purifier.gui.ScanView;
using quasanix.purifier.gui.settings;
using static quasanix.purifier.gui.settings.FileTypes;
using quasanix.purifier.gui.Trees;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Results;
using quasanix.purifier_api.sequencetags;
using quasanix.purifier_api.Utils;
using mdroapi;
using PeakList = quasanix.purifier_api.PeakList;
using PurifierApiExtensionMethods;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

using static quasanix.msparser.ms_loggingmonitor;

namespace quasanix.purifier.gui.Lib
{
  /// <summary>
  /// GUIProjectDocument extensions
  /// </summary>
  internal static class GUIProjectDocumentExtensionMethods
  {
	/// <summary>
	/// Creates the sparse trace to be used by ExtractPeakListIons (rover)
	/// </summary>
	/// <param name="document">GUIProjectDocument containing project processing options</param>
	/// <param name="peaklist">mdro PeakList</param>
	/// <returns>the converted trace, or null if there is no fit trace</returns>
	internal static RoverLibLib.IRoverXYTrace ConvertPeaklistTrace(this GUIProjectDocument document, IPeakList4 peaklist)
	{
	  if (document != null && peaklist != null && peaklist.CompactSummedFitTrace != null)
	  {
		mdroapi.IProcessingOptions3 procOptions = document.ProjectManager.GetProcessingOptions() as mdroapi.IProcessingOptions3;
		// The fit trace is converted using the mean of the maximum and expected MS peak widths.
		// For example, with a maximum of 0.4 and an expected width of 0.2, the value is 0.3.
		// procOptions is assumed to implement IProcessingOptions3; otherwise this line throws.
		return peaklist.CompactSummedFitTrace.ToPurifierXYTrace((procOptions.PeakSelectionMS.MaxPeakWidth + procOptions.PeakSelectionMS.ExpectedPeakWidth) / 2).ToRoverLib();
	  }
	  return null;
	}

	/// <summary>
	/// Gets the current MS1QuantMatch
	/// </summary>
	/// <param name="document">GUIProjectDocument containing CurrentQuantMatch</param>
	/// <returns>MS1QuantMatch when current quantmatch is MS1</returns>
	public static MS1QuantMatch GetCurrentMS1QuantMatch(this GUIProjectDocument document)
	{
	  if (document != null && document.CurrentQuantMatch != null && document.CurrentQuantMatch is MS1QuantMatch)
	  {
		return document.CurrentQuantMatch as MS1QuantMatch;
	  }
	  return null;
	}

	/// <summary>
	/// This flag is stored as a dynamic field on the document. A null document is ignored when
	/// setting, and reads as false when getting.
	/// </summary>
	internal static void SetSuppressClearQuantXICs(this GUIProjectDocument document, bool suppress)
	{
	  if (document != null)
	  {
		document.SetDynamicFieldValue(DynamicFieldNames.SUPPRESSCLEARQUANTXICS, suppress);
	  }
	}
	internal static bool IsSuppressClearQuantXICs(this GUIProjectDocument document)
	{
	  if (document != null)
	  {
		return document.GetDynamicFieldValue<bool>(DynamicFieldNames.SUPPRESSCLEARQUANTXICS);
	  }
	  return false;
	}

	/// <summary>
	/// Get the ScanCollection to use when populating XIC information
	/// </summary>
	/// <param name="document">GUIProjectDocument</param>
	/// <returns>If GUIProjectDocument is a ProjectCompare, returns ScanCollection from first project, otherwise returns Project's ScanCollection</returns>
	internal static mdroapi.IScanCollection GetXICScanCollection(this GUIProjectDocument document)
	{
	  if (document != null)
	  {
		// Non-independent multifile compares take their XIC scans from project 1. Every other
		// document uses the selected source's scans.
		if (document.IsMultifile && document.ProjectManager.IsIndependentMultifile == false)
		{
		  return document.ProjectManager.GetProject(1).ProjectScans;
		}
		else
		{
		  return document.SelectedSource.MdroScanCollection;
		}
	  }
	  return null;
	}

	/// <summary>
	/// Populates search mascot results
	/// </summary>
	/// <param name="document">GUIProjectDocument</param>
	/// <param name="parentNode">Tree node to fill with the matches</param>
	/// <param name="search">Search object to fill tree with</param>
	internal static void PopulatePeakListMascotMatches(this GUIProjectDocument document, IPurifierTreeNode parentNode, Search search)
	{
	  // The matches are filled only for a loaded search that belongs to this document's project
	  // manager. This keeps results from other documents out of the tree.
	  if (document.PeakListTreeLoadPeptidesHandler != null && search.ProjectManager == document.ProjectManager && search.Loaded)
	  {
		document.PeakListTreeLoadPeptidesHandler.Invoke(parentNode, search, document.Application);
	  }
	}
	
	/// <summary>
	/// Populates the Protein Tree
	/// </summary>
	internal static void PopulateProteinsTree(this GUIProjectDocument document, Search search)
	{
	  if (document.LoadProteinsTreeHandler != null)
	  {
		// All tree work is marshalled to the UI thread. The search state checks are made inside
		// the lambda, so they reflect the state at the time it actually runs.
		document.Application.InvokeOnUIThread(() =>
		{
		  if (search.ProjectManager == document.ProjectManager && search.Loaded && search.AnyPeptideSummaryMatches == true)
		  {
			ProteinsTreeProjectDocumentNode projDocTreeNode;

			projDocTreeNode = document.Application.ExplorerTreesManager.GetTree<PurifierProteinsTree>().GetProjectDocumentNode(document);

			// The handler is run only when the document has no node in the proteins tree yet. The
			// node is then fetched again, because the handler is what creates it.
			if (projDocTreeNode == null)
			{
			  document.LoadProteinsTreeHandler(document, search);
			  projDocTreeNode = document.Application.ExplorerTreesManager.GetTree<PurifierProteinsTree>().GetProjectDocumentNode(document);
			  // The panel is made visible only if it is hidden but not closed, so a panel the user
			  // closed stays closed.
			  if (document.Application.ExplorerTreesManager.ProteinsTreeBindingHelper.PanelVisibility != System.Windows.Visibility.Visible && document.Application.ExplorerTreesManager.ProteinsTreeBindingHelper.Panel.IsClosed == false)
			  {
				document.Application.ExplorerTreesManager.ProteinsTreeBindingHelper.PanelVisibility = System.Windows.Visibility.Visible;
			  }
			}

			// Only the two placeholder children are cleared. Any other child count means the tree
			// has already been populated dynamically, so it is left as it is.
			if (projDocTreeNode != null && projDocTreeNode.NodesCount > 0 && projDocTreeNode.NodesCount == 2)
			{
			  projDocTreeNode.ClearChildNodes();//remove 'Grouped' & 'Ungrouped' nodes so that we can populate the tree dynamically with the search
			}

			//expand the search here
			if (projDocTreeNode != null && projDocTreeNode.NodesCount == 0 && GUIUtils.IsUIThread == true)
			{
			  try
			  {
				if (projDocTreeNode.Expanded == false)
				{
				  // The expansion runs on a separate STA thread, because tree node work may touch
				  // COM or WPF objects that need a single-threaded apartment. Setting Expanded is
				  // then marshalled back to the UI thread.
				  RunOnThread<bool> runOnThread = new RunOnThread<bool>(doProteinsTreeDocNodeExpansion, projDocTreeNode);
				  runOnThread.SetApartmentState(ApartmentState.STA);
				  runOnThread.RunThread();
				}
			  }
			  catch (Exception e)
			  {
				document.Application.LoggingMonitor.LogException(e, Source_e.GUI, PurifierApiEnvironment.IsLogExceptionStackTrace);
				document.Application.ReportException(e, Source_e.MSDistillerGUI);
			  }
			}
		  }
		});

	  }
	}

	/// <summary>
	/// parameters[0] must be the IPurifierTreeNode to expand. Any other value makes the casts yield
	/// null and the call throw.
	/// </summary>
	static bool doProteinsTreeDocNodeExpansion(params object[] parameters)
	{
	  (parameters[0] as IPurifierTreeNode).DoExpandNode(new TreeNodeExpansionEventArgs(parameters[0] as IPurifierTreeNode, true));
	  PurifierGUISettings.PurifierApplication.InvokeOnUIThread(() =>
	  {
		(parameters[0] as IPurifierTreeNode).Expanded = true;
	  });
	  return true;
	}

	/// <summary>
	/// Populates the Proteins Tree Proteins
	/// </summary>
	/// <param name="document">GUIProjectDocument</param>
	/// <param name="pdNode">the ProteinsTreeProjectDocumentNode to load. If null will load all children into ProteinsTreeProjectDocumentNode node based on the GUIProjectDocument document</param>
	internal static void PopulateProteinsTreeProteins(this GUIProjectDocument document, ProteinsTreeProjectDocumentNode pdNode = null)
	{
	  if (document.LoadProteinsTreeProteinsHandler != null)
	  {
		ProteinsTreeProjectDocumentNode projDocTreeNode = pdNode != null ? pdNode : document.Application.ExplorerTreesManager.GetTree<PurifierProteinsTree>().GetProjectDocumentNode(document);
		if (projDocTreeNode != null)
		{
		  document.LoadProteinsTreeProteinsHandler(projDocTreeNode);
		}
	  }
	}

	/// <summary>
	/// Populates the Protiens Tree PeptideSummaryMatches
	/// </summary>
	/// <param name="document">GUIProjectDocument</param>
	/// <param name="node">the ProteinsTreeProteinNode to load. If null will load all children into ProteinsTreeProjectDocumentNode node</param>
	internal static void PopulateProteinsTreeProteinPeptideMatches(this GUIProjectDocument document, ProteinsTreeProteinNode node)
	{
	  if (document.LoadProteinsTreeProteinPeptideMatchesHandler != null && node.ProjectManager == document.ProjectManager)
	  {
		document.LoadProteinsTreeProteinPeptideMatchesHandler(node);
	  }
	}

	/// <summary>
	/// Populates the Protiens Tree PeptideDuplicates
	/// </summary>
	/// <param name="document">GUIProjectDocument</param>
	/// <param name="node">the ProteinsTreePeptideNode to load (async) the peptide summary duplicate matches associated with.</param>
	/// <param name="async">Whether duplicates should be loaded aynchronously. Default: true</param>
	internal static void PopulateProteinsTreePeptideDuplicateMatches(this GUIProjectDocument document, ProteinsTreePeptideNode node, bool async = true)
	{
	  // Duplicates are loaded only once. If child nodes already exist, this is logged at info
	  // level and skipped.
	  if (node != null && node.HasChildren)
	  {
		if (node.NodesCount > 0)
		{
		  if (ms_loggingmonitor.getDefaultMonitor().IsLogLevelSet(Level_e.LEVEL_INFO, Source_e.PurifierApi))
		  {
			ms_loggingmonitor.getDefaultMonitor().logMessage(Level_e.LEVEL_INFO, Source_e.GUI, 263071, "Node " + node[0] + " child peptide duplicate nodes are already populated", 0);
		  }
		}
		else
		{
		  if (document.LoadProteinsTreePeptideNodeDuplicatesHandler != null && node.GetPeptideProjectManager() == document.ProjectManager)
		  {
			document.LoadProteinsTreePeptideNodeDuplicatesHandler(node, async);
		  }
		}
	  }
	}

	/// <summary>
	/// Checks whether the document has needed details for giving to the digest protein process
	/// </summary>
	/// <param name="document"></param>
	/// <returns></returns>
	internal static bool IsDigestProteinEnabled(this GUIProjectDocument document)
	{
	  // Any exception during the checks disables the command rather than propagating, so menu
	  // state queries cannot throw.
	  try
	  {
		if (PurifierApiEnvironment.IsViewerMode)
		{
		  return false;
		}

		if (PurifierGUISettings.PurifierApplication.IsBusy)
		{
		  return false;
		}

		if (document != null && document.LastSelectedTreeNode != null && document.DigestProteinHandler != null)
		{
		  if (document.IsClosed)
		  {
			return false;
		  }

		  // Digest applies only to MS or zoom scans whose source is loaded. For an unloaded
		  // source, false is returned before the spectrum is read.
		  if (document.LastSelectedTreeNode is ISpectrumSource)
		  {
			if ((document.LastSelectedTreeNode as ISpectrumSource).GetSource().IsLoaded == false)
			{
			  return false;
			}

			mdroScanType_e scanType = (document.LastSelectedTreeNode as ISpectrumSource).ToSpectrum().ScanType;
			return scanType == mdroScanType_e.mdroScanTypeMS || scanType == mdroScanType_e.mdroScanTypeZoom;
		  }
		  else if (document.LastSelectedTreeNode is SourceTreeScanNode)
		  {
			if ((document.LastSelectedTreeNode as SourceTreeScanNode).GetSource().IsLoaded == false)
			{
			  return false;
			}
			return (document.LastSelectedTreeNode as SourceTreeScanNode).Scan.IsTypeMs || (document.LastSelectedTreeNode as SourceTreeScanNode).Scan.IsTypeZoom;
		  }
		}
	  }
	  catch { }
	  return false;
	}

	/// <summary>
	/// Opens the With As Digest Protein dialog and perform's ecode digest
	/// </summary>
	/// <param name="document">GUIProjectDocument</param>
	internal static void OpenNewDigestProtein(this GUIProjectDocument document)
	{
	  // The enabled check is repeated before running the handler, so a stale menu state cannot
	  // start the handler.
	  if (IsDigestProteinEnabled(document))
	  {
		document.DigestProteinHandler(document);
	  }
	}

	/// <summary>
	/// Checks whether the document has needed details for giving to the fragmenting a peptide process
	/// </summary>
	/// <param name="document"></param>
	/// <returns></returns>
	internal static bool IsFragmentPeptideEnabled(this GUIProjectDocument document)
	{
	  try
	  {
		if (PurifierApiEnvironment.IsViewerMode)
		{
		  return false;
		}

		// document is dereferenced here before the null check below. A null document therefore
		// throws, and the catch turns that into false.
		if (document.Application.IsBusy)
		{
		  return false;
		}

		// Fragmenting applies only to MS/MS or MSX scans. Unlike digest, there is no check here
		// that the source is loaded.
		if (document != null && !document.IsClosed && document.LastSelectedTreeNode != null && document.FragmentPeptideHandler != null)
		{
		  if (document.LastSelectedTreeNode is ISpectrumSource)
		  {
			mdroScanType_e scanType = (document.LastSelectedTreeNode as ISpectrumSource).ToSpectrum().ScanType;
			return scanType == mdroScanType_e.mdroScanTypeMSMS || scanType == mdroScanType_e.mdroScanTypeMSX;
		  }
		  else if (document.LastSelectedTreeNode is SourceTreeScanNode)
		  {
			return (document.LastSelectedTreeNode as SourceTreeScanNode).Scan.IsTypeMsms || (document.LastSelectedTreeNode as SourceTreeScanNode).Scan.IsTypeMSX;
		  }
		}
	  }
	  catch { }
	  return false;
	}
	
	/// <summary>
	/// Opens the With As Fragment Peptide dialog and displays the fragments derived from the peptide (if the fragmentation succeeds)
	/// </summary>
	/// <param name="document">GUIProjectDocument</param>
	internal static void OpenFragmentNewPeptide(this GUIProjectDocument document)
	{
	  if (IsFragmentPeptideEnabled(document))
	  {
		document.FragmentPeptideHandler(document);
	  }
	}

	/// <summary>
	/// Sets up the SequenceTag Menu Items
	/// </summary>
	/// <param name="document"></param>
	/// <param name="menu"></param>
	/// <param name="scanViewer"></param>
	/// <param name="e"></param>
	internal static void SetupSequenceTagMenuItems(this GUIProjectDocument document, ContextMenu menu, ScanViewAxWrapper scanViewer, AxScanViewLib._IScanViewerEvents_ItemRClickEvent e)
	{
	  if (document != null && !document.IsClosed && document.StartSequenceTagMenuHandler != null)
	  {
		document.StartSequenceTagMenuHandler(document, menu, scanViewer, e);
	  }
	}

	/// <summary>
	/// Searches through all our projects to find the PeakList that the sequence tag refers to
	/// <para>
	/// This q match may be from a different project because could be our base project of the
	/// project drill down where the sequence tag was created was a project in the drill down
	/// chain. This is because we now set the scan context to every project in the chain as
	/// we drill down.
	/// </para>
	/// </summary>
	/// <param name="document">current document</param>
	/// <param name="sequenceTag">sequence tag we want to resolve</param>
	/// <returns></returns>
	internal static PeakList GetSequenceTagPeakList(this GUIProjectDocument document, ms_sequencetag sequenceTag)
	{
	  if (document == null || document.IsClosed)
	  {
		return null;
	  }

	  foreach (IProject project in document.ProjectManager.Projects)
	  {
		// Only projects that own this tag are searched. The first project that owns it and has
		// peak lists decides the result, because a project without peak lists falls through to the
		// next one.
		if (project.HasSequenceTags == false || project.SequenceTags.Contains(sequenceTag) == false)
		{
		  //if the sequence tag didn't come from the precursor zoom this project, then skip
		  continue;
		}

		if (project.HasPeaklists == true)
		{
		  if (project.PeakLists.Loaded == false)
		  {
			// Peak lists are loaded on demand before indexing, since the indexer is used right
			// after.
			project.PeakLists.LoadPeaklists();
		  }

		  //if using the massspectrum baseclass, then use the precursor mass to precicely match the peak list selected in the spectrum viewer
		  if (sequenceTag.PrecursorMass != 0.0)
		  {
			// PrecursorMass of zero is treated as "no precursor recorded", so that case skips the
			// matching below and takes precursor index 1 directly. The second indexer argument is
			// a 1-based precursor index.
			PeakList pl = project.PeakLists[sequenceTag.PeakListID, 1];
			
			//return single precursor peaklist
			if (pl.PrecursorCount == 1)
			{
			  return pl;
			}

			//return single precursor selection (only 1 precursor selected)
			if(pl.PrecursorMZRatio == sequenceTag.PrecursorMass)
			{
			  return pl;
			}

			//return precursors which are exact match
			bool found = false;
			int? foundIndex = null;
			// Precursor indices are 1-based here, running from 1 to PrecursorCount inclusive,
			// matching the indexer used to fetch the peak list.
			for (int i = 1; i <= pl.PrecursorCount; i++)
			{
			  // Exact floating-point equality is intended: the tag's precursor mass is compared
			  // against the stored precursor m/z, and the first equal entry wins.
			  if ((pl.MdroPeakList as IPeakList5).Precursors[i].MZRatio == sequenceTag.PrecursorMass)
			  {
				found = true;
				foundIndex = i;
				break;
			  }
			}

			//if exact match not found, find the closest match
			if (!found)
			{
			  // Nearest-precursor fallback. For example, with precursors at 500.2 and 750.4 and a
			  // tag mass of 750.0, the diffs are 250.2 and 0.4, so index 2 is chosen. On a tie the
			  // lower index is kept, because the comparison is strict.
			  double diffCen = double.MaxValue;
			  for (int i = 1; i <= pl.PrecursorCount; i++)
			  {
				double diff = Math.Abs((pl.MdroPeakList as IPeakList5).Precursors[i].MZRatio - sequenceTag.PrecursorMass);
				if (diff < diffCen)
				{
				  diffCen = diff;
				  foundIndex = i;
				}
			  }
			}

			//if nothing found continue, otherwise return pl with found index
			if (!foundIndex.HasValue)
			{
			  continue;
			}
			else
			{
			  return project.PeakLists[sequenceTag.PeakListID, foundIndex.Value];
			}
			
		  }
		  else
		  {
			// With no precursor mass on the tag, the first precursor's peak list is used.
			return project.PeakLists[sequenceTag.PeakListID, 1];
		  }
		}
	  }
	  return null;
	}

	/// <summary>
	/// Processes click events on the ScanViewer
	/// </summary>
	/// <param name="document">current document</param>
	/// <param name="scanViewer">ScanViewer the event happened on</param>
	/// <param name="e">event args for the firing event</param>
	internal static void ScanView_UpdateSequenceTag(this GUIProjectDocument document, ScanViewAxWrapper scanViewer, AxScanViewLib._IScanViewerEvents_ItemLClickEvent e)
	{
	  if (document != null && !document.IsClosed && scanViewer != null && e != null && document.Application.ScanViewManager.GetDocumentForScanViewer(scanViewer) == document)
	  {
		if (document.UpdateSequenceTagHandler != null)
		{
		  // Only clicks on converted or original scan items update the tag. The scan viewer must
		  // also belong to this document.
		  if (e.type == ScanViewLib.HitTypes.HitScanConverted || e.type == ScanViewLib.HitTypes.HitScanOriginal)
		  {
			document.UpdateSequenceTagHandler.Invoke(document, scanViewer, e);
		  }
		}
	  }
	}

	/// <summary>
	/// Asynchronously loads a Search. Called from PeaklistHistoryTree
	/// </summary>
	/// <param name="document">GUIProjectDocument</param>
	/// <param name="node">PurifierSearchResultNode</param>
	internal static async void LoadSearchAsync(this GUIProjectDocument document, PurifierSearchResultNode node)
	{
	  if (document != null)
	  {
		try
		{
		  // The application is disabled for the whole load and re-enabled in finally, so it is
		  // restored even if the load throws.
		  document.Application.SetIsEnabled(false);

		  bool updateQuantitationTable = false;
		  // The quantitation table is refreshed afterwards only if the node's search was the
		  // selected search and was not yet loaded before this call.
		  if (document.Application.SelectedSearch == node.PurifierSearchResult && document.Application.SelectedSearch != null && document.Application.SelectedSearch.Loaded == false)
		  {
			updateQuantitationTable = true;
		  }
		  // The load runs on a thread-pool thread, and execution resumes on the captured context
		  // after the await.
		  await Task.Run(() => document.LoadSearch(node.PurifierSearchResult));

		  if (updateQuantitationTable)
		  {
			if (document.LoadedSearch.Loaded)
			{
			  document.Application.ProteinQuantitationTable.CurrentSearch = document.LoadedSearch;
			}
		  }
		}
		catch (Exception e)
		{
		  PurifierApiEnvironment.LoggingMonitor.LogException(e, Source_e.GUI, PurifierApiEnvironment.IsLogExceptionStackTrace);
		}
		finally
		{
		  document.Application.SetIsEnabled(true);
		  // LoadedSearch is set to the node's search even when the load failed, so it always
		  // reflects the last requested search.
		  if (document.LoadedSearch != node.PurifierSearchResult)
		  {
			document.LoadedSearch = node.PurifierSearchResult;
		  }
		}
	  }
	}
  }// extension class

  /// <summary>
  /// PurifierTreeViewItem extensions
  /// </summary>
  internal static class PurifierTreeViewItemExtensionMethods
  {
	internal static void SetHelpTextString(this PurifierTreeViewItem node, string text)
	{
	  node.SetDynamicFieldValue(QuantitationMethodTree.ItemDynamicFields_e.HelpText.GetFieldName(), text);
	}

	/// <summary>
	/// Sets methods to be run from reflection when row is marked as bool editor
	/// </summary>
	/// <param name="methodName">Method name that will be called when Set() is called</param>
	/// <param name="sourceObject">Object contain the method which will be called</param>
	internal static void SetSetMethodString(this PurifierTreeViewItem node, string methodName, object sourceObject)
	{
	  node.SetDynamicFieldValue(QuantitationMethodTree.ItemDynamicFields_e.SetValueField.GetFieldName(), methodName);
	  node.SetDynamicFieldValue(QuantitationMethodTree.ItemDynamicFields_e.SourceObject.GetFieldName(), sourceObject);
	}
	
	/// <summary>
	/// Sets the actions which this node supports
	/// </summary>
	/// <param name="node">PurifierTreeViewItem</param>
	/// <param name="actions">The actions to set for this node</param>
	internal static void SetQuantTreeNodeActions(this PurifierTreeViewItem node, params QuantitationMethodTree.ItemActions_e[] actions)
	{
	  // Actions are stored as a bitwise OR of their flag values. For example, flags 1 and 4 are
	  // stored as 5. Passing no actions leaves any existing stored value unchanged.
	  if (node != null && actions.Length > 0)
	  {
		uint sActions = 0;
		foreach (QuantitationMethodTree.ItemActions_e action in actions)
		{
		  sActions |= (uint)(int)action;
		}
		node.SetDynamicFieldValue(QuantitationMethodTree.ItemDynamicFields_e.ItemAction.GetFieldName(), sActions);
	  }
	}
	
	/// <summary>
	/// Returns whether the supplied action is supported for PurifierTreeViewItem
	/// </summary>
	/// <param name="node">PurifierTreeViewItem</param>
	/// <param name="action">ItemActions_e to check if contained in DynamicFields</param>
	/// <returns></returns>
	internal static bool IsQuantTreeNodeActionSet(this PurifierTreeViewItem node, QuantitationMethodTree.ItemActions_e action)
	{
	  if (node != null)
	  {
		uint sActions = 0;
		if (node.GetDynamicFieldValue(QuantitationMethodTree.ItemDynamicFields_e.ItemAction.GetFieldName(), ref sActions))
		{
		  // The check is true if any bit of action is set in the stored mask. A node with no
		  // stored mask reports false.
		  return (sActions & (uint)action) != 0;
		}
	  }
	  return false;
	}
  }

  /// <summary>
  /// FileTypes_e extensions
  /// </summary>
  internal static class FileTypes_eExtensionMethods
  {
	/// <summary>
	/// File types that have no reader format mapping return null.
	/// </summary>
	internal static mdroDataSourceFormat_e? GetMdroFormat(this FileType_e fileType)
	{
	  switch (fileType)
	  {
		case FileType_e.Analyst:
		  return mdroDataSourceFormat_e.mdroDataSourceFormatAnalyst;
		case FileType_e.BrukerTrap:
		  return mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTrap;
		case FileType_e.Masslynx:
		  return mdroDataSourceFormat_e.mdroDataSourceFormatMasslynx;
		case FileType_e.XCalibur:
		  return mdroDataSourceFormat_e.mdroDataSourceFormatXcalibur;
		case FileType_e.DataExplorer:
		  return mdroDataSourceFormat_e.mdroDataSourceFormatVoyager;
		case FileType_e.AgilentTrap:
		  return mdroDataSourceFormat_e.mdroDataSourceFormatAgilentTrap;
		case FileType_e.BrukerTof:
		  return mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTof;
		case FileType_e.Text:
		  return mdroDataSourceFormat_e.mdroDataSourceFormatText;
		case FileType_e.Kratos:
		  return mdroDataSourceFormat_e.mdroDataSourceFormatKratos;
		case FileType_e.LCMSSolution:
		  return mdroDataSourceFormat_e.mdroDataSourceFormatLCMSSolution;
		case FileType_e.MzXML:
		  return mdroDataSourceFormat_e.mdroDataSourceFormatMzXML;
		case FileType_e.BrukerBaf:
		  return mdroDataSourceFormat_e.mdroDataSourceFormatBrukerBAF;
		case FileType_e.AgilentQtof:
		  return mdroDataSourceFormat_e.mdroDataSourceFormatAgilentQTof;
		case FileType_e.MzML:
		  return mdroDataSourceFormat_e.mdroDataSourceFormatMzML;
		case FileType_e.MasslynxMSE:
		  return mdroDataSourceFormat_e.mdroDataSourceFormatMasslynxMSE;
		case FileType_e.BrukerTIMS:
		  return mdroDataSourceFormat_e.mdroDataSourceFormatBrukerTIMS;
	  }
	  return null;
	}
  }
}
