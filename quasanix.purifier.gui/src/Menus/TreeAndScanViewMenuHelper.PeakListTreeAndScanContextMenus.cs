/*
 * Builds WPF context menus for the peak list tree, the multi-TIC view, calculator digest and
 * fragmentation nodes, and the protein, peptide and de novo scan panes. Each setup method appends
 * MenuItems to the ContextMenu it is given. Each item carries its target in CommandParameter,
 * either the node itself or a Tuple bundling the node or pane with an index or series, and routes
 * Click, Checked or Unchecked to handlers on this class or on the main window. Enabled state
 * mostly follows viewer mode, independent multifile projects and whether the needed data exists,
 * and Mascot and de novo icons switch to the disabled image to match. The peptide and de novo scan
 * pane menus share the same ion series helper.
 */
using quasanix.purifier.gui.ScanView;
using quasanix.purifier.gui.Trees;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier.gui.Lib;
using AxScanViewLib;
using quasanix.purifier.gui.resources;
using System.Windows.Controls;
using System;
using quasanix.purifier_api;
using System.Collections.Generic;
using quasanix.purifier_api.Protein;
using quasanix.purifier_api.Peptide;
using quasanix.purifier_api.Fragment;
using quasanix.purifier_api.Utils;
using quasanix.purifier.gui.settings;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Digest;
using quasanix.purifier_api.distillerdata;
using mdroapi;
using System.Windows.Data;
using System.Windows;
namespace quasanix.purifier.gui.Menus
{
	using PurifierApiExtensionMethods;

