/*
 * Handles the main window's commands for submitting Mascot searches and for MS1 quantitation, and
 * sets up the Tools menu. Most commands have a CanExecute handler that decides whether the command
 * is available and an Executed handler that does the work, and both set e.Handled so that later
 * bindings do not run. A search starts by resolving a peak list, sequence tag or de novo solution
 * from the explorer tree selection. It then builds MGF queries, shows SubmitMascotSearchDlg
 * modally and, when the user confirms, passes the dialog's SearchOptions to MascotSearchManager.
 * Quantitation and export commands hand the work to ActiveProjectDocument once the loaded search
 * meets their conditions. Independent multifile project sessions disable the search commands or
 * refuse them with a warning.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Bars;
using quasanix.msparser;
using quasanix.msquantlib;
using quasanix.purifier_api;
using quasanix.purifier_api.denovo;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.sequencetags;
using quasanix.purifier_api.Utils;
using quasanix.purifier;
using quasanix.purifier.gui;
using quasanix.purifier.gui.Dialogs;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Menus;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Utilities;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui
{
	public partial class PurifierMainWindow : Window, IDisposable, IPurifierGUIApplication
	{
		#region Public methods

		/// <summary>
		/// Searches the peak list shown in the peak list table if there is one. Otherwise it
		/// searches the first selected explorer tree node, but only when that node is a peak list
		/// node. If neither is available, nothing is submitted.
		/// </summary>
		internal void MascotSearchCurrentPeakListCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (!e.Handled)
			{
				// Marking the event handled before doing the work stops the routed command from
				// also reaching other bindings.
				e.Handled = true;

				if (this.peakListTable_.PeakListTreeNode != null)
				{
					this.MascotSearchSinglePeakList(peakListTable_.PeakListTreeNode);
				}
				else if (this.ExplorerTreesManager.PeakListsTree.SelectedNodes != null && this.ExplorerTreesManager.PeakListsTree.SelectedNodes.Count > 0 && this.ExplorerTreesManager.PeakListsTree.SelectedNodes[0] is PeakListTreePeakListNode)
				{
					this.MascotSearchSinglePeakList(this.ExplorerTreesManager.PeakListsTree.SelectedNodes[0] as PeakListTreePeakListNode);
				}
			}
		}

		/// <summary>
		/// Keeps the same order as the Executed handler: the command is enabled for a non-empty
		/// peak list in a visible table, and failing that for a first selected tree node that is a
		/// peak list node. Viewer mode disables it in both cases.
		/// </summary>
		internal void CommandBinding_CanExecuteMascotSearchCurrentPeakList(object sender, CanExecuteRoutedEventArgs e)
		{
			// An invalid window disables the command even if another handler has already marked
			// the event handled.
			if (!this.IsValid)
			{
				e.Handled = true;
				e.CanExecute = false;
				return;
			}

			if (!e.Handled)
			{
				try
				{
					e.Handled = true;

					// Disable when user is in a managed project session
					if (this.ActiveProjectManager != null && this.ActiveProjectManager.IsIndependentMultifile)
					{
						e.CanExecute = false;
						return;
					}
					e.CanExecute = (!PurifierApiEnvironment.IsViewerMode &&
									this.peakListTable_.IsVisible &&
									this.peakListTable_.PeakList != null &&
									this.peakListTable_.PeakList.Count > 0 &&

									// Disable when user is in a managed project session
									!this.peakListTable_.CurrentProjectDocument.ProjectManager.IsIndependentMultifile);

					// Falls back to the tree selection, which the Executed handler also uses when
					// the table has no peak list node.
					if (!e.CanExecute)
					{
						e.CanExecute = (!PurifierApiEnvironment.IsViewerMode &&
										this.ExplorerTreesManager.PeakListsTree.SelectedNodes != null &&
										this.ExplorerTreesManager.PeakListsTree.SelectedNodes.Count > 0 &&
										this.ExplorerTreesManager.PeakListsTree.SelectedNodes[0] is PeakListTreePeakListNode);
					}
				}
				catch
				{
					// Exceptions from the checks are discarded, so CanExecute keeps whatever value
					// it was last given.
					;
				}
			}
		}

		/// <summary>
		/// When the window is invalid, setting Handled here also skips the block below, so
		/// CanExecute stays false.
		/// </summary>
		internal void CommandBinding_CanExecuteMascotSearchAllTags(object sender, CanExecuteRoutedEventArgs e)
		{
			if (!IsValid)
			{
				e.Handled = true;
				e.CanExecute = false;
			}

			if (!e.Handled)
			{
				try
				{
					e.Handled = true;
					e.CanExecute = CanExecuteMascotSearchAllTags();
				}
				catch
				{
					;
				}
			}
		}

		/// <summary>
		/// Enabled only outside viewer mode, with a valid window and an active project manager that
		/// is not an independent multifile session. The active document must also hold de novo
		/// solutions or sequence tags.
		/// </summary>
		internal bool CanExecuteMascotSearchAllTags()
		{
			if (PurifierGUISettings.IsViewerMode || !IsValid)
			{
				return false;
			}

			if (ActiveProjectManager == null)
				return false;

			if (ActiveProjectManager != null && ActiveProjectManager.IsIndependentMultifile)
				return false;

			return ActiveProjectDocument.HasDenovoSolutions || ActiveProjectDocument.HasSequenceTags;
		}

		/// <summary>
		/// Uses the first selected node of the peak lists tree, or the focused node when nothing is
		/// selected. A node that provides sequence tags is checked first, so it takes precedence
		/// over the de novo branch if it implements both interfaces. Yield wraps the single
		/// provider into the sequence the submit overloads expect.
		/// </summary>
		internal void SearchCurrentTagCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (!e.Handled)
			{
				e.Handled = true;

				IPurifierTreeNode node = null;

				if (ExplorerTreesManager.PeakListsTree.SelectedNodes != null &&
					ExplorerTreesManager.PeakListsTree.SelectedNodes.Count > 0)
				{
					node = ExplorerTreesManager.PeakListsTree.SelectedNodes[0];
				}
				else if (ExplorerTreesManager.PeakListsTree.FocusedTreeNode != null)
				{
					node = ExplorerTreesManager.PeakListsTree.FocusedTreeNode;
				}

				if (node != null)
				{
					if (node is ISequenceTagProvider)
					{
						SubmitSequenceTagSearch((node as ISequenceTagProvider).Yield());
					}
					else if (node is IDeNovoSolutionProvider)
					{
						SubmitDenovoTagSearch((node as IDeNovoSolutionProvider).Yield());
					}
				}
			}
		}

		internal void CommandBinding_CanExecuteSearchCurrentTag(object sender, CanExecuteRoutedEventArgs e)
		{
			if (!e.Handled)
			{
				try
				{
					e.Handled = true;
					e.CanExecute = CanExecuteSearchCurrentTag();
				}
				catch
				{
					;
				}
			}
		}

		/// <summary>
		/// Picks the node the same way as SearchCurrentTagCommand_Executed, so availability matches
		/// what the command would submit. A sequence tag node needs a non-blank MGF query. A de
		/// novo node needs a solution with at least one tag.
		/// </summary>
		internal bool CanExecuteSearchCurrentTag()
		{
			if (!IsValid)
				return false;

			if (ActiveProjectManager == null || ActiveProjectManager.IsIndependentMultifile)
				return false;

			if (PurifierApiEnvironment.IsViewerMode)
				return false;

			IPurifierTreeNode node = null;

			if (ExplorerTreesManager.PeakListsTree.SelectedNodes != null &&
				ExplorerTreesManager.PeakListsTree.SelectedNodes.Count > 0)
			{
				node = ExplorerTreesManager.PeakListsTree.SelectedNodes[0];
			}
			else if (ExplorerTreesManager.PeakListsTree.FocusedTreeNode != null)
			{
				node = ExplorerTreesManager.PeakListsTree.FocusedTreeNode;
			}

			if (node != null)
			{
				if (node is ISequenceTagProvider)
				{
					return ((node as ISequenceTagProvider).ToMGFQuery()).IsNullOrWhiteSpace() == false;
				}
				else if (node is IDeNovoSolutionProvider)
				{
					return (node as IDeNovoSolutionProvider).DeNovoSolution.GetAllTags() != null &&
						(node as IDeNovoSolutionProvider).DeNovoSolution.GetAllTags().Count() > 0;
				}
			}

			return false;
		}

		/// <summary>
		/// Resolves one peak list and submits all of its tags as a single query to the active
		/// document. If the last selected node is a peak list source, sequence tag provider or de
		/// novo provider, that node supplies the peak list directly. Otherwise the ancestors of the
		/// node are searched.
		/// </summary>
		internal void PeaklistSearchAllTagsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (!PurifierApiEnvironment.IsViewerMode)
			{
				if (!e.Handled && ActiveProjectDocument != null)
				{
					e.Handled = true;

					PeakList pl = null;

					if (ActiveProjectDocument.LastSelectedTreeNode is IPeakListSource)
					{
						pl = (ActiveProjectDocument.LastSelectedTreeNode as IPeakListSource).ToPeakList();
					}
					else if (ActiveProjectDocument.LastSelectedTreeNode is ISequenceTagProvider)
					{
						pl = (ActiveProjectDocument.LastSelectedTreeNode as ISequenceTagProvider).ToPeakList();
					}
					else if (ActiveProjectDocument.LastSelectedTreeNode is IDeNovoSolutionProvider)
					{
						pl = (ActiveProjectDocument.LastSelectedTreeNode as IDeNovoSolutionProvider).SolutionPeakList;
					}
					else
					{
						// Two passes: the first starts at the last selected node's parent, and the
						// second starts at the focused tree node itself. For example, if the first
						// pass climbs to the root without finding a peak list, the focused node
						// and its ancestors are tried next.
						for (var i = 0; i < 2; i++)
						{
							IPurifierTreeNode ele;

							if (i == 0)
								ele = ActiveProjectDocument.LastSelectedTreeNode.ParentNode;
							else
								ele = ExplorerTreesManager.PeakListsTree.FocusedTreeNode;

							// Stops at the first ancestor that yields a peak list. Stepping to the
							// parent after a match is harmless because the loop condition checks
							// pl first.
							while (ele != null && pl == null)
							{
								if (ele is IPeakListSource)
								{
									pl = (ele as IPeakListSource).ToPeakList();
								}
								else if (ele is PeakListTreePeakListNode)
								{
									pl = (ele as PeakListTreePeakListNode).PeakList;
								}

								ele = ele.ParentNode;
							}

							if (pl != null)
								break;
						}
					}

					// If no peak list was found in either pass, the command does nothing.
					if (pl != null)
						SubmitSequenceTagSearch(pl.GetAllTags().Yield(), ActiveProjectDocument);
				}
			}
		}

		internal void CommandBinding_CanExecutePeaklistSearchAllTags(object sender, CanExecuteRoutedEventArgs e)
		{
			if (!e.Handled)
			{
				try
				{
					e.Handled = true;
					e.CanExecute = CanExecutePeaklistSearchAllTags();
				}
				catch
				{
					;
				}
			}
		}

		/// <summary>
		/// Resolves the peak list exactly as PeaklistSearchAllTagsCommand_Executed does. It then
		/// enables the command only if the list has something searchable: a sequence tag whose MGF
		/// query is not blank, or a de novo solution with at least one tag. Exceptions are reported
		/// and logged, and the method then returns false.
		/// </summary>
		internal bool CanExecutePeaklistSearchAllTags()
		{
			try
			{
				if (!IsValid)
					return false;

				if (PurifierGUISettings.IsViewerMode)
					return false;

				if (ActiveProjectManager != null)
				{
					if (ActiveProjectManager.IsIndependentMultifile)
						return false;

					// With no last selected node, nothing is resolved and the method falls through
					// to false.
					if (ActiveProjectDocument.LastSelectedTreeNode != null)
					{
						PeakList pl = null;

						if (ActiveProjectDocument.LastSelectedTreeNode is IPeakListSource)
						{
							pl = (ActiveProjectDocument.LastSelectedTreeNode as IPeakListSource).ToPeakList();
						}
						else if (ActiveProjectDocument.LastSelectedTreeNode is ISequenceTagProvider)
						{
							pl = (ActiveProjectDocument.LastSelectedTreeNode as ISequenceTagProvider).ToPeakList();
						}
						else if (ActiveProjectDocument.LastSelectedTreeNode is IDeNovoSolutionProvider)
						{
							pl = (ActiveProjectDocument.LastSelectedTreeNode as IDeNovoSolutionProvider).SolutionPeakList;
						}
						else
						{
							for (var i = 0; i < 2; i++)
							{
								IPurifierTreeNode ele;

								if (i == 0)
									ele = ActiveProjectDocument.LastSelectedTreeNode.ParentNode;
								else
									ele = ExplorerTreesManager.PeakListsTree.FocusedTreeNode;

								while (ele != null && pl == null)
								{
									if (ele is IPeakListSource)
									{
										pl = (ele as IPeakListSource).ToPeakList();
									}
									else if (ele is PeakListTreePeakListNode)
									{
										pl = (ele as PeakListTreePeakListNode).PeakList;
									}

									ele = ele.ParentNode;
								}

								if (pl != null)
									break;
							}
						}

						if (pl != null)
						{
							// Returns true at the first sequence tag that produces a non-blank
							// query, so the remaining tags are not examined.
							if (pl.GetProject().HasSequenceTags)
							{
								var tags = pl.GetProject().SequenceTags.GetPeakListSequenceTags(pl);

								if (tags != null && tags.Count > 0)
								{
									foreach (var i in tags)
									{
										if (!i.GenerateMGFSequenceTagQuery(pl).IsNullOrWhiteSpace())
										{
											return true;
										}
									}
								}
							}

							if (pl.GetProject().HasDenovoSearchResults)
							{
								// De novo solutions are looked up by the peak list's index
								// together with its precursor m/z ratio.
								var solutions = pl.GetProject().DenovoSearch.DeNovoResults.GetSolutionsForPeakList(pl.Index, pl.PrecursorMZRatio);

								if (solutions != null && solutions.Count() > 0)
								{
									foreach (var i in solutions)
									{
										if (i.GetAllTags() != null && i.GetAllTags().Count() > 0)
										{
											return true;
										}
									}
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Passes the exception both to ReportException and to the logging monitor. The
				// stack trace is included only when the environment setting asks for it.
				ReportException(ex, ms_loggingmonitor.Source_e.Purifier);

				LoggingMonitor.LogException(ex,
											ms_loggingmonitor.Source_e.Purifier,
											PurifierApiEnvironment.IsLogExceptionStackTrace
										);
			}

			return false;
		}
		#endregion Public methods

		#region Private methods

		/// <summary>
		/// Opens the search form in MIS mode for MS/MS peak lists and in PMF mode otherwise. The
		/// caption combines the title of the project's first source with the peak list title. A
		/// null node does nothing.
		/// </summary>
		internal void MascotSearchSinglePeakList(PeakListTreePeakListNode peakListNode)
		{
			if (peakListNode != null)
			{
				PeakList peakList = peakListNode.PeakList;

				Dictionary<string, string> searchOptions = null;
				string caption = string.Format(CultureInfo.CurrentCulture, Purifier.IDS_COM_SINGLE_PEAKLIST, peakList.GetProject().Sources.First().Title, peakList.Title);

				SubmitMascotSearchDlg submitDlg = new SubmitMascotSearchDlg(this, peakList.MdroPeakList.IsMSMS() ? SubmitMascotSearchDlg.SearchFormType_e.MIS : SubmitMascotSearchDlg.SearchFormType_e.PMF, caption);
				bool? result = submitDlg.DoShowDialog(false);

				submitDlg.Owner = this;

				// A dialog result that is null or false cancels the search.
				if (result.HasValue && result.Value)
				{
					// Issue a warning if the search form contains ion mobility as it currently renders incorrectly for non-ion mobility results
					if (submitDlg.SearchOptions.ContainsKey(SearchMimeNames_e.QUANTITATION.ToString()))
					{
						// The as-cast gives null when the format options do not implement this
						// interface, and that null is passed on to the warning check.
						var o = ActiveProjectDocument.PeakListFormatOptions as mdroapi.IPeakListFormatOptions7;

						// A false result from the ion mobility warning aborts the search, so
						// nothing is dumped or submitted.
						if (MDROExtensionMethods.DisplayIonMobilitySearchWarning(ActiveProjectDocument.DataSourceFormat, o, submitDlg.SearchOptions[SearchMimeNames_e.QUANTITATION.ToString()], ActiveProjectDocument.ProjectManager.MascotServer) == false)
							return;
					}
					
					searchOptions = submitDlg.SearchOptions;
					// Settings are dumped before submission, so they are recorded even if
					// submission then fails.
					this.DumpSearchSettings(searchOptions);
					MascotSearchManager.SubmitPeakList(searchOptions, peakListNode);
				}
			}
		}

		/// <summary>
		/// All providers are treated as belonging to the first one's project document. That
		/// document is used both for the multifile check and as the submission target. Each
		/// provider becomes an MGF tag query built against its own peak list.
		/// </summary>
		internal void SubmitSequenceTagSearch(IEnumerable<ISequenceTagProvider> tags)
		{
			// A null or empty sequence does nothing; Count() enumerates the whole sequence to
			// decide this.
			if (tags != null && tags.Count() > 0)
			{
				if (tags.First().GetProjectDocument().ProjectManager.IsIndependentMultifile)
				{
					DisplayWarningMessage(ErrorMessagesGUI.IDS_IMP_NOT_SUPPORTED);

					return;
				}

				SubmitMascotSearchDlg submitDlg = new SubmitMascotSearchDlg(this, tags.Select(t => t.ToSequenceTag().ToMGFTagQuery(t.ToPeakList())), null);

				bool? result = null;

				submitDlg.Owner = this.ApplicationMainWindow;

				// The dialog is shown while an ApplicationBusyLock is held, and the using block
				// releases the lock once the dialog closes.
				using (new ApplicationBusyLock())
				{
					result = submitDlg.DoShowDialog(false);
				}

				if (result.HasValue && result.Value)
				{
					var searchOptions = submitDlg.SearchOptions;
					MascotSearchManager.SubmitSequenceQuery(searchOptions, tags.First().GetProjectDocument());
				}
			}
		}

		/// <summary>
		/// Mirrors the sequence tag overload for de novo solutions. Each solution's query is built
		/// from its own solution peak list, the first solution's document is the target, and the
		/// dialog is shown with true instead of false.
		/// </summary>
		internal void SubmitDenovoTagSearch(IEnumerable<IDeNovoSolutionProvider> solutions)
		{
			if (solutions != null && solutions.Count() > 0)
			{
				if (solutions.First().Document.ProjectManager.IsIndependentMultifile)
				{
					DisplayWarningMessage(ErrorMessagesGUI.IDS_IMP_NOT_SUPPORTED);

					return;
				}

				SubmitMascotSearchDlg submitDlg = new SubmitMascotSearchDlg(this, solutions.Select(s => s.DeNovoSolution.ToMGFTagQuery(s.SolutionPeakList)), null);

				bool? result = null;

				submitDlg.Owner = this.ApplicationMainWindow;

				using (new ApplicationBusyLock())
				{
					result = submitDlg.DoShowDialog(true);
				}

				if (result.HasValue && result.Value)
				{
					var searchOptions = submitDlg.SearchOptions;
					MascotSearchManager.SubmitSequenceQuery(searchOptions, solutions.First().Document);
				}
			}
		}

		/// <summary>
		/// Takes ready-made queries and an explicit owner document. owner must not be null, because
		/// its ProjectManager is read first. The multifile warning appears only when there is at
		/// least one query.
		/// </summary>
		internal void SubmitSequenceTagSearch(IEnumerable<MGFSequenceTagsQuery> tags, GUIProjectDocument owner)
		{
			if (owner.ProjectManager.IsIndependentMultifile)
			{
				if (tags != null && tags.Count() > 0)
				{
					DisplayWarningMessage(ErrorMessagesGUI.IDS_IMP_NOT_SUPPORTED);

					return;
				}
			}

			SubmitMascotSearchDlg submitDlg = new SubmitMascotSearchDlg(this, tags, null);
			bool? result = null;

			submitDlg.Owner = this.ApplicationMainWindow;

			using (new ApplicationBusyLock())
			{
				result = submitDlg.DoShowDialog(true);
			}

			if (result.HasValue && result.Value)
			{
				var searchOptions = submitDlg.SearchOptions;
				MascotSearchManager.SubmitSequenceQuery(searchOptions, owner);
			}
		}

		/// <summary>
		/// No Handled check is made here. On OK, MS1 quantitation runs only if the dialog reports a
		/// selected range; if GetSelectedRange returns false, nothing happens.
		/// </summary>
		internal void QuantitateCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			QuantitateDlg quantitateDlg = new QuantitateDlg(this.ActiveProjectManager.LoadedSearch);
			quantitateDlg.Owner = this;

			bool? result = quantitateDlg.BusyShowDialog();
			PurifierNumberRanges selectedRange;

			if (result == true)
				if (quantitateDlg.GetSelectedRange(out selectedRange))
					ActiveProjectDocument.DoMS1Quantitation(selectedRange);
		}

		/// <summary>
		/// Enabled only when the quantitation toolbox is available and the loaded search is loaded
		/// with an MS1 quantitation method. Replicate methods are then further restricted by
		/// project type.
		/// </summary>
		internal void CommandBinding_CanExecuteQuantitate(object sender, CanExecuteRoutedEventArgs e)
		{
			if (!e.Handled)
			{
				try
				{
					e.Handled = true;
					e.CanExecute = ActiveProjectDocument != null && ActiveProjectDocument.ProjectManager.LoadedSearch != null && ActiveProjectDocument.ProjectManager.LoadedSearch.Loaded && (
							ActiveProjectDocument.ProjectManager.LoadedSearch.QuantitationMethod != null &&
							ActiveProjectDocument.ProjectManager.LoadedSearch.QuantitationMethod.IsMS1QuantMethod()
						) && PurifierApiEnvironment.IsQuantitationToolbox;

					if (e.CanExecute)
					{
						// This runs only after the first test passed, so QuantitationMethod is
						// known to be non-null here.
						if (ActiveProjectDocument.LoadedSearch.QuantitationMethod.IsReplicate())
						{
							// Subsets cannot have replicate data
							if (ActiveProjectDocument.ProjectManager.ProjectType == QuantlibProject.PRJ_TYPE.SUBSET ||
								ActiveProjectDocument.ProjectManager.ProjectType == QuantlibProject.PRJ_TYPE.PROJECT)
							{
								e.CanExecute = false;
							}
						}
					}
				}
				catch
				{
					;
				}
			}
		}

		/// <summary>
		/// Results are deleted only if the user answers OK to the confirmation question.
		/// </summary>
		internal void DeleteQuantitationResultsCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (!e.Handled)
			{
				e.Handled = true;
				if (ActiveProjectDocument.QuestionDeleteQuantitation() == MessageBoxResult.OK)
				{
					ActiveProjectDocument.DeleteQuantitationResults();
				}
			}
		}

		/// <summary>
		/// Enabled when the quantitation toolbox is present and the loaded search has an MS1
		/// method. Its quantitation results must exist and not be flagged for deletion.
		/// </summary>
		internal void CommandBinding_CanExecuteDeleteQuantitationResults(object sender, CanExecuteRoutedEventArgs e)
		{
			if (!e.Handled)
			{
				try
				{
					e.Handled = true;

					if (PurifierApiEnvironment.IsQuantitationToolbox)
					{
						if (ActiveProjectDocument != null && ActiveProjectManager.LoadedSearch != null && ActiveProjectManager.LoadedSearch.QuantitationResults != null
							&& (ActiveProjectManager.LoadedSearch.QuantitationMethod != null && ActiveProjectManager.LoadedSearch.QuantitationMethod.IsMS1QuantMethod())
							&& !ActiveProjectManager.LoadedSearch.QuantitationResults.IsDelete)
						{
							e.CanExecute = true;
						}
						else
						{
							e.CanExecute = false;
						}
					}
					else
					{
						e.CanExecute = false;
					}
				}
				catch
				{
					;
				}
			}
		}

		/// <summary>
		/// Quantitates the full protein hit range of the loaded search without showing a dialog,
		/// unlike QuantitateCommand_Executed.
		/// </summary>
		internal void QuantitateAllCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (!e.Handled)
			{
				e.Handled = true;

				ActiveProjectDocument.DoMS1Quantitation(ActiveProjectManager.LoadedSearch.GetProteinHitRange());
			}
		}

		/// <summary>
		/// Unlike the delete command, this needs no toolbox or method check. The results only have
		/// to be loaded and not flagged for deletion.
		/// </summary>
		internal void CommandBinding_CanExecuteExportQuantXML(object sender, CanExecuteRoutedEventArgs e)
		{
			if (!e.Handled)
			{
				try
				{
					e.Handled = true;
					if (ActiveProjectDocument != null && ActiveProjectManager.LoadedSearch != null && ActiveProjectManager.LoadedSearch.QuantitationResults != null
							&& ActiveProjectManager.LoadedSearch.QuantitationResults.Loaded
							&& !ActiveProjectManager.LoadedSearch.QuantitationResults.IsDelete)
					{
						e.CanExecute = true;
					}
					else
					{
						e.CanExecute = false;
					}
				}
				catch
				{
					;
				}
			}
		}

		/// <summary>
		/// Uses the same conditions as the quantitation XML export, so both exports become
		/// available together.
		/// </summary>
		internal void CommandBinding_CanExecuteExportStatisticsReport(object sender, CanExecuteRoutedEventArgs e)
		{
			if (!e.Handled)
			{
				try
				{
					e.Handled = true;
					if (ActiveProjectDocument != null && ActiveProjectManager.LoadedSearch != null && ActiveProjectManager.LoadedSearch.QuantitationResults != null
							&& ActiveProjectManager.LoadedSearch.QuantitationResults.Loaded
							&& !ActiveProjectManager.LoadedSearch.QuantitationResults.IsDelete)
					{
						e.CanExecute = true;
					}
					else
					{
						e.CanExecute = false;
					}
				}
				catch
				{
					;
				}
			}
		}

		/// <summary>
		/// Passing false asks for the abbreviated export; ExportCompleteXMLCommand_Executed passes
		/// true.
		/// </summary>
		internal void ExportAbbreviatedXMLCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (!e.Handled)
			{
				e.Handled = true;
				if (ActiveProjectDocument != null)
				{
					ActiveProjectDocument.ExportQuantitationXML(false);
				}
			}
		}

		internal void ExportCompleteXMLCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (!e.Handled)
			{
				e.Handled = true;
				if (ActiveProjectDocument != null)
				{
					ActiveProjectDocument.ExportQuantitationXML(true);
				}
			}
		}

		internal void ExportStatisticsReportCommand_Executed(object sender, ExecutedRoutedEventArgs e)
		{
			if (!e.Handled)
			{
				e.Handled = true;
				if (ActiveProjectDocument != null)
				{
					ActiveProjectDocument.ExportStatsReport();
				}
			}
		}

		/// <summary>
		/// Assigns header text from MenuHelper to each Tools menu item, and glyphs to some of them.
		/// It also builds the cache clearing tooltip from the configured caching period.
		/// </summary>
		private void setupToolsMenu()
		{
			this.dxMenuTools_.Content = MenuHelper.ToolsHeader;

			// Dataset information...
			this.dxMenuDatasetInfo_.Content = MenuHelper.DatasetInfoHeader;

			// Preferences...
			this.dxMenuPreferences_.Content = MenuHelper.PreferencesHeader;
			this.dxMenuPreferences_.Glyph = Standard16Images.GetWpfImage(9, Magenta).Source;
			this.dxMenuPreferences_.LargeGlyph = Standard24Images.GetWpfImage(9, Magenta).Source;

			// Log
			this.dxMenuLog_.Content = MenuHelper.LogMenuHeader;
			this.dxMenuClearLogWindow_.Content = MenuHelper.ClearLogWindowHeader;
			this.dxMenuOpenLogFile_.Content = MenuHelper.OpenLogFileHeader;
			this.dxMenuDeleteLogFile_.Content = MenuHelper.DeleteLogFileHeader;
			this.dxMenuLoggingPreferences_.Content = MenuHelper.PreferencesHeader;

			// External Servers
			this.dxMenuExternalServers_.Content = MenuHelper.ExternalServersHeader;

			// Caches
			this.dxMenuClearCaches_.Content = MenuHelper.ClearCachesHeader;
			// 30 is passed to GetIntValue and is also used whenever the stored value is below 1.
			// For example, a stored 0 gives a tooltip formatted with 30, so the tooltip never
			// shows a non-positive number of days.
			int cachingDays = PurifierSettings.GetDefaultSettings().GetIntValue(PurifierSettings.SettingsNames_e.FilesCachingDaysAmounts, 30);

			if (cachingDays < 1)
				cachingDays = 30;

			this.dxMenuClearCaches_.ToolTip = string.Format(Purifier.IDS_TT_CLEAN_CACHES, cachingDays);

			// Format options...
			this.dxMenuFormatOptions_.Content = MenuHelper.FormatOptionsHeader;
			this.dxMenuFormatOptions_.Glyph = Tree16Images.GetWpfImage(16, System.Drawing.Color.FromKnownColor(System.Drawing.KnownColor.White)).Source;

			// Reporting options...
			this.dxMenuReportingOptions_.Content = MenuHelper.ReportingOptionsHeader;
		}
		#endregion Private methods
	}
}
