/*
 * Builds right-click menus for the project and source trees by filling a caller-supplied
 * ContextMenu with items wired to the main window's routed commands, click handlers and data
 * bindings. setupSourceTreeMenu picks a layout from the type of the tree's hit node. A project
 * manager node gets the full menu from setupProjectNodeMenu, and a TIC node gets the units,
 * interpolation, collapse/expand and export items. Other nodes get some mix of process, delete,
 * export and save items. The window is found from the menu through FindParentWindow and serves as
 * the data context and owner of every handler. TIC unit picks are written back through
 * ticUnit_Checked, while interpolation flags and sort choices travel through two-way bindings.
 */
namespace quasanix.purifier.gui.Menus {
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Interop;
	using System;
	using System.Windows.Data;

	using quasanix.purifier.gui;
	using quasanix.purifier.gui.Lib;
	using quasanix.purifier.gui.resources;
	using quasanix.purifier.gui.Trees;
	using quasanix.purifier.gui.Utilities;

	public static partial class TreeAndScanViewMenuHelper {

		/// <summary>
		/// Appends the project-level items in fixed groups split by separators: dataset and
		/// processing options, then processing and peak-list deletion, then saving and sorting,
		/// then search and de novo, then collapse/expand, then find, then close project. Items with
		/// commands take their enabled state from the command's CanExecute handler. Items with
		/// plain Click handlers take a MenuHelper flag read once while the menu is built.
		/// </summary>
		static void setupProjectNodeMenu(ContextMenu menu, IPurifierTree tree) {
			IPurifierTreeNode hitNode = tree.HitNode;
			// The window found here owns every Executed, CanExecute and Click handler below, and
			// it is also the source for headers and icons.
			PurifierMainWindow wnd = menu.FindParentWindow();
			
			MenuItem datasetInfoMenu = new MenuItem();
			datasetInfoMenu.DataContext = wnd;
			datasetInfoMenu.Command = PurifierMainWindow.DatasetInfoCommand;
			// The CommandBinding is added to the item itself, so WPF resolves the command's
			// Executed and CanExecute handlers starting at the item. The menu lives in a popup,
			// and this avoids depending on the route from there up to the window.
			datasetInfoMenu.CommandBindings.Add(new CommandBinding(PurifierMainWindow.DatasetInfoCommand, wnd.DatasetInfoCommand_Executed, wnd.CommandBinding_CanExecuteDatasetInfo));
			datasetInfoMenu.Header = Purifier.IDM_DATASET_INFO;
			menu.Items.Add(datasetInfoMenu);

			MenuItem editProcessingOptionsMenu = new MenuItem();
			editProcessingOptionsMenu.DataContext = wnd;
			editProcessingOptionsMenu.Command = PurifierMainWindow.EditProcessingOptionsCommand;
			editProcessingOptionsMenu.CommandBindings.Add(new CommandBinding(PurifierMainWindow.EditProcessingOptionsCommand, 
				wnd.EditProcessingOptionsCommand_Executed, 
				wnd.CommandBinding_CanExecuteEditProcessingOptions));
			editProcessingOptionsMenu.Header = wnd.MenuHelper.EditProcessingOptionsHeader;
            // The icon is picked by index from the window's scan image list, using the
            // ScanViewIcons enum value cast to int.
            editProcessingOptionsMenu.Icon = wnd.Scan16NormalImages.GetWpfImage((int)System_Drawing_ScanView.ScanViewControl.ScanViewIcons.ScanView16NormalIndex_EditProcessingOpts, wnd.Magenta);
			menu.Items.Add(editProcessingOptionsMenu);

			menu.Items.Add(new Separator());

			MenuItem processMenu = new MenuItem();
			processMenu.DataContext = wnd;
			processMenu.Command = PurifierMainWindow.ProcessAllScansCommand;
			processMenu.CommandBindings.Add(new CommandBinding(PurifierMainWindow.ProcessAllScansCommand, wnd.ProcessAllScansCommand_Executed, wnd.CommandBinding_CanExecuteProcessAllScans));
            // The icon is chosen once, when the menu is built, from the same check the CanExecute
            // handler uses. A disabled icon therefore stays grey even if processing becomes
            // possible while the menu is open, although IsEnabled itself follows the command
            // binding.
            processMenu.Icon = wnd.CanExecuteProcessAllScans() ? wnd.Scan16NormalImages.GetWpfImage((int)System_Drawing_ScanView.ScanViewControl.ScanViewIcons.ScanView16NormalIndex_ProcessAll, wnd.Magenta) :
                                                                 wnd.Scan16NormalImages.GetDisabledWpfImage((int)System_Drawing_ScanView.ScanViewControl.ScanViewIcons.ScanView16NormalIndex_ProcessAll, wnd.Magenta);
			processMenu.Header = wnd.MenuHelper.ProcessAllScansHeader;
			menu.Items.Add(processMenu);

			MenuItem processRangeMenu = new MenuItem();
			processRangeMenu.DataContext = wnd;
			processRangeMenu.Command = PurifierMainWindow.ProcessScanRangeCommand;
			processRangeMenu.CommandBindings.Add(new CommandBinding(PurifierMainWindow.ProcessScanRangeCommand, wnd.ProcessScanRangeCommand_Executed, wnd.CommandBinding_CanExecuteProcessScanRange));
            processRangeMenu.Icon = wnd.CanExecuteProcessScanRange() ? wnd.Scan16NormalImages.GetWpfImage((int)System_Drawing_ScanView.ScanViewControl.ScanViewIcons.ScanView16NormalIndex_ProcessRange, wnd.Magenta) :
                                                                       wnd.Scan16NormalImages.GetDisabledWpfImage((int)System_Drawing_ScanView.ScanViewControl.ScanViewIcons.ScanView16NormalIndex_ProcessRange, wnd.Magenta);
			processRangeMenu.Header = wnd.MenuHelper.ProcessRangeHeader;
			menu.Items.Add(processRangeMenu);

			// This item has no icon; like the others, its enabled state comes only from
			// CommandBinding_CanExecuteDeletePeakLists.
			MenuItem deletePeakListCollectionMenu = new MenuItem();
			deletePeakListCollectionMenu.DataContext = wnd;
			deletePeakListCollectionMenu.Header = wnd.MenuHelper.DeletePeakListsCollectionHeader;
			deletePeakListCollectionMenu.Command = PurifierMainWindow.DeletePeakListsCommand;
			deletePeakListCollectionMenu.CommandBindings.Add(new CommandBinding(PurifierMainWindow.DeletePeakListsCommand, wnd.DeletePeakListsCommand_Executed, wnd.CommandBinding_CanExecuteDeletePeakLists));
			menu.Items.Add(deletePeakListCollectionMenu);
            menu.Items.Add(new Separator());

            // The save submenu itself has no command or handler. Each of its four children has its
            // own Click handler, and all share the IsSaveCollectionMenuItemsEnabled flag, read
            // once at build time.
            MenuItem savePeakListCollectionAs = new MenuItem();
            savePeakListCollectionAs.Header = wnd.MenuHelper.SavePeakCollectionAsHeader;
            MenuItem savePeakListComprehensive = new MenuItem();
            savePeakListComprehensive.Header = wnd.MenuHelper.SaveComprehensiveHeader;
            savePeakListComprehensive.IsEnabled = wnd.MenuHelper.IsSaveCollectionMenuItemsEnabled;
            savePeakListComprehensive.Click += new RoutedEventHandler(wnd.SavePeakListComprehensive__Click);
            savePeakListCollectionAs.Items.Add(savePeakListComprehensive);
            MenuItem savePeakCollectionMGF = new MenuItem();
            savePeakCollectionMGF.Header = wnd.MenuHelper.SaveMGFHeader;
            savePeakCollectionMGF.IsEnabled = wnd.MenuHelper.IsSaveCollectionMenuItemsEnabled;
            savePeakCollectionMGF.Click += new RoutedEventHandler(wnd.SavePeakListMGF__Click);
            savePeakListCollectionAs.Items.Add(savePeakCollectionMGF);
            MenuItem savePeakCollectionDTA = new MenuItem();
            savePeakCollectionDTA.Header = wnd.MenuHelper.SaveDTAHeader;
            savePeakCollectionDTA.IsEnabled = wnd.MenuHelper.IsSaveCollectionMenuItemsEnabled;
            savePeakCollectionDTA.Click += new RoutedEventHandler(wnd.SavePeakListDTA__Click);
            savePeakListCollectionAs.Items.Add(savePeakCollectionDTA);
            MenuItem savePeakCollectionMzData = new MenuItem();
            savePeakCollectionMzData.Header = wnd.MenuHelper.SaveMzDataHeader;
            savePeakCollectionMzData.IsEnabled = wnd.MenuHelper.IsSaveCollectionMenuItemsEnabled;
            savePeakCollectionMzData.Click += new RoutedEventHandler(wnd.SavePeakListMzData__Click);
            savePeakListCollectionAs.Items.Add(savePeakCollectionMzData);
            menu.Items.Add(savePeakListCollectionAs);
            
            // The three sort items share SortPeakListsTreeCommand and differ only in
            // CommandParameter, which the Executed handler receives to pick the sort key.
            MenuItem sortPeakCollectionBySubMenu = new MenuItem();
            sortPeakCollectionBySubMenu.Header = wnd.MenuHelper.SortPeakCollectionHeader;
            MenuItem sortPeakCollectionByScanID = new MenuItem();
            sortPeakCollectionByScanID.Header = wnd.MenuHelper.SortPeakCollectionScanIDHeader;
            sortPeakCollectionByScanID.Command = PurifierMainWindow.SortPeakListsTreeCommand;
            sortPeakCollectionByScanID.CommandBindings.Add(new CommandBinding(PurifierMainWindow.SortPeakListsTreeCommand, wnd.SortPeakListsTreeCommand_Executed, wnd.CommandBinding_CanExecuteSortPeakListsTree));
            sortPeakCollectionByScanID.CommandParameter = PurifierMainWindow.SortScanID;
            sortPeakCollectionByScanID.IsCheckable = true;
            // IsChecked is bound two-way to a property on the peak lists tree, so the check mark
            // shows that tree's current sort. Each item gets its own Binding instance because a
            // binding cannot be shared between targets.
            sortPeakCollectionByScanID.SetBinding(MenuItem.IsCheckedProperty, new Binding("IsSortByScanID") { Mode = BindingMode.TwoWay, Source = wnd.ExplorerTreesManager.PeakListsTree });
            sortPeakCollectionBySubMenu.Items.Add(sortPeakCollectionByScanID);
            MenuItem sortPeakCollectionByMz = new MenuItem();
            sortPeakCollectionByMz.Header = wnd.MenuHelper.SortPeakCollectionMzHeader;
            sortPeakCollectionByMz.Command = PurifierMainWindow.SortPeakListsTreeCommand;
            sortPeakCollectionByMz.CommandBindings.Add(new CommandBinding(PurifierMainWindow.SortPeakListsTreeCommand, wnd.SortPeakListsTreeCommand_Executed, wnd.CommandBinding_CanExecuteSortPeakListsTree));
            sortPeakCollectionByMz.CommandParameter = PurifierMainWindow.SortMZ;
            sortPeakCollectionByMz.IsCheckable = true;
            sortPeakCollectionByMz.SetBinding(MenuItem.IsCheckedProperty, new Binding("IsSortByMZ") { Mode = BindingMode.TwoWay, Source = wnd.ExplorerTreesManager.PeakListsTree });
            sortPeakCollectionBySubMenu.Items.Add(sortPeakCollectionByMz);
            MenuItem sortPeakCollectionByMr = new MenuItem();
            sortPeakCollectionByMr.Header = wnd.MenuHelper.SortPeakCollectionMrHeader;
            sortPeakCollectionByMr.Command = PurifierMainWindow.SortPeakListsTreeCommand;
            sortPeakCollectionByMr.CommandBindings.Add(new CommandBinding(PurifierMainWindow.SortPeakListsTreeCommand, wnd.SortPeakListsTreeCommand_Executed, wnd.CommandBinding_CanExecuteSortPeakListsTree));
            sortPeakCollectionByMr.CommandParameter = PurifierMainWindow.SortMr;
            sortPeakCollectionByMr.IsCheckable = true;
            sortPeakCollectionByMr.SetBinding(MenuItem.IsCheckedProperty, new Binding("IsSortByMr") { Mode = BindingMode.TwoWay, Source = wnd.ExplorerTreesManager.PeakListsTree });
            sortPeakCollectionBySubMenu.Items.Add(sortPeakCollectionByMr);
            menu.Items.Add(sortPeakCollectionBySubMenu);

			menu.Items.Add(new Separator());

			// Search over all peak lists; the icon again reflects the can-execute state only at
			// the moment the menu is built.
			MenuItem mascotSearchAll = new MenuItem();
            mascotSearchAll.Header = Purifier.IDS_MASCOT_SEARCH;
            mascotSearchAll.Command = PurifierMainWindow.MascotSearchAllPeakListsCommand;
            mascotSearchAll.CommandBindings.Add(new CommandBinding(PurifierMainWindow.MascotSearchAllPeakListsCommand, wnd.MascotSearchAllPeakListsCommand_Executed, wnd.CommandBinding_CanExecuteMascotSearchAllPeakLists));
            mascotSearchAll.Icon = wnd.CanExecuteMascotSearchAllPeakLists() ? wnd.Peak16Images.GetWpfImage((int)Peaks16.Mascot, wnd.Magenta) :
                                                                           wnd.Peak16Images.GetDisabledWpfImage((int)Peaks16.Mascot, wnd.Magenta);
			menu.Items.Add(mascotSearchAll);
			// Search over all tags. The header and icon are set before the command here, but each
			// property is independent, so the order does not change the result.
			MenuItem mascotSearchAll2 = new MenuItem();
			mascotSearchAll2.Header = Purifier.IDM_MASCOT_SEARCH_ALL_TAGS;
            mascotSearchAll2.Icon = wnd.CanExecuteMascotSearchAllTags() ? wnd.Peak16Images.GetWpfImage((int)Peaks16.Mascot, wnd.Magenta) :
                                                                           wnd.Peak16Images.GetDisabledWpfImage((int)Peaks16.Mascot, wnd.Magenta);
			mascotSearchAll2.Command = PurifierMainWindow.MascotSearchAllTagsCommand;
            mascotSearchAll2.CommandBindings.Add(new CommandBinding(PurifierMainWindow.MascotSearchAllTagsCommand, wnd.MascotSearchAllTags_Executed, wnd.CommandBinding_CanExecuteMascotSearchAllTags));
            menu.Items.Add(mascotSearchAll2);

			// This parent item has no command; it only groups the de novo actions added to its
			// Items below.
			MenuItem denovoSearch = new MenuItem { Header = Purifier.IDM_DENOVO_SEARCH };
			menu.Items.Add(denovoSearch);

			MenuItem denovoAll = new MenuItem();
			denovoAll.Header = Purifier.IDM_DENOVO_ALL_PEAKLISTS;
            denovoAll.Command = PurifierMainWindow.DenovoAllPeaklistsCommand;
            denovoAll.CommandBindings.Add(new CommandBinding(PurifierMainWindow.DenovoAllPeaklistsCommand, wnd.DenovoAllPeaklistsCommand_Executed, wnd.CommandBinding_CanExecuteDenovoAllPeaklists));
            // The icon indices here are fixed numbers into the window's image lists rather than
            // enum values.
            denovoAll.Icon = wnd.CheckCanExecuteDenovoAll() ? wnd.Search16Images.GetWpfImage(4, wnd.Magenta) :
                                                               wnd.Peak16Images.GetDisabledWpfImage(4, wnd.Magenta);
			denovoSearch.Items.Add(denovoAll);

			MenuItem denovoTICRange = new MenuItem();
			denovoTICRange.Header = Purifier.IDS_TIC_RANGE;
			denovoTICRange.Command = PurifierMainWindow.DenovoTICRangeCommand;
            denovoTICRange.CommandBindings.Add(new CommandBinding(PurifierMainWindow.DenovoTICRangeCommand, wnd.DenovoTICRangeCommand_Executed, wnd.CommandBinding_CanExecuteDenovoTICRange));
            denovoTICRange.Icon = wnd.CheckCanExecuteDenovoTICRange() ? wnd.Search16Images.GetWpfImage(3, wnd.Magenta) :
                                                                         wnd.Peak16Images.GetDisabledWpfImage(3, wnd.Magenta);
			denovoSearch.Items.Add(denovoTICRange);

			// No icon is set for the unassigned item; its enabled state comes only from its
			// CanExecute handler.
			MenuItem denovoAllUnassigned = new MenuItem();
			denovoAllUnassigned.Header = Purifier.IDM_DENOVO_UNASSIGNED;
            denovoAllUnassigned.Command = PurifierMainWindow.DenovoAllUnassignedCommand;
            denovoAllUnassigned.CommandBindings.Add(new CommandBinding(PurifierMainWindow.DenovoAllUnassignedCommand, wnd.DenovoAllUnassignedCommand_Executed, wnd.CommandBinding_CanExecuteDenovoAllUnassigned));
			denovoSearch.Items.Add(denovoAllUnassigned);

			denovoSearch.Items.Add(new Separator());

			MenuItem exportDenovo = new MenuItem();
			exportDenovo.Header = Purifier.IDM_EXPORT_ALL_DENOVO;
			exportDenovo.Command = PurifierMainWindow.ExportAllDenovoCommand;
            exportDenovo.CommandBindings.Add(new CommandBinding(PurifierMainWindow.ExportAllDenovoCommand, wnd.ExportAllDenovoCommand_Executed,wnd.CommandBinding_CanExecuteExportAllDenovo));
            denovoSearch.Items.Add(exportDenovo);

			denovoSearch.Items.Add(new Separator());

			MenuItem deleteAll = new MenuItem();
			deleteAll.Header = Purifier.IDM_DELETE_ALL;
            deleteAll.Command = PurifierMainWindow.DeleteAllDenovoCommand;
            deleteAll.CommandBindings.Add(new CommandBinding(PurifierMainWindow.DeleteAllDenovoCommand, wnd.DeleteAllDenovoCommand_Executed, wnd.CommandBinding_CanExecuteDeleteAllDenovo));
            denovoSearch.Items.Add(deleteAll);
			
			menu.Items.Add(new Separator());			

			// Shared with the TIC node menu in setupSourceTreeMenu, so both menus get identical
			// collapse and expand items.
			setupCollapseAndExpandAll(menu, wnd, tree);

			menu.Items.Add(new Separator()); 
			MenuItem findMenu = new MenuItem();
			findMenu.Header = wnd.MenuHelper.FindHeader;
			// Find uses a Click handler rather than a command, so its enabled state is the
			// IsFindEnabled value at build time and does not refresh while the menu is open.
			findMenu.Click += new RoutedEventHandler(wnd.Find__Click);
			findMenu.IsEnabled = wnd.MenuHelper.IsFindEnabled;
			menu.Items.Add(findMenu);
			menu.Items.Add(new Separator());

			MenuItem closeProjectMenu = new MenuItem();
			closeProjectMenu.Header = wnd.MenuHelper.CloseProjectHeader;
            // The icon is chosen from CanExecuteProcessCloseProject's counterpart check,
            // CanExecuteCloseProject, at build time, while IsEnabled follows the command binding
            // below.
            closeProjectMenu.Icon = wnd.CanExecuteCloseProject() ? wnd.Standard16Images.GetWpfImage(2, wnd.Magenta) :
                                                                    wnd.Standard16Images.GetDisabledWpfImage(2, wnd.Magenta);
			closeProjectMenu.Command = PurifierMainWindow.CloseProjectCommand;
			closeProjectMenu.CommandBindings.Add(new CommandBinding(PurifierMainWindow.CloseProjectCommand, wnd.CloseProjectCommand_Executed, wnd.CommandBinding_CanExecuteCloseProject));
			menu.Items.Add(closeProjectMenu);
		}