	public static partial class TreeAndScanViewMenuHelper
	{
		/// <summary>
		/// Chooses menu items from the runtime type of tree.HitNode. The tests form one if/else
		/// chain, so only the first branch whose type test matches adds items. A node type that
		/// matches no branch leaves the menu unchanged.
		/// </summary>
		static void setupPeakListTreeMenu(ContextMenu menu, IPurifierTree tree)
		{
			// With nothing under the pointer, no items are added and the menu stays as the caller
			// built it.
			if (tree.HitNode == null) {
				return;
			}
			// The main window supplies the Save As headers, the image lists, the Magenta colour
			// passed to the image lookups and the save click handlers used below.
			PurifierMainWindow app = menu.FindParentWindow();
			IPurifierTreeNode node = tree.HitNode;
			if (node is PeakListTreeProjectManagerNode) {
				setupProjectNodeMenu(menu, tree);
			} else if (node is PeakListTreePeakListNode) {
				PeakListTreePeakListNode peakListNode = node as PeakListTreePeakListNode;
				// First create the Save as menu
				MenuItem saveAsMenu = new MenuItem();
				saveAsMenu.Header = Purifier.IDS_SAVE_AS;
				MenuItem saveComprehensiveMenuItem = new MenuItem();
				saveComprehensiveMenuItem.Header = app.MenuHelper.SaveComprehensiveHeader;
				saveComprehensiveMenuItem.CommandParameter = node;
				saveComprehensiveMenuItem.Click += new RoutedEventHandler (app.SavePeakListComprehensive__Click);

				saveAsMenu.Items.Add (saveComprehensiveMenuItem);
				MenuItem saveMgfMenuItem = new MenuItem();
				saveMgfMenuItem.Header = app.MenuHelper.SaveMGFHeader;
				saveMgfMenuItem.CommandParameter = node;
				saveMgfMenuItem.Click += new RoutedEventHandler (app.SavePeakListMGF__Click);

				saveAsMenu.Items.Add (saveMgfMenuItem);
				MenuItem saveDtaMenuItem = new MenuItem();
				saveDtaMenuItem.Header = app.MenuHelper.SaveDTAHeader;
				saveDtaMenuItem.CommandParameter = node;
				saveDtaMenuItem.Click += new RoutedEventHandler (app.SavePeakListDTA__Click);

				saveAsMenu.Items.Add (saveDtaMenuItem);
				MenuItem saveMzDataMenuItem = new MenuItem();
				saveMzDataMenuItem.Header = app.MenuHelper.SaveMzDataHeader;
				saveMzDataMenuItem.CommandParameter = node;
				saveMzDataMenuItem.Click += new RoutedEventHandler (app.SavePeakListMzData__Click);

				saveAsMenu.Items.Add (saveMzDataMenuItem);
				menu.Items.Add (saveAsMenu);
				menu.Items.Add (new Separator ());

				// Then mascot search
				MenuItem mascotSearchMenuItem = new MenuItem();
				mascotSearchMenuItem.Header = Purifier.IDS_MASCOT_SEARCH;
				// Mascot search is disabled in viewer mode and for independent multifile projects.
				// The icon below is picked from the same IsEnabled value, so the enabled and
				// disabled images always agree with the item.
				mascotSearchMenuItem.IsEnabled = !PurifierGUISettings.IsViewerMode && !peakListNode.ProjectManager.IsIndependentMultifile;
				mascotSearchMenuItem.Icon = mascotSearchMenuItem.IsEnabled ?
					app.Peak16Images.GetWpfImage ((int)Peaks16.Mascot, app.Magenta) :
					app.Peak16Images.GetDisabledWpfImage ((int)Peaks16.Mascot, app.Magenta);
				// tree.HitNode is the same object as node here, so the search handler receives the
				// peak list node.
				mascotSearchMenuItem.CommandParameter = tree.HitNode;
				mascotSearchMenuItem.Click += new RoutedEventHandler (mascotSrchPeaklist_Click);
				menu.Items.Add (mascotSearchMenuItem);
				// The all-tags search also needs the peak list to have at least one tag (AnyTags).
				// Its icon is chosen from viewer mode and tags only.
				MenuItem mascotSearchPeaklistTags = new MenuItem {
					Header = Purifier.IDM_MASCOT_SEARCH_ALL_TAGS,
					IsEnabled = !PurifierGUISettings.IsViewerMode &&
						peakListNode.PeakList.AnyTags() &&
						!peakListNode.ProjectManager.IsIndependentMultifile,
					Icon = (PurifierGUISettings.IsViewerMode || !peakListNode.PeakList.AnyTags()) ?
							app.Peak16Images.GetDisabledWpfImage ((int)Peaks16.Mascot, app.Magenta) :
							app.Peak16Images.GetWpfImage ((int)Peaks16.Mascot, app.Magenta),
					CommandParameter = peakListNode
				};
				mascotSearchPeaklistTags.Click += new RoutedEventHandler (mascotSrchAllTags_Click);
				menu.Items.Add (mascotSearchPeaklistTags);

				menu.Items.Add (new Separator ());
				// Then denovo search
				MenuItem denovo = new MenuItem {
					Header = Purifier.IDS_DENOVO_SEARCH,
					IsEnabled = PurifierApiEnvironment.IsSearchToolbox,
					CommandParameter = peakListNode
				};
				denovo.Click += new RoutedEventHandler (denovoPeakList_Click);
				// The icon is set after the initializer has fixed IsEnabled from IsSearchToolbox,
				// so it can pick the enabled or disabled image.
				denovo.Icon = denovo.IsEnabled ? app.Tree16Images.GetWpfImage ((int)Trees16.DeNovo, app.Magenta) :
					app.Tree16Images.GetDisabledWpfImage((int)Trees16.DeNovo, app.Magenta);
				menu.Items.Add (denovo);
				// Export is enabled only when the project has a de novo search whose results hold
				// solutions for this peak list's index and precursor m/z. The && chain
				// short-circuits, so each null check guards the access after it.
				MenuItem mascotDenovo = new MenuItem {
					Header = Purifier.IDM_EXPORT_DENOVO_SOLUTIONS,
					IsEnabled = peakListNode.Project.DenovoSearch != null &&
						peakListNode.Project.DenovoSearch.DeNovoResults != null &&
						peakListNode.Project.DenovoSearch.DeNovoResults.HasSolutions (peakListNode.PeakList.Index, peakListNode.PeakList.PrecursorMZRatio),
					CommandParameter = peakListNode
				};
				mascotDenovo.Click += new RoutedEventHandler (exportDeNovo_Click);
				menu.Items.Add (mascotDenovo);
			} else if (node is PeakListTreeSummedScanNode) {
				// Summed scan nodes get only the profile export. Plain scan nodes get a process
				// scan item ahead of the same export.
				menu.Items.Add (makeExportProfileDataMenuItem (node, app));
			} else if (node is PeakListTreeScanNode) {
				menu.Items.Add (makeProcessScanMenuItem (node, app));
				menu.Items.Add (makeExportProfileDataMenuItem (node, app));
			} else if (node is PeakListTreeProjectNode) {
				menu.Items.Add (makeSavePeakListCollectionMenuItem (node, app));
			} else if (node is PeakListTreeMascotPeptideNode) {
				// Peptide nodes get XIC, BLAST and MSBLAST, the peptide table and view, and copy
				// to clipboard, in groups divided by separators. The node is passed on through its
				// IPeptideSource interface.
				menu.Items.Add (makeCalculateXICMenuItem (node));
				//peptide specific
				menu.Items.Add (new Separator ());
				// BLAST
				menu.Items.Add (makeBlastMenuItem (node as IPeptideSource, app));
				//MSBLAST
				menu.Items.Add (makeMSBlastMenuItem (node as IPeptideSource, app));
				//Peptides options
				menu.Items.Add (new Separator ());
				menu.Items.Add (makeShowPeptideTableMenuItem (node as IPeptideSource));
				menu.Items.Add (makePeptideViewMenuItem (node as IPeptideSource, app));

				menu.Items.Add (new Separator ());

				menu.Items.Add (makeCopyPeptideToClipboardMenuItem (node as IPeptideSource));

			} else if (node is PeakListTreePeptideTableNode) {
				// Each deletable node type wires its own delete handler, which receives the node
				// through CommandParameter.
				MenuItem deleteMenuItem = new MenuItem ();
				deleteMenuItem.Header = Purifier.IDM_DELETE;
				deleteMenuItem.CommandParameter = node;
				deleteMenuItem.Click += new RoutedEventHandler (deletePeptideTableNode_Clicked);

				menu.Items.Add (deleteMenuItem);
			} else if (node is PeakListTreeProteinNode) {
				//protein specific
				// BLAST
				menu.Items.Add (makeBlastMenuItem (node as IProteinSource));

				//Proteins stuff
				menu.Items.Add (new Separator ());
				menu.Items.Add (makeShowProteinTableMenuItem (node as IProteinSource));
				menu.Items.Add (makeProteinViewMenuItem (node as IProteinSource));

				menu.Items.Add (new Separator ());

				menu.Items.Add (makeCopyProteinToClipboardMenuItem (node as IProteinSource));
			} else if (node is PeakListTreeProteinViewNode) {

				MenuItem deleteMenuItem = new MenuItem ();
				deleteMenuItem.Header = Purifier.IDM_DELETE;
				deleteMenuItem.CommandParameter = node;
				deleteMenuItem.Click += new RoutedEventHandler (deleteProteinViewNode_Clicked);

				menu.Items.Add (deleteMenuItem);
			} else if (node is PeakListTreeSequenceTagsNode) {
				MenuItem deleteMenuItem = new MenuItem ();
				deleteMenuItem.Header = Purifier.IDM_DELETE;
				deleteMenuItem.CommandParameter = node;
				deleteMenuItem.Click += new RoutedEventHandler (deleteSequenceTagsNode_Clicked);

				menu.Items.Add (deleteMenuItem);
			} else if (node is PeakListTreeSequenceTagNode) {
				MenuItem mascotSearchMenuItem = new MenuItem ();
				mascotSearchMenuItem.Header = Purifier.IDS_MASCOT_SEARCH;
				// Mascot search on a single tag needs at least one displayable tag, no viewer
				// mode, and a project that is not independent multifile.
				mascotSearchMenuItem.IsEnabled = !PurifierGUISettings.IsViewerMode &&
				(node as PeakListTreeSequenceTagNode).DisplayableSequenceTags.Count > 0 &&
				!(node as PeakListTreeSequenceTagNode).GetProjectDocument ().ProjectManager.IsIndependentMultifile;

				mascotSearchMenuItem.Icon = mascotSearchMenuItem.IsEnabled ?
					app.Peak16Images.GetWpfImage ((int)Peaks16.Mascot, app.Magenta) :
					app.Peak16Images.GetDisabledWpfImage ((int)Peaks16.Mascot, app.Magenta);
				mascotSearchMenuItem.CommandParameter = node;
				mascotSearchMenuItem.Click += new RoutedEventHandler (mascotSrchPeaklist_Click);

				menu.Items.Add (mascotSearchMenuItem);

				// The three checkable options read their current state from a fresh
				// ToSequenceTag() call each time the menu is built.
				MenuItem errorTolerant = new MenuItem {
					Header = resources.Trees.IDM_ET_TAG, IsCheckable = true, IsChecked = (node as ISequenceTagProvider).ToSequenceTag ().ErrorTag,
					IsEnabled = !PurifierGUISettings.IsViewerMode && (node as PeakListTreeSequenceTagNode).DisplayableSequenceTags.Count > 0,
					CommandParameter = node
				};
				errorTolerant.Click += new RoutedEventHandler (errorTolerantTag_Click);
				menu.Items.Add (errorTolerant);
				// No IsEnabled is set here, so this toggle keeps the MenuItem default of enabled,
				// even in viewer mode.
				MenuItem displayComp = new MenuItem {
					Header = resources.Trees.IDM_DISPLAY_COMPLEMENTARY, IsCheckable = true, IsChecked = (node as ISequenceTagProvider).ToSequenceTag ().ShowComp,
					CommandParameter = node
				};
				displayComp.Click += new RoutedEventHandler (displayComplementary_Click);
				menu.Items.Add (displayComp);
				MenuItem allowMissed = new MenuItem {
					Header = resources.Trees.IDM_ALLOW_MISSED_PEAK, IsCheckable = true, IsChecked = (node as ISequenceTagProvider).ToSequenceTag ().MissedPeak,
					IsEnabled = !PurifierGUISettings.IsViewerMode, CommandParameter = node
				};
				allowMissed.Click += new RoutedEventHandler (allowMissed_Click);
				menu.Items.Add (allowMissed);

				//sequence tag specific
				//BLAST
				menu.Items.Add (new Separator ());
				menu.Items.Add (makeBlastMenuItem (node as ISequenceTagProvider));

				//MSBLAST
				menu.Items.Add (makeMSBlastMenuItem (node as ISequenceTagProvider));

				//common
				menu.Items.Add (new Separator ());
				MenuItem deleteMenuItem = new MenuItem ();
				deleteMenuItem.Header = Purifier.IDM_DELETE;
				deleteMenuItem.CommandParameter = node;
				// Deleting a single tag uses the same handler as the tags container node; the
				// handler gets the node through CommandParameter.
				deleteMenuItem.Click += new RoutedEventHandler (deleteSequenceTagsNode_Clicked);

				menu.Items.Add (deleteMenuItem);

				menu.Items.Add (makeCopyTagToClipboardMenuItem (node as ISequenceTagProvider));
			} else if (node is PeakListTreeDeNovoSolutionsNode) {
				// Delete is offered only when the node has a parent that is not itself a solutions
				// node. A solutions node nested inside another solutions node gets an empty menu.
				if (node.ParentNode != null && !(node.ParentNode is PeakListTreeDeNovoSolutionsNode)) {
					MenuItem deleteMenuItem = new MenuItem ();
					deleteMenuItem.Header = Purifier.IDM_DELETE;
					deleteMenuItem.CommandParameter = node;
					deleteMenuItem.Click += new RoutedEventHandler (deleteDeNovoSolutionsNode_Clicked);
					deleteMenuItem.IsEnabled = !quasanix.purifier.gui.settings.PurifierGUISettings.IsViewerMode;

					menu.Items.Add (deleteMenuItem);
				}
			} else if (node is PeakListTreeDeNovoSolutionNode) {

				MenuItem mascotSearchMenuItem = new MenuItem ();
				mascotSearchMenuItem.Header = Purifier.IDS_MASCOT_SEARCH;
				// Mascot search from a de novo solution needs GetAllTags() to return a list. It is
				// also off in viewer mode and for independent multifile projects.
				mascotSearchMenuItem.IsEnabled = !PurifierGUISettings.IsViewerMode &&
					(node as IDeNovoSolutionProvider).DeNovoSolution.GetAllTags () != null &&
					!(node as IDeNovoSolutionProvider).Document.ProjectManager.IsIndependentMultifile;

				mascotSearchMenuItem.Icon = mascotSearchMenuItem.IsEnabled ?
					app.Peak16Images.GetWpfImage ((int)Peaks16.Mascot, app.Magenta) :
					app.Peak16Images.GetDisabledWpfImage ((int)Peaks16.Mascot, app.Magenta);
				mascotSearchMenuItem.CommandParameter = node;
				mascotSearchMenuItem.Click += new RoutedEventHandler (mascotSrchPeaklist_Click);

				menu.Items.Add (mascotSearchMenuItem);

				// The error-tolerant checkbox reflects IsUseEtags() on the solution and shares
				// errorTolerantTag_Click with the sequence tag branch.
				MenuItem errorTolerant = new MenuItem {
					Header = resources.Trees.IDM_ET_TAG, IsCheckable = true, IsChecked = (node as IDeNovoSolutionProvider).DeNovoSolution.IsUseEtags (),
					IsEnabled = !PurifierGUISettings.IsViewerMode &&
					(node as IDeNovoSolutionProvider).DeNovoSolution.GetAllTags () != null, CommandParameter = node
				};
				errorTolerant.Click += new RoutedEventHandler (errorTolerantTag_Click);
				menu.Items.Add (errorTolerant);

				// BLAST
				menu.Items.Add (new Separator ());
				menu.Items.Add (makeBlastMenuItem (node as IDeNovoSolutionProvider));
				//MSBLAST
				menu.Items.Add (makeMSBlastMenuItem (node as IDeNovoSolutionProvider));
				menu.Items.Add (new Separator ());
				menu.Items.Add (makeShowDeNovoTableMenuItem (node as IDeNovoSolutionProvider));

				menu.Items.Add (new Separator ());
				menu.Items.Add (makeCopyDeNovoToClipboardMenuItem (node as IDeNovoSolutionProvider));
			} else if (node is PeakListTreeDeNovoTableNode) {
				MenuItem deleteMenuItem = new MenuItem ();
				deleteMenuItem.Header = Purifier.IDM_DELETE;
				deleteMenuItem.CommandParameter = node;
				deleteMenuItem.Click += new RoutedEventHandler (deleteDenovoTable_Clicked);
				deleteMenuItem.IsEnabled = !quasanix.purifier.gui.settings.PurifierGUISettings.IsViewerMode;

				menu.Items.Add (deleteMenuItem);
			}
		}




