/*
 * Builds and opens WPF context menus for right-clicks on scan viewer controls and on the
 * application's trees, as extension methods. A right-click on a peak or sequence-tag segment gets
 * an edit menu. A right-click on the viewer background gets a TIC/XIC menu or a menu chosen by the
 * pane's spectrum source. A tree right-click gets a menu chosen by tree type, after viewer-mode
 * filtering and after switching to the node's project document. Each item carries its target in
 * CommandParameter, often as a Tuple, and the static click handlers cast it back, so the shape
 * stored when building must match the cast in the handler. A menu is shown by assigning it to the
 * host's ContextMenu and setting IsOpen.
 */
using AxScanViewLib;
using quasanix.msparser;
using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.Menus;
using quasanix.purifier.gui.resources;
using quasanix.purifier.gui.ScanView;
using quasanix.purifier.gui.settings;
using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Peptide;
using quasanix.purifier_api.Protein;
using quasanix.purifier_api.Results;
using quasanix.purifier_api.xic;
using mdroapi;
using PeakList = quasanix.purifier_api.PeakList;
using Scan = quasanix.purifier_api.Scan;
using PurifierApiExtensionMethods;
using RoverLibLib;
using ScanViewLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace quasanix.purifier.gui.Menus
{
  public static partial class TreeAndScanViewMenuHelper
  {
    #region ScanViewer MENUS
    /// <summary>
    /// Handles a right-click on a hit item in the viewer: e.type selects a peak menu or a
    /// sequence-tag menu, and any other hit type opens nothing. In viewer mode no menu is built at
    /// all.
    /// </summary>
    public static void ShowWpfContextMenu(this ScanViewAxWrapper scanViewer, _IScanViewerEvents_ItemRClickEvent e)
    {
      if (PurifierApiEnvironment.IsViewerMode)
        return;

      switch (e.type)
      {
        case HitTypes.PEAKLIST:
          {
            // e.iUnk holds the hit object as the interface matching the hit type, and e.iD is the
            // peak's index within this list.
            IPeakList peakList = (IPeakList)e.iUnk;
            GUIProjectDocument projectDocument = PurifierGUISettings.PurifierApplication.ScanViewManager.GetDocumentForScanViewer(scanViewer);
            // The document is needed for the sequence-tag items; without it the user is warned,
            // the error is logged and no menu opens, not even the delete and properties items.
            if (projectDocument == null)
            {
              PurifierGUISettings.PurifierApplication.DisplayWarningMessage(ErrorMessagesGUI.ERR_CANNOT_LOCATE_DOCUMENT_FOR_SCANVIEWER);
              PurifierGUISettings.PurifierApplication.LogMessage(ErrorMessagesGUI.ERR_CANNOT_LOCATE_DOCUMENT_FOR_SCANVIEWER, ms_loggingmonitor.Level_e.Level_Error);
              return;
            }

            ContextMenu cm = new ContextMenu();

            MenuItem menuItemDeletePeak = new MenuItem() { Header = Purifier.IDM_DELETE };
            // The delete item stores the peak object resolved now, while the properties item
            // stores the list plus the index, so the two handlers receive differently shaped
            // tuples.
            menuItemDeletePeak.CommandParameter = new Tuple<ScanViewAxWrapper, IPeak>(scanViewer, peakList.Peaks[e.iD]);
            menuItemDeletePeak.Click += scanViewDeletePeak_Click;
            cm.Items.Add(menuItemDeletePeak);

            MenuItem menuItemPeakProperties = new MenuItem() { Header = Purifier.IDM_PROPERTIES, CommandParameter = new Tuple<ScanViewAxWrapper, IPeakList, int>(scanViewer, peakList, e.iD) };
            menuItemPeakProperties.Click += scanViewPeakProperties_Click;
            cm.Items.Add(menuItemPeakProperties);

            // Sequence-tag items are appended to the same menu after delete and properties.
            projectDocument.SetupSequenceTagMenuItems(cm, scanViewer, e);

            // Assigning to the host's ContextMenu replaces any earlier menu, and setting IsOpen
            // opens it at once instead of waiting for WPF's own right-click handling.
            scanViewer.WFH.ContextMenu = cm;
            cm.IsOpen = true;
          }
          break;

        case HitTypes.SEQUENCETAG:
          {
            IRoverSeqTagSegment tagSegment = (IRoverSeqTagSegment)e.iUnk;

            ContextMenu cm = new ContextMenu();
            // A single tuple of segment, viewer and pane index is shared by all three items, so
            // the three handlers must cast to this same shape.
            Tuple<IRoverSeqTagSegment, ScanViewAxWrapper, int> contextMenuParams = new Tuple<IRoverSeqTagSegment, ScanViewAxWrapper, int>(tagSegment, scanViewer, e.pane);

            // Select is disabled when the segment is already in the selected state.
            MenuItem menuItemSelect = new MenuItem() { Header = resources.ScanView.IDM_SELECT, IsEnabled = !(tagSegment.State == SegmentState.ssSelected), CommandParameter = contextMenuParams };
            menuItemSelect.Click += selectSequenceTagSegment_Click;
            cm.Items.Add(menuItemSelect);

            MenuItem menuItemDelete = new MenuItem() { Header = resources.ScanView.IDM_DELETE, CommandParameter = contextMenuParams };
            menuItemDelete.Click += deleteSequenceTagSegment_Click;
            cm.Items.Add(menuItemDelete);

            // Extend is a checkable item that shows the segment's current Extended state, and it
            // is disabled when the segment reports it cannot be extended.
            MenuItem menuItemExtend = new MenuItem() { Header = resources.ScanView.IDM_EXTEND, IsCheckable = true, IsChecked = tagSegment.Extended, IsEnabled = tagSegment.CanExtend, CommandParameter = contextMenuParams };
            menuItemExtend.Click += extendSequenceTagSegment_Click;
            cm.Items.Add(menuItemExtend);

            scanViewer.WFH.ContextMenu = cm;
            cm.IsOpen = true;
          }
          break;
      }
    }


    /// <summary>
    /// Handles a right-click on the viewer background. TIC views get a freshly built menu on each
    /// click; scan viewer panes get a menu picked by the clicked pane's spectrum source; any other
    /// viewer gets nothing.
    /// </summary>
    public static void ShowWpfContextMenu(this ScanViewAxWrapper scanViewer, _IScanViewerEvents_MouseRUpEvent e)
    {
      if (scanViewer is PurifierTICView)
      {
        // Closing and dropping the previous menu makes each right-click build a new one that
        // reflects the current XIC list and settings.
        if (scanViewer.WFH.ContextMenu != null)
        {
          scanViewer.WFH.ContextMenu.IsOpen = false;
          scanViewer.WFH.ContextMenu = null;
        }

        if (scanViewer.WFH.ContextMenu == null || scanViewer is PurifierMultiTICView)
        {
          ContextMenu cm = new ContextMenu();

          // Item order is multi-TIC items first, then XIC items when the document has any XICs,
          // then TIC units, then interpolation.
          if (scanViewer is PurifierMultiTICView)
            setupMultiTICViewContextMenu(cm, scanViewer as PurifierMultiTICView, e);

          if (scanViewer.ProjectDocument.HasXICs)
            setupXICContextMenuItems(cm, scanViewer as PurifierTICView);

          setupTICUnitsMenu(cm, scanViewer.ProjectDocument);
          setupInterpolationMenu(cm, scanViewer.ProjectDocument);

          scanViewer.WFH.ContextMenu = cm;
        }
        scanViewer.WFH.ContextMenu.IsOpen = true;
        return;
      }

      // The bool passed to setupScanContextMenu is true for a Scan and for sources no test
      // matches, and false for summed scans and peak-list sources. The tests run in order, so a
      // source implementing several of these interfaces gets the first match; one that is both a
      // peptide and a protein source gets the peptide menu.
      if (scanViewer is ScanViewerPane)
      {
        ISpectrumSource source = (scanViewer as ScanViewerPane).GetSpectrumSourceForPane(e.pane);

        // A pane with no spectrum source opens no menu.
        if (source != null)
        {
          ContextMenu cm = new ContextMenu();
          if (source is Scan)
            setupScanContextMenu(cm, scanViewer as ScanViewerPane, e, true);
          else
          {
            if (source is SummedScan || source is PeakListTreeSummedScanNode)
              setupScanContextMenu(cm, scanViewer as ScanViewerPane, e, false);
            else
            {
              if (source is IPeptideSource)
                setupPeptideContextMenu(cm, scanViewer as ScanViewerPane, e);
              else
              {
                if (source is IProteinSource)
                  setupProteinContextMenu(cm, scanViewer as ScanViewerPane, e);
                else
                {
                  if (source is IDeNovoSolutionProvider)
                    setupDeNovoContextMenu(cm, scanViewer as ScanViewerPane, e);
                  else
                  {
                    if (source is IPeakListSource)
                      setupScanContextMenu(cm, scanViewer as ScanViewerPane, e, false);
                    else
                      setupScanContextMenu(cm, scanViewer as ScanViewerPane, e, true);
                  }
                }
              }
            }
          }

          // Quantitation display items are appended after the source-specific items, only when the
          // pane has a current MS1 quant match.
          ScanPane pane = (scanViewer as ScanViewerPane).GetRoverLibManagersForPane(e.pane);
          if (pane != null && pane.CurrentMS1QuantMatch != null)
            setupScanDPPSPPContextMenu(cm, scanViewer as ScanViewerPane, e);

          // An empty menu is not shown, and in that case the previously assigned ContextMenu is
          // left in place.
          if (cm.HasItems)
          {
            scanViewer.WFH.ContextMenu = cm;
            scanViewer.WFH.ContextMenu.IsOpen = true;
          }
        }
      }
    }

    /// <summary>
    /// The SPP toggle appears only for precursor quantitation, while the DPP toggle appears for any
    /// current match. Each "show peak list" item appears only while its display flag is on, and the
    /// DPP one also needs a non-null DPPPeakList. The pane and match are checked again here, so the
    /// method is harmless on its own.
    /// </summary>
    private static void setupScanDPPSPPContextMenu(ContextMenu menu, ScanViewerPane scanViewerPane, _IScanViewerEvents_MouseRUpEvent e)
    {
      ScanPane pane = scanViewerPane.GetRoverLibManagersForPane(e.pane);

      if (pane != null && pane.CurrentMS1QuantMatch != null)
      {
        if (pane.CurrentMS1QuantMatch.Search.QuantitationResults.IsPrecursor)
        {
          MenuItem menuItemDisplaySPP = new MenuItem() { Header = Purifier.IDM_SPP_QUANT_INFO, IsCheckable = true, IsChecked = pane.DisplaySPP, CommandParameter = pane };
          menuItemDisplaySPP.Click += displaySPP_Click;
          menu.Items.Add(menuItemDisplaySPP);
        }

        MenuItem menuItemDisplayDPP = new MenuItem() { Header = Purifier.IDM_DPP_QUANT_INFO, IsCheckable = true, IsChecked = pane.DisplayDPP, CommandParameter = pane };
        menuItemDisplayDPP.Click += displayDPP_Click;
        menu.Items.Add(menuItemDisplayDPP);

        if (pane.DisplaySPP)
        {
          MenuItem menuItemShowSPPPkl = new MenuItem() { Header = Purifier.IDM_SHOW_SPP_PEAKLIST, CommandParameter = pane };
          menuItemShowSPPPkl.Click += sppPeaklist_Click;
          menu.Items.Add(menuItemShowSPPPkl);
        }

        if (pane.DisplayDPP && pane.DPPPeakList != null)
        {
          MenuItem menuItemShowDPPPkl = new MenuItem() { Header = Purifier.IDM_SHOW_DPP_PEAKLIST, CommandParameter = pane };
          menuItemShowDPPPkl.Click += dppPeaklist_Click;
          menu.Items.Add(menuItemShowDPPPkl);
        }
      }
    }

    /// <summary>
    /// Wraps the pane's DPP peak list in a PeakList whose parent PeakLists belongs to the active
    /// project of the match's project manager. It then hands that list to the application's peak
    /// list table, which replaces whatever the table showed.
    /// </summary>
    private static void dppPeaklist_Click(object sender, RoutedEventArgs e)
    {
      ScanPane pane = (sender as MenuItem).CommandParameter as ScanPane;
      PeakListCollection pkls = new PeakListCollection();

      int activeProjectIndex = pane.CurrentMS1QuantMatch.Search.ProjectManager.GetProjectDocument().ActiveProjectIndex;

      PeakLists purifierPeaklist = new PeakLists(pane.CurrentMS1QuantMatch.Search.ProjectManager.GetProject(activeProjectIndex), null, null, -1, -1);
      PeakList purifierPeakList = new PeakList(pane.DPPPeakList, -1, 1, purifierPeaklist);

      PurifierGUISettings.PurifierApplication.PeakListTable.PurifierPeakList = purifierPeakList;
    }

    private static void sppPeaklist_Click(object sender, RoutedEventArgs e)
    {
      ScanPane pane = (sender as MenuItem).CommandParameter as ScanPane;
      PeakListCollection pkls = new PeakListCollection();

      int activeProjectIndex = pane.CurrentMS1QuantMatch.Search.ProjectManager.GetProjectDocument().ActiveProjectIndex;

      PeakLists purifierPeaklist = new PeakLists(pane.CurrentMS1QuantMatch.Search.ProjectManager.GetProject(activeProjectIndex), null, null, -1, -1);
      PeakList purifierPeakList = new PeakList(pane.SPPPeakList, -1, 1, purifierPeaklist);
      // Unlike the DPP handler, the pane's per-peak SPP selection flags are attached as a dynamic
      // field, so the table can show which SPP peaks are selected.
      purifierPeakList.SetDynamicFieldValue<List<bool>>(GUIPeak.PeakListSPPSelectedString, pane.SelectedSPPPeaks);

      PurifierGUISettings.PurifierApplication.PeakListTable.PurifierPeakList = purifierPeakList;
    }

    private static void displayDPP_Click(object sender, RoutedEventArgs e)
    {
      ScanPane pane = (sender as MenuItem).CommandParameter as ScanPane;
      // WPF flips IsChecked on a checkable item before raising Click, so this reads the state the
      // user just chose; the pane's quant match is then redrawn with it.
      pane.DisplayDPP = (sender as MenuItem).IsChecked;

      (pane.ScanView as ScanViewerPane).RefreshQuantMatch(pane.Pane);
    }

    private static void displaySPP_Click(object sender, RoutedEventArgs e)
    {
      ScanPane pane = (sender as MenuItem).CommandParameter as ScanPane;
      pane.DisplaySPP = (sender as MenuItem).IsChecked;

      (pane.ScanView as ScanViewerPane).RefreshQuantMatch(pane.Pane);
    }

    /// <summary>
    /// Adds a TIC toggle, then one submenu per XIC with hide/show, delete, export and copy. After a
    /// separator come the overlay and time-align toggles, then another separator and delete-all.
    /// </summary>
    private static void setupXICContextMenuItems(ContextMenu menu, PurifierTICView purifierTICView)
    {
      MenuItem menuItemTic = new MenuItem() { Header = Purifier.TXT_TIC, IsCheckable = true, IsChecked = purifierTICView.ShowTIC, CommandParameter = purifierTICView };
      menuItemTic.Click += tic_Click;
      menu.Items.Add(menuItemTic);

      foreach (XIC xic in purifierTICView.ProjectDocument.XICManager)
      {
        // The header is the XIC's component name, so two XICs with the same name get two
        // identical-looking submenus.
        MenuItem menuItemXIC = new MenuItem() { Header = xic.ComponentName };
        menu.Items.Add(menuItemXIC);

        // The manager and the XIC are paired because hiding, showing and deleting go through the
        // manager, while export and copy need only the XIC.
        Tuple<XICManager, XIC> paramter = new Tuple<XICManager, XIC>(purifierTICView.ProjectDocument.XICManager, xic);

        // The header shows Hide or Show from the state at build time; the handler checks the state
        // again when clicked.
        MenuItem hideOrShow = new MenuItem() { Header = (purifierTICView.ProjectDocument.XICManager.IsXICDisplayed(xic)) ? Purifier.IDM_HIDE : Purifier.IDM_SHOW, CommandParameter = paramter };
        hideOrShow.Click += hideOrShowXIC_Click;
        menuItemXIC.Items.Add(hideOrShow);

        MenuItem menuItemDelete = new MenuItem() { Header = Purifier.IDM_DELETE_XIC, CommandParameter = paramter };
        menuItemDelete.Click += deleteXIC_Click;
        menuItemXIC.Items.Add(menuItemDelete);

        MenuItem menuItemExportProfile = new MenuItem() { Header = Purifier.IDM_EXPORT_XIC_PROFILE, CommandParameter = xic };
        menuItemExportProfile.Click += exportXIC_Click;
        menuItemXIC.Items.Add(menuItemExportProfile);

        MenuItem menuItemCopyToClipboard = new MenuItem() { Header = Purifier.IDM_COPY_PROFILE, CommandParameter = xic };
        menuItemCopyToClipboard.Click += copyXICToClipboard_Click;
        menuItemXIC.Items.Add(menuItemCopyToClipboard);
      }

      menu.Items.Add(new System.Windows.Controls.Separator());

      MenuItem menuItemOverlayed = new MenuItem() { Header = Purifier.IDM_OVERLAYED, IsCheckable = true };
      // The overlay item has no Click handler; its two-way binding writes the checked state
      // straight to the view's IsOverlayed property as soon as it changes.
      menuItemOverlayed.SetBinding(MenuItem.IsCheckedProperty, new Binding("IsOverlayed") { Source = purifierTICView, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
      menu.Items.Add(menuItemOverlayed);

      // Alignment is enabled only for quantitation XICs whose method is replicate, or precursor
      // with elution shift allowed. The && short-circuits, so LoadedSearch is read only when
      // IsQuantitationXICs is true.
      MenuItem menuItemAlignMode = new MenuItem() { Header = Purifier.IDM_ALIGN_TIMEAXIS, IsCheckable = true, IsChecked = purifierTICView.ProjectDocument.XICManager.IsAlignMode, IsEnabled = purifierTICView.ProjectDocument.XICManager.IsQuantitationXICs && (purifierTICView.ProjectDocument.LoadedSearch.QuantitationResults.GetQuantitationMethod().IsReplicate() || (purifierTICView.ProjectDocument.LoadedSearch.QuantitationResults.GetQuantitationMethod().IsPrecursor() && purifierTICView.ProjectDocument.LoadedSearch.QuantitationResults.GetQuantitationMethod().getProtocol().getPrecursor().isAllowElutionShift())), CommandParameter = purifierTICView };
      // A disabled align item is shown unchecked even if align mode is on in the manager.
      if (!menuItemAlignMode.IsEnabled)
        menuItemAlignMode.IsChecked = false;
      menuItemAlignMode.Click += alignTime_Click;
      menu.Items.Add(menuItemAlignMode);

      menu.Items.Add(new System.Windows.Controls.Separator());

      MenuItem menuItemDeleteAll = new MenuItem() { Header = Purifier.IDM_DELETE_XICS, CommandParameter = purifierTICView.ProjectDocument.XICManager };
      menuItemDeleteAll.Click += deleteAllXIC_Click;
      menu.Items.Add(menuItemDeleteAll);
    }

    /// <summary>
    /// Toggles align mode, then re-applies the current quant match and scan so the view redraws
    /// them on the new time axis. XIC peak scan selection is suppressed throughout, and the finally
    /// block restores it even if a step throws.
    /// </summary>
    private static void alignTime_Click(object sender, RoutedEventArgs e)
    {
      var purifierTic = (sender as MenuItem).CommandParameter as PurifierTICView;
      purifierTic.SuppressXICPeakScanSelection = true;
      try
      {
        purifierTic.ProjectDocument.XICManager.IsAlignMode = !purifierTic.ProjectDocument.XICManager.IsAlignMode;

        Scan scan = purifierTic.CurrentScan;
        IQuantitationPeptideMatch match = purifierTic.ProjectDocument.CurrentQuantMatch;

        // The silent setter clears the match, so only the reassignment that follows goes through
        // the normal setter.
        purifierTic.ProjectDocument.SilentlySetCurrentQuantMatch(null);  //to make sure the match is revealed
        purifierTic.ProjectDocument.CurrentQuantMatch = match;

        purifierTic.CurrentScan = null;                                  //to make sure the match is revealed
        purifierTic.CurrentScan = scan;

        if (scan != null)
        {
          // Like the match and scan above, the cursor is first moved away and then set back to the
          // scan's id.
          purifierTic.ScanViewerTic.CursorPos = 0;
          // The cursor is only moved when a scan was current before the toggle.
          purifierTic.ScanViewerTic.CursorPos = scan.MdroScanId;
        }
        // Forces the TIC control to repaint after the cursor and axis changes.
        purifierTic.ScanViewerTic.Invalidate();
      }
      finally
      {
        purifierTic.SuppressXICPeakScanSelection = false;
      }

    }

    private static void copyXICToClipboard_Click(object sender, RoutedEventArgs e)
    {
      XIC xic = (sender as MenuItem).CommandParameter as XIC;
      xic.CopyProfileDataToClipboad();
    }

    private static void exportXIC_Click(object sender, RoutedEventArgs e)
    {
      XIC xic = (sender as MenuItem).CommandParameter as XIC;
      xic.Export();
    }

    private static void deleteXIC_Click(object sender, RoutedEventArgs e)
    {
      Tuple<XICManager, XIC> paramter = (sender as MenuItem).CommandParameter as Tuple<XICManager, XIC>;
      paramter.Item1.DeleteXIC(paramter.Item2);
    }

    private static void hideOrShowXIC_Click(object sender, RoutedEventArgs e)
    {
      Tuple<XICManager, XIC> paramter = (sender as MenuItem).CommandParameter as Tuple<XICManager, XIC>;
      // Acts on the state at click time, so a stale Hide/Show header still toggles correctly.
      if (paramter.Item1.IsXICDisplayed(paramter.Item2))
        paramter.Item1.HideXIC(paramter.Item2);
      else
        paramter.Item1.ShowXIC(paramter.Item2);
    }

    private static void deleteAllXIC_Click(object sender, RoutedEventArgs e)
    {
      XICManager manager = (sender as MenuItem).CommandParameter as XICManager;
      // Removes every XIC held by the document's manager, not just the displayed ones.
      manager.Clear();
    }

    private static void tic_Click(object sender, RoutedEventArgs e)
    {
      PurifierTICView ticView = (sender as MenuItem).CommandParameter as PurifierTICView;
      ticView.ShowTIC = (sender as MenuItem).IsChecked;
    }
    #endregion

    #region Tree MENUS
    /// <summary>
    /// Builds a menu only when a node was hit. Function nodes, and raw file nodes whose project has
    /// more than one source, get no menu in the source tree. In viewer mode most nodes are filtered
    /// out. Otherwise the node's project document is made active, the menu is built by tree type
    /// and shown only if it has items.
    /// </summary>
    public static void ShowWpfContextMenu(this IPurifierTree tree)
    {
      if (tree.HitNode != null)
      {
        ContextMenu cm = new ContextMenu();
        // The main window is looked up from the new menu; it is used to compare and switch the
        // active project document.
        IPurifierGUIApplication mainWindow = cm.FindParentWindow();

        IPurifierTreeNode node = tree.HitNode;

        if (tree.TreeType == TreeType_e.SourceTree && node is SourceTreeFunctionNode)
          return;

        // For example, a project with two sources gives no menu for its raw file nodes, while a
        // single-source project does.
        if (tree.TreeType == TreeType_e.SourceTree && node is SourceTreeRawFileNode && (node as SourceTreeRawFileNode).Source.Project.Sources.Count() > 1)
          return;

        //viewer mode constraints, NB need to pay attention to PROJECT root node enabling some context menu options.
        if (PurifierGUISettings.IsViewerMode && !(node is IProjectDocumentNode))
        {
          // In viewer mode the source tree allows only TIC nodes; project document nodes pass all
          // of these checks.
          if (tree.TreeType == TreeType_e.SourceTree)
          {
            if (!(node is SourceTreeTicNode))
              return;
          }
          else
          {
            if (tree.TreeType == TreeType_e.Precursor)
            {
              // In viewer mode the precursor tree allows only project manager nodes that have a
              // source and belong to an independent multifile project.
              if (node is PrecursorTreeProjectManagerNode)
              {
                if ((!(node as PrecursorTreeProjectManagerNode).HasSource) || !(node as PrecursorTreeProjectManagerNode).ProjectManager.IsIndependentMultifile)
                  return;
              }
              else
                return;
            }
            else
            {
              if (tree.TreeType == TreeType_e.PeakList)
              {
                // In viewer mode the peak-list tree allows only the five node kinds listed here.
                // Tree types not named in this block are not filtered.
                if (!((node is PeakListTreePeakListNode) || (node is PeakListTreeProjectNode) || (node is PeakListTreeMascotPeptideNode) || (node is PeakListTreeSequenceTagNode) || (node is PeakListTreeDeNovoSolutionNode)))
                  return;
              }
            }
          }
        }

        // The switch happens before the menu is built, so the setup methods see the node's
        // document as active. It also happens when the menu ends up empty.
        if (node.GetProjectDocumentNode().ProjectDocument != mainWindow.ActiveProjectDocument)
          mainWindow.SwitchProjectDocument(node.GetProjectDocumentNode().ProjectDocument, true);

        if (tree.TreeType == TreeType_e.Searches)
        {
          setupSearchesTreeMenu(cm, tree);
        }
        else
        {
          if (tree.TreeType == TreeType_e.PeakList)
          {
            setupPeakListTreeMenu(cm, tree);
          }
          else
          {
            if (tree.TreeType == TreeType_e.Precursor)
            {
              setupPrecursorTreeMenu(cm, tree);
            }
            else
            {
              if (tree.TreeType == TreeType_e.SourceTree)
              {
                setupSourceTreeMenu(cm, tree);
              }
              else
              {
                if (tree.TreeType == TreeType_e.Proteins)
                {
                  setupProteinsTreeMenu(cm, tree);
                }
                else
                {
                  if (tree.TreeType == TreeType_e.Calculator)
                  {
                    setupCalculatorTreeMenu(cm, tree);
                  }
                  else
                  {
                    // A tree type with no setup method gets one placeholder item labelled with the
                    // enum name.
                    cm.Items.Add(new MenuItem() { Header = tree.TreeType.ToString() });
                  }
                }
              }
            }
          }
        }

        // Nothing is shown when the setup method added no items.
        if (cm.Items.Count == 0)
          return;

        // Only WinForms-hosted trees can show the menu; any other implementation produces a
        // warning instead.
        if (tree is IPurifierWinFormsTree)
        {
          (tree as IPurifierWinFormsTree).WfhTree.ContextMenu = cm;
          (tree as IPurifierWinFormsTree).WfhTree.ContextMenu.IsOpen = true;
        }
        else
        {
          PurifierGUISettings.PurifierApplication.DisplayWarningMessage("Unknown IPurifierTree implementation");
        }
      }
    }
    #endregion
  }
}