		/// <summary>
		/// Adds collapse and expand items whose CommandParameter is a Tuple of the tree and the
		/// node under the cursor at build time. collapseAll_Click and expandAll_Click read that
		/// pair when clicked, so a later change to tree.HitNode does not alter what these items act
		/// on. Each item gets its own Tuple.
		/// </summary>
		static void setupCollapseAndExpandAll(ContextMenu menu, PurifierMainWindow parentWindow, IPurifierTree tree) {
			MenuItem collapseAllMenu = new MenuItem();
			collapseAllMenu.Header = parentWindow.MenuHelper.CollapseAllHeader;
			collapseAllMenu.CommandParameter = new Tuple<IPurifierTree, IPurifierTreeNode>(tree, tree.HitNode);
			collapseAllMenu.Click += new RoutedEventHandler(collapseAll_Click);
			menu.Items.Add(collapseAllMenu);
			MenuItem expandAllMenu = new MenuItem();
			expandAllMenu.Header = parentWindow.MenuHelper.ExpandAllHeader;
			expandAllMenu.CommandParameter = new Tuple<IPurifierTree, IPurifierTreeNode>(tree, tree.HitNode);
			expandAllMenu.Click += new RoutedEventHandler(expandAll_Click);
			menu.Items.Add(expandAllMenu);
		}