		/// <summary>
		/// The overlay checkbox appears only when the document has no XICs. Its two-way binding to
		/// IsOverlayed keeps it in step with the view, so it needs no click handler. The TIC
		/// submenu then lists an index −1 entry, labelled Auto with XICs and All without, plus one
		/// entry per source of the first project. For example, with three sources the items carry
		/// indices −1, 0, 1 and 2, and a DisplayTICIndex of 1 checks the second source's entry.
		/// </summary>
		static void setupMultiTICViewContextMenu(ContextMenu menu, PurifierMultiTICView ticView, AxScanViewLib._IScanViewerEvents_MouseRUpEvent e)
		{
			if (!ticView.ProjectDocument.HasXICs) {
				MenuItem overlayCheckbox = new MenuItem ();
				overlayCheckbox.Header = Purifier.IDM_OVERLAYED;
				overlayCheckbox.IsCheckable = true;
				overlayCheckbox.IsChecked = ticView.IsOverlayed;
				overlayCheckbox.SetBinding (MenuItem.IsCheckedProperty, new Binding ("IsOverlayed") {
					Source = ticView,
					Mode = BindingMode.TwoWay
				});
				menu.Items.Add (overlayCheckbox);
				menu.Items.Add (new Separator ());
			}

			MenuItem displayMenu = new MenuItem ();
			displayMenu.Header = Purifier.TXT_TIC;
			menu.Items.Add (displayMenu);

			#region Add Submenus
			MenuItem autoMenuItem = new MenuItem ();
			autoMenuItem.Header = ticView.ProjectDocument.HasXICs ? Purifier.IDS_AUTO : Purifier.IDS_ALL;
			autoMenuItem.IsCheckable = true;
			// The index −1 stands for the Auto/All choice, and displayTic_Checked receives it in
			// the Tuple alongside the view.
			autoMenuItem.IsChecked = ticView.DisplayTICIndex == -1;
			autoMenuItem.CommandParameter = new Tuple<PurifierMultiTICView, int> (ticView, -1);
			autoMenuItem.Click += new RoutedEventHandler (displayTic_Checked);
			autoMenuItem.Checked += displayTic_Checked; // This is for detecting default Auto menu when no any menu is checked
			displayMenu.Items.Add (autoMenuItem);

			int fname_i = 0;
			// Only the sources of Projects[0] are listed. fname_i is each source's position and
			// becomes the TIC index sent to the handler.
			foreach (ISource fname in ticView.ProjectManager.Projects[0].Sources) {
				MenuItem subMenu = new MenuItem ();
				subMenu.Header = fname.Path;
				subMenu.IsCheckable = true;
				subMenu.IsChecked = ticView.DisplayTICIndex == fname_i;
				subMenu.CommandParameter = new Tuple<PurifierMultiTICView, int> (ticView, fname_i);
				subMenu.Click += new RoutedEventHandler (displayTic_Checked);
				subMenu.Checked += displayTic_Checked; // This is for detecting default Auto menu when no any menu is checked
				displayMenu.Items.Add (subMenu);
				fname_i++;
			}
			#endregion

			menu.Items.Add (new Separator ());
		}

		/// <summary>
		/// Adds one checkable charge item per entry of the digest's charge list. Index 0 is
		/// labelled "Mr", and index i shows i followed by "-" for negative polarity or "+"
		/// otherwise, so index 2 in negative mode reads "2-". Checked and Unchecked both call
		/// digestChargeState_Checked with a Tuple of index, digest and project document.
		/// </summary>
		static void setupDigestChargeState(ContextMenu menu, PurifierCalculatorTreeDigestNode node)
		{
			var app = PurifierGUISettings.PurifierApplication;
			DigestT digestT = node.Digest;
			List<bool> isCharge = digestT.GetCharge ();
			MenuItem chargeMenuItem = new MenuItem { Header = resources.ScanView.IDS_CHARGESTATE };
			menu.Items.Add (chargeMenuItem);
			// The project document is found from the node's project manager. It gives the
			// EnzymeDigest whose polarity signs the labels, and it is passed on to the handler.
			var proDoc = app.GetProjectDocument (node.ProjectManager);
			EnzymeDigest dinfo = proDoc.GetDigest (digestT);
			for (int i = 0; i < isCharge.Count; ++i) {
				MenuItem menuItem = new MenuItem {
					IsCheckable = true, IsChecked = isCharge[i],
					Header = (i == 0) ? "Mr" : string.Format ("{0}{1}", i, dinfo.Polarity == mdroIonPolarity_e.mdroIonPolarityNeg ? "-" : "+"),
					CommandParameter = new Tuple<int, DigestT, GUIProjectDocument> (i, digestT, proDoc),
					IsEnabled = !PurifierGUISettings.IsViewerMode
				};

				chargeMenuItem.Items.Add (menuItem);
				menuItem.Checked += digestChargeState_Checked;
				menuItem.Unchecked += digestChargeState_Checked;
			}
		}