		/// <summary>
		/// Does nothing when no node was hit. The type tests run in order and a node takes the
		/// first branch that matches, so narrower types must stay ahead of broader ones. For
		/// example, a SourceTreeMSNode whose source format is text fails the fourth test and lands
		/// in the final branch, getting both process scan and export items. A non-text one gets
		/// only the export item.
		/// </summary>
		static void setupSourceTreeMenu(ContextMenu menu, IPurifierTree tree) {
			if (tree.HitNode != null) {
				var wnd = menu.FindParentWindow();
				IPurifierTreeNode node = tree.HitNode;
				// A project manager node gets exactly the project tree's menu and nothing
				// source-specific.
				if (node is SourceTreeProjectManagerNode) {
					setupProjectNodeMenu(menu, tree);
					return;
				} else if (node is SourceTreeTicNode) {
					// Both submenus act on the project document that owns this TIC node, reached
					// through GetProjectDocumentNode.
					setupTICUnitsMenu(menu, node.GetProjectDocumentNode().ProjectDocument);
					setupInterpolationMenu(menu, node.GetProjectDocumentNode().ProjectDocument);
					menu.Items.Add(new Separator());
					setupCollapseAndExpandAll(menu, wnd, tree);
					menu.Items.Add(new Separator());
					menu.Items.Add(makeExportProfileDataMenuItem(node, wnd));
					return;
				} else if (node is SourceTreeSummedScanNode) {
					menu.Items.Add(makeProcessScanMenuItem(node, wnd));

					// The CommandParameter carries the summed scan itself, which
					// deleteSummedScan_Click reads to know what to remove.
					MenuItem deleteSummedScanMenu = new MenuItem();
					deleteSummedScanMenu.Header = Purifier.IDM_DELETE;
					deleteSummedScanMenu.CommandParameter = (node as SourceTreeSummedScanNode).SummedScan;
					deleteSummedScanMenu.Click += new RoutedEventHandler(deleteSummedScan_Click);
					menu.Items.Add(deleteSummedScanMenu);
					menu.Items.Add(makeExportProfileDataMenuItem(node, wnd));
					return;
				} else if (node is SourceTreeCalibrationNode || node is SourceTreeNLNode || node is SourceTreeNGNode || (node is SourceTreeMSNode && node.GetSource().Format != mdroapi.mdroDataSourceFormat_e.mdroDataSourceFormatText)) {
					menu.Items.Add(makeExportProfileDataMenuItem(node, wnd));
					return;
				} else if (node is SourceTreeRawFileNode) {
					// A raw file node offers only saving its peak list collection.
					menu.Items.Add(makeSavePeakListCollectionMenuItem(node, wnd));
					return;
				} else { // SourceTreeMSNode and derived classes
					// Remaining nodes get processing first, then export.
					menu.Items.Add(makeProcessScanMenuItem(node, wnd));
					menu.Items.Add(makeExportProfileDataMenuItem(node, wnd));
				}
			}
		}