		/// <summary>
		/// Adds the scan view delete items first. The charge submenu is added only when the pane
		/// under the click has an enzyme digest. It follows the same labelling as the digest charge
		/// menu, but takes the list from DefaultCharge and is not disabled in viewer mode. The
		/// handler receives a Tuple of index and pane.
		/// </summary>
		static void setupProteinContextMenu(ContextMenu menu, ScanViewerPane scanViewerPane, AxScanViewLib._IScanViewerEvents_MouseRUpEvent e)
		{
			var app = menu.FindParentWindow ();
			addScanViewDeleteMenuItems (menu, scanViewerPane, e);
			ScanPane rlMgr = scanViewerPane.GetRoverLibManagersForPane (e.pane);
			if (rlMgr != null && rlMgr.EnzymeDigest != null) {
				MenuItem chargeMenuItem = new MenuItem { Header = resources.ScanView.IDS_CHARGESTATE };

				menu.Items.Add (chargeMenuItem);
				List<bool> isCharge = rlMgr.EnzymeDigest.DefaultCharge;
				for (int i = 0; i < isCharge.Count; ++i) {
					MenuItem menuItem = new MenuItem {
						IsCheckable = true, IsChecked = isCharge[i],
						Header = (i == 0) ? "Mr" : string.Format ("{0}{1}", i, rlMgr.EnzymeDigest.Polarity == mdroIonPolarity_e.mdroIonPolarityNeg ? "-" : "+"),
						CommandParameter = new Tuple<int, ScanPane> (i, rlMgr)
					};

					chargeMenuItem.Items.Add (menuItem);
					menuItem.Checked += proteinChargeState_Checked;
					menuItem.Unchecked += proteinChargeState_Checked;
				}
			}
		}

		#region Fragmentation
		/// <summary>
		/// Builds N- and C-terminal ladder submenus with seven charge entries each, for counts 0 to
		/// 6, where 0 is labelled None. An entry is checked when the terminal charge equals its
		/// count. Then an ion series submenu is built from the fragmentation's table ions.
		/// </summary>
		static void setupFragmentationContextMenu(ContextMenu menu, PurifierCalculatorTreeFragmentationNode node)
		{
			var app = menu.FindParentWindow ();
			var proDocNode = node.GetProjectDocumentNode ().ProjectDocument;
			var fragRLMgr = node.GUIMSMSFragmentation;
			// N Ladder
			MenuItem nLadderMenu = new MenuItem { Header = resources.ScanView.IDM_N_TERM_LADDER };
			menu.Items.Add (nLadderMenu);
			// C Ladder
			MenuItem cLadderMenu = new MenuItem { Header = resources.ScanView.IDM_C_TERM_LADDER };
			menu.Items.Add (cLadderMenu);

			for (int count = 0; count <= 6; count++) {
				MenuItem nItem = new MenuItem (), cItem = new MenuItem ();
				nItem.Header = ((count == 0) ? resources.ScanView.IDS_NONE : string.Format ("{0}{1}", count, fragRLMgr.FragmentPolarity == mdroIonPolarity_e.mdroIonPolarityNeg ? "-" : "+"));
				nItem.IsCheckable = true;
				cItem.Header = nItem.Header;
				nItem.IsCheckable = true;
				nItem.IsChecked = (fragRLMgr.NTermCharge == count);
				cItem.IsChecked = (fragRLMgr.CTermCharge == count);
				// The count is signed by polarity before it is sent, so count 3 in negative mode
				// gives −3. Both the N and C items share this Tuple.
				int ncount = fragRLMgr.FragmentPolarity == mdroIonPolarity_e.mdroIonPolarityNeg ? -count : count;

				nItem.CommandParameter = new Tuple<PurifierCalculatorTreeFragmentationNode, int> (node, ncount);
				cItem.CommandParameter = nItem.CommandParameter;
				nItem.Click += new RoutedEventHandler (fragmentationNTermLadder_Click);
				cItem.Click += new RoutedEventHandler (fragmentationCTermLadder_Click);

				// Counts 0 to 2 are enabled outside viewer mode. Higher counts are enabled only
				// when the document lacks the CURRENTPEAKLIST dynamic field.
				nItem.IsEnabled = !PurifierGUISettings.IsViewerMode && (count <= 2 ? true : !proDocNode.IsDynamicFieldPresent (DynamicFieldNames.CURRENTPEAKLIST));
				// With that field present, count 2 also needs DoublyCharged. For example, with the
				// field present and DoublyCharged false, only None and 1 stay enabled.
				if (nItem.IsEnabled && count == 2 && proDocNode.IsDynamicFieldPresent (DynamicFieldNames.CURRENTPEAKLIST) && !fragRLMgr.DoublyCharged) {
					nItem.IsEnabled = false;
				}
				// The C-terminal entry copies the N-terminal enabled state, so both ladders allow
				// the same charges.
				cItem.IsEnabled = nItem.IsEnabled;
				nLadderMenu.Items.Add (nItem);
				cLadderMenu.Items.Add (cItem);
			}

			// Ion Series
			MenuItem ionSeriesMenu = new MenuItem { Header = resources.ScanView.IDM_IONSERIES };
			menu.Items.Add (ionSeriesMenu);

			foreach (PurifierIonSeries iSeries in fragRLMgr.TableIons) {
				MenuItem nItem = new MenuItem ();
				nItem.Header = iSeries.Title;
				nItem.IsCheckable = true;
				try {
					// An exception from the set lookup is swallowed, which leaves the item
					// unchecked but still added.
					nItem.IsChecked = fragRLMgr.SelectedIons.InSet (iSeries);
				} catch {
				}
				nItem.CommandParameter = new Tuple<PurifierCalculatorTreeFragmentationNode, PurifierIonSeries> (node, iSeries);
				nItem.Click += new RoutedEventHandler (miSeriesFragmentation_Click);
				ionSeriesMenu.Items.Add (nItem);
			}

		}
		#endregion
		#region Denovo
		/// <summary>
		/// Adds the scan view delete items. When the pane has a de novo solution provider, it then
		/// adds ladder charge items and an ion series list, taken from the Mascot configuration for
		/// the instrument named in the de novo parameters.
		/// </summary>
		private static void setupDeNovoContextMenu(ContextMenu menu, ScanViewerPane scanViewerPane, AxScanViewLib._IScanViewerEvents_MouseRUpEvent e)
		{
			var app = PurifierGUISettings.PurifierApplication;

			addScanViewDeleteMenuItems (menu, scanViewerPane, e);

			ScanPane rlMgr = scanViewerPane.GetRoverLibManagersForPane (e.pane);

			if (rlMgr != null && rlMgr.DenovoSolutionProvider != null) {
				addLadderChargeMenuItems (menu, rlMgr);
				PurifierIonSeriesCollection ions = rlMgr.DenovoSolutionProvider.Document.ProjectManager.MascotConfigFiles.GetIonsForInstrument (rlMgr.DenovoSolutionProvider.DeNovoParameters.GetINSTRUMENT ());
				addIonSeriesMenuItems (menu, ions, rlMgr);
			}
		}
		#endregion