		/// <summary>
		/// Adds an Interpolation submenu with two checkable items bound two-way to TicPrefs flags.
		/// UpdateSourceTrigger.PropertyChanged writes each toggle straight into the prefs, so no
		/// Click or Checked handler is needed. The binding source is the prefs object reached
		/// through the document's project manager at build time.
		/// </summary>
		static void setupInterpolationMenu(ContextMenu menu, GUIProjectDocument document) {
			MenuItem interpolateMenu = new MenuItem();
			interpolateMenu.Header = Purifier.TXT_INTERPOLATION;
			menu.Items.Add(interpolateMenu);

			MenuItem interpolateDepMenu = new MenuItem();
			interpolateDepMenu.Header = Purifier.TXT_DEPENDENT_SCANS;
			interpolateDepMenu.IsCheckable = true;
			interpolateDepMenu.SetBinding(MenuItem.IsCheckedProperty, new Binding("InterpolateDepScans") {
				Source = document.ProjectManager.DistillerData.TicPrefs,
				Mode = BindingMode.TwoWay,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
			});
			interpolateMenu.Items.Add(interpolateDepMenu);

			MenuItem interpolateCalibMenu = new MenuItem();
			interpolateCalibMenu.Header = Purifier.TXT_CALIBRATION_SCANS;
			interpolateCalibMenu.IsCheckable = true;
			interpolateCalibMenu.SetBinding(MenuItem.IsCheckedProperty, new Binding("InterpolateCalibScans") {
				Source = document.ProjectManager.DistillerData.TicPrefs,
				Mode = BindingMode.TwoWay,
				UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
			});
			interpolateMenu.Items.Add(interpolateCalibMenu);
		}