		#region Peptide
		/// <summary>
		/// Same layout as the de novo pane menu. Here the ion series come from the pane's MS/MS
		/// fragmentation table ions, and the extra items are added only when that fragmentation
		/// exists.
		/// </summary>
		private static void setupPeptideContextMenu(ContextMenu menu, ScanViewerPane scanViewerPane, AxScanViewLib._IScanViewerEvents_MouseRUpEvent e)
		{
			var app = menu.FindParentWindow ();
			addScanViewDeleteMenuItems (menu, scanViewerPane, e);

			ScanPane rlMgr = scanViewerPane.GetRoverLibManagersForPane (e.pane);

			if (rlMgr != null && rlMgr.MSMSFragmentation != null) {
				addLadderChargeMenuItems (menu, rlMgr);
				addIonSeriesMenuItems (menu, rlMgr.MSMSFragmentation.TableIons, rlMgr);
			}
		}
		#endregion

		#region Common
		/// <summary>
		/// Each series item is checked from the pane's MSMSFragmentation selection when present,
		/// otherwise from the de novo provider's selected series. With neither, the item is left
		/// unchecked. miSeries_Click receives a Tuple of pane and series.
		/// </summary>
		static void addIonSeriesMenuItems(ContextMenu menu, PurifierIonSeriesCollection ions, ScanPane pane)
		{
			// Ion Series
			MenuItem ionSeriesMenu = new MenuItem { Header = resources.ScanView.IDM_IONSERIES };
			menu.Items.Add (ionSeriesMenu);
			foreach (PurifierIonSeries iSeries in ions) {
				MenuItem nItem = new MenuItem ();
				nItem.Header = iSeries.Title;
				nItem.IsCheckable = true;
				if (pane.MSMSFragmentation != null) {
					nItem.IsChecked = pane.MSMSFragmentation.SelectedIons.InSet (iSeries);
				} else if (pane.DenovoSolutionProvider != null) {
					nItem.IsChecked = pane.DenovoSolutionProvider.SelectedSeries.InSet (iSeries);
				}
				nItem.CommandParameter = new Tuple<ScanPane, PurifierIonSeries> (pane, iSeries);
				nItem.Click += new RoutedEventHandler (miSeries_Click);
				ionSeriesMenu.Items.Add (nItem);
			}
		}
		#endregion
	}

}