		/// <summary>
		/// Adds a Unit submenu with one checkable item per TIC unit: counts, time, scan number and
		/// duty cycle. Each item's initial check state is computed from the document's TicPrefs.
		/// Its CommandParameter carries the document and the unit, which ticUnit_Checked uses to
		/// write the choice back. Nothing here unchecks the other items when one is checked.
		/// </summary>
		static void setupTICUnitsMenu(ContextMenu menu, GUIProjectDocument document) {
			MenuItem unitsMenu1 = new MenuItem();
			unitsMenu1.Header = Purifier.TXT_UNIT;
			menu.Items.Add(unitsMenu1);

			MenuItem countsMenu = new MenuItem();
			countsMenu.Header = ScanViewLib.UnitTypes.Counts.ToDisplayString();
			countsMenu.IsCheckable = true;
			countsMenu.IsChecked = document.ProjectManager.DistillerData.TicPrefs.Units2 == (int)ScanViewLib.UnitTypes.Counts;
			countsMenu.CommandParameter = new Tuple<GUIProjectDocument, ScanViewLib.UnitTypes>(document, ScanViewLib.UnitTypes.Counts);
			// The handler is attached after IsChecked is set, so setting the initial state does
			// not raise Checked and does not rewrite the prefs.
			countsMenu.Checked += new RoutedEventHandler(ticUnit_Checked);
			unitsMenu1.Items.Add(countsMenu);

			MenuItem timeMenu = new MenuItem();
			timeMenu.Header = ScanViewLib.UnitTypes.Time.ToDisplayString();
			timeMenu.IsCheckable = true;
			timeMenu.IsChecked = document.ProjectManager.DistillerData.TicPrefs.GetUnits() == ScanViewLib.UnitTypes.Time;
			timeMenu.CommandParameter = new Tuple<GUIProjectDocument, ScanViewLib.UnitTypes>(document, ScanViewLib.UnitTypes.Time);
			timeMenu.Checked += new RoutedEventHandler(ticUnit_Checked);
			unitsMenu1.Items.Add(timeMenu);

			MenuItem scanNumMenu = new MenuItem();
			scanNumMenu.Header = ScanViewLib.UnitTypes.ScanNum.ToDisplayString();
			scanNumMenu.IsCheckable = true;
			scanNumMenu.IsChecked = document.ProjectManager.DistillerData.TicPrefs.GetUnits() == ScanViewLib.UnitTypes.ScanNum;
			scanNumMenu.CommandParameter = new Tuple<GUIProjectDocument, ScanViewLib.UnitTypes>(document, ScanViewLib.UnitTypes.ScanNum);
			scanNumMenu.Checked += new RoutedEventHandler(ticUnit_Checked);
			unitsMenu1.Items.Add(scanNumMenu);

			MenuItem dutyCycleMenu = new MenuItem();
			dutyCycleMenu.Header = ScanViewLib.UnitTypes.DutyCycle.ToDisplayString();
			dutyCycleMenu.IsCheckable = true;
			dutyCycleMenu.IsChecked = document.ProjectManager.DistillerData.TicPrefs.GetUnits() == ScanViewLib.UnitTypes.DutyCycle;
			dutyCycleMenu.CommandParameter = new Tuple<GUIProjectDocument, ScanViewLib.UnitTypes>(document, ScanViewLib.UnitTypes.DutyCycle);
			dutyCycleMenu.Checked += new RoutedEventHandler(ticUnit_Checked);
			// Duty cycle is disabled only for a multifile document whose project manager is not an
			// independent multifile. A single-file document, or an independent multifile, leaves
			// it enabled.
			if (document.IsMultifile && !document.ProjectManager.IsIndependentMultifile) {
				dutyCycleMenu.IsEnabled = false;
			}
			unitsMenu1.Items.Add(dutyCycleMenu);
		}

		/// <summary>
		/// Runs only when an item becomes checked; unchecking raises a different event, so it never
		/// resets the unit. Senders that are not menu items, or whose CommandParameter is not a
		/// document and unit pair, are ignored.
		/// </summary>
		static void ticUnit_Checked(object sender, RoutedEventArgs e) {
			if (sender is MenuItem && (sender as MenuItem).CommandParameter != null && (sender as MenuItem).CommandParameter is Tuple<GUIProjectDocument, ScanViewLib.UnitTypes>) {
				var tuple = (sender as MenuItem).CommandParameter as Tuple<GUIProjectDocument, ScanViewLib.UnitTypes>;
				// Item1 is the document and Item2 the unit chosen for this item, so checking the
				// time item, for example, calls SetUnits with UnitTypes.Time on that document's
				// prefs.
				tuple.Item1.ProjectManager.DistillerData.TicPrefs.SetUnits(tuple.Item2);
			}
		}
	}
}
