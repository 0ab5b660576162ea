/*
 * Watches the docking panels of the parent application and turns close, visibility, move and
 * resize changes into calls on the parent. It runs in one of two modes, fixed in the constructor.
 * With no ScanViewManager, it tracks only the Closed property of three fixed panes. Otherwise it
 * keeps Closed, MDI location and MDI size notifiers for each panel in mdiPanelHelpers_. Close and
 * visibility changes of panels inside the MDI group raise an arrange event with the view kind;
 * location and size changes are written to the active project document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using DevExpress.Xpf.Docking;

using quasanix.purifier.gui.Utilities;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier.gui.Lib;

namespace quasanix.purifier.gui.Events
{
	public class PurifierGUIMDIViewBindingHelper : IDisposable
	{
		PropertyChangeNotifier ticHelper_ = null;
		PropertyChangeNotifier scanHelper_ = null;
		PropertyChangeNotifier peakListTableHelper_ = null;
		/// <summary>
		/// Holds three notifiers per registered panel. It is null in the fixed-pane mode, so
		/// RegisterNewMDIPanel and both release methods need the other mode.
		/// </summary>
		List<PropertyChangeNotifier> mdiPanelHelpers_ = null;

		public IPurifierGUIApplication ParentWindow { get; private set; }

		public PurifierGUIMDIViewBindingHelper(IPurifierGUIApplication parent)
		{
			ParentWindow = parent;

			if (ParentWindow.ScanViewManager == null)
			{
				// Fixed-pane mode: only the Closed property is tracked, so moves and resizes of
				// these panes are not stored in the document.
				ticHelper_ = new PropertyChangeNotifier(parent.PaneTicScanViewer, BaseLayoutItem.ClosedProperty);
				ticHelper_.ValueChanged += (ticHelper__ValueChanged);
				parent.PaneTicScanViewer.IsVisibleChanged += paneTicScanViewer__IsVisibleChanged;

				// Scan View
				scanHelper_ = new PropertyChangeNotifier(parent.PaneRawScanViewer, BaseLayoutItem.ClosedProperty);
				scanHelper_.ValueChanged += (scanHelper__ValueChanged);
				parent.PaneRawScanViewer.IsVisibleChanged += paneRawScanViewer__IsVisibleChanged;

				// Peak List Table
				peakListTableHelper_ = new PropertyChangeNotifier(parent.PanePeakListTable, BaseLayoutItem.ClosedProperty);
				peakListTableHelper_.ValueChanged += (peakListTableHelper__ValueChanged);
				parent.PanePeakListTable.IsVisibleChanged += panePeakListTable__IsVisibleChanged;
			}
			else
			{
				mdiPanelHelpers_ = new List<PropertyChangeNotifier>();

				RegisterNewMDIPanel(parent.PanePeakListTable, PurifierMDIView_e.PEAKLISTTABLE);
				RegisterNewMDIPanel(parent.PaneMSMSFragmentationTable, PurifierMDIView_e.FRAGMENTATIONTABLE);
				// DIGESTTABLE matches no branch in RegisterNewMDIPanel, so only the location and
				// size of this pane are tracked.
				RegisterNewMDIPanel(parent.PaneProteinViewTable, PurifierMDIView_e.DIGESTTABLE);
			}

			// Subscribed in both modes, so window resizes can trigger a RESIZE arrange event.
			ParentWindow.ApplicationMainWindow.SizeChanged += parentWindow_SizeChanged;
		}

		internal void RegisterNewMDIPanel(DocumentPanel panel, PurifierMDIView_e mdiPanelType)
		{
			// The Closed notifier gets a per-kind handler below; the location and size notifiers
			// share location_ValueChanged whatever the kind.
			PropertyChangeNotifier closedHelper = new PropertyChangeNotifier(panel, BaseLayoutItem.ClosedProperty);

			PropertyChangeNotifier locationHelper = new PropertyChangeNotifier(panel, DocumentPanel.MDILocationProperty);
			locationHelper.ValueChanged += location_ValueChanged;

			PropertyChangeNotifier sizeHelper = new PropertyChangeNotifier(panel, DocumentPanel.MDISizeProperty);
			sizeHelper.ValueChanged += location_ValueChanged;

			// Kinds other than these four add no Closed or visibility handlers.
			if (mdiPanelType == PurifierMDIView_e.TIC)
			{
				closedHelper.ValueChanged += ticHelper__ValueChanged;
				panel.IsVisibleChanged += paneTicScanViewer__IsVisibleChanged;
			}
			else if (mdiPanelType == PurifierMDIView_e.SCAN)
			{
				closedHelper.ValueChanged += scanHelper__ValueChanged;
				panel.IsVisibleChanged += paneRawScanViewer__IsVisibleChanged;
			}
			else if (mdiPanelType == PurifierMDIView_e.PEAKLISTTABLE)
			{
				closedHelper.ValueChanged += peakListTableHelper__ValueChanged;
				panel.IsVisibleChanged += panePeakListTable__IsVisibleChanged;
			}
			else if (mdiPanelType == PurifierMDIView_e.FRAGMENTATIONTABLE)
			{
				closedHelper.ValueChanged += paneFragmentationTable__ValueChanged;
				panel.IsVisibleChanged += paneFragmentationTable__IsVisibleChanged;
			}

			// All three are stored so they can be found later by PropertySource and disposed.
			mdiPanelHelpers_.Add(closedHelper);
			mdiPanelHelpers_.Add(locationHelper);
			mdiPanelHelpers_.Add(sizeHelper);
		}

		internal void UnregisterMDIPanel(DocumentPanel panel)
		{
			IEnumerable<PropertyChangeNotifier> helpers = mdiPanelHelpers_.Where(n => n.PropertySource == panel);
			if (helpers != null)
			{
				// Prevent "Collection changed while being enumerated" error
				List<PropertyChangeNotifier> removeHelper = new List<PropertyChangeNotifier>(helpers);

				// Every visibility handler is removed, since the panel's kind is not passed in;
				// removing a handler that was never added does nothing.
				panel.IsVisibleChanged -= paneTicScanViewer__IsVisibleChanged;
				panel.IsVisibleChanged -= paneRawScanViewer__IsVisibleChanged;
				panel.IsVisibleChanged -= panePeakListTable__IsVisibleChanged;
				panel.IsVisibleChanged -= paneFragmentationTable__IsVisibleChanged;

				foreach (PropertyChangeNotifier h in removeHelper)
				{
					// Each notifier is stripped of every handler this class could have attached
					// before it is disposed.
					h.ValueChanged -= location_ValueChanged;
					h.ValueChanged -= ticHelper__ValueChanged;
					h.ValueChanged -= scanHelper__ValueChanged;
					h.ValueChanged -= peakListTableHelper__ValueChanged;
					h.ValueChanged -= paneFragmentationTable__ValueChanged;

					mdiPanelHelpers_.Remove(h);
					h.Dispose();
				}
			}
		}

		private void location_ValueChanged(object sender, EventArgs e)
		{
			//Get the view
			if (sender is PropertyChangeNotifier)
			{
				PropertyChangeNotifier n = sender as PropertyChangeNotifier;
				if (n.PropertySource is DocumentPanel)
				{
					DocumentPanel panel = ((n.PropertySource as DocumentPanel));
					// The panel is matched by reference against each known view to pick the
					// document slot, and a panel matching none is ignored. The peak list table is
					// saved under MSMS_ROVERVIEW.
					if (ParentWindow.TICView != null && n.PropertySource == ParentWindow.TICView.LayoutPanel)
					{
						ParentWindow.ActiveProjectDocument.UpdateMDILocation(DistillerDocument.ROVERVIEWS_e.TIC_ROVERVIEW, panel);
					}
					else if (ParentWindow.RawScanViewer != null && n.PropertySource == ParentWindow.RawScanViewer.LayoutPanel)
					{
						ParentWindow.ActiveProjectDocument.UpdateMDILocation(DistillerDocument.ROVERVIEWS_e.SCAN_ROVERVIEW, panel);
					}
					else if (n.PropertySource == ParentWindow.PanePeakListTable)
					{
						ParentWindow.ActiveProjectDocument.UpdateMDILocation(DistillerDocument.ROVERVIEWS_e.MSMS_ROVERVIEW, panel);
					}
					else if (n.PropertySource == ParentWindow.PaneMSMSFragmentationTable)
					{
						ParentWindow.ActiveProjectDocument.UpdateMDILocation(DistillerDocument.ROVERVIEWS_e.FRAGMENTS_ROVERVIEW, panel);
					}
					else if (n.PropertySource == ParentWindow.PaneProteinViewTable)
					{
						ParentWindow.ActiveProjectDocument.UpdateMDILocation(DistillerDocument.ROVERVIEWS_e.PROTEIN_ROVERVIEW, panel);
					}
				}
			}
		}

		/// <summary>
		/// Unlike UnregisterMDIPanel, this removes only the visibility handler for the given kind,
		/// and it disposes the notifiers without detaching their ValueChanged handlers.
		/// </summary>
		internal void DeregisterMDIPanel(DocumentPanel panel, PurifierMDIView_e mdiPanelType)
		{
			List<PropertyChangeNotifier> helpers = mdiPanelHelpers_.Where(n => n.PropertySource == panel).ToList();
			if (helpers != null && helpers.Count() > 0)
			{
				foreach (PropertyChangeNotifier h in helpers)
				{
					mdiPanelHelpers_.Remove(h);
					h.Dispose();
				}
			}

			if (mdiPanelType == PurifierMDIView_e.TIC)
			{
				panel.IsVisibleChanged -= paneTicScanViewer__IsVisibleChanged;
			}
			else if (mdiPanelType == PurifierMDIView_e.SCAN)
			{
				panel.IsVisibleChanged -= paneRawScanViewer__IsVisibleChanged;
			}
			else if (mdiPanelType == PurifierMDIView_e.PEAKLISTTABLE)
			{
				panel.IsVisibleChanged -= panePeakListTable__IsVisibleChanged;
			}
			else if (mdiPanelType == PurifierMDIView_e.FRAGMENTATIONTABLE)
			{
				panel.IsVisibleChanged -= paneFragmentationTable__IsVisibleChanged;
			}
		}

		private void parentWindow_SizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Only resize the current group if there is at least one panel open
			if (!ParentWindow.PaneTicScanViewer.IsHiddenOrClosed() || !ParentWindow.PaneRawScanViewer.IsHiddenOrClosed())
			{
				// Resizes pass false as the ChangeZOrder flag.
				ParentWindow.RaiseArrangeMDIWindowsEvent(PurifierMDIView_e.RESIZE, sender, false);
			}
		}

		void paneFragmentationTable__IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (isInMDIGroup(sender))
			{
				// The flag passed on is the panel's new visibility; the Closed handlers below pass
				// !IsClosed instead.
				ParentWindow.RaiseArrangeMDIWindowsEvent(PurifierMDIView_e.FRAGMENTATIONTABLE, sender, (sender as DocumentPanel).IsVisible);
			}
		}

		void paneFragmentationTable__ValueChanged(object sender, EventArgs e)
		{
			if (isInMDIGroup(sender))
			{
				ParentWindow.RaiseArrangeMDIWindowsEvent(PurifierMDIView_e.FRAGMENTATIONTABLE, sender, !(sender as DocumentPanel).IsClosed);
			}
		}

		void panePeakListTable__IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (isInMDIGroup(sender))
			{
				ParentWindow.RaiseArrangeMDIWindowsEvent(PurifierMDIView_e.PEAKLISTTABLE, sender, (sender as DocumentPanel).IsVisible);
			}
		}

		void peakListTableHelper__ValueChanged(object sender, EventArgs e)
		{
			if (isInMDIGroup(sender))
			{
				ParentWindow.RaiseArrangeMDIWindowsEvent(PurifierMDIView_e.PEAKLISTTABLE, sender, !(sender as DocumentPanel).IsClosed);
			}
		}

		void paneRawScanViewer__IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (isInMDIGroup(sender))
			{
				ParentWindow.RaiseArrangeMDIWindowsEvent(PurifierMDIView_e.SCAN, sender, (sender as DocumentPanel).IsVisible);
			}
		}

		void scanHelper__ValueChanged(object sender, EventArgs e)
		{
			if (isInMDIGroup(sender))
			{
				ParentWindow.RaiseArrangeMDIWindowsEvent(PurifierMDIView_e.SCAN, sender, !(sender as DocumentPanel).IsClosed);
			}
		}

		void paneTicScanViewer__IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (isInMDIGroup(sender))
			{
				ParentWindow.RaiseArrangeMDIWindowsEvent(PurifierMDIView_e.TIC, sender, (sender as DocumentPanel).IsVisible);
			}
		}

		void ticHelper__ValueChanged(object sender, EventArgs e)
		{
			if (isInMDIGroup(sender))
			{
				ParentWindow.RaiseArrangeMDIWindowsEvent(PurifierMDIView_e.TIC, sender, !(sender as DocumentPanel).IsClosed);
			}
		}

		private bool isInMDIGroup(object panel)
		{
			// True only when the sender is a layout item listed directly in the MDI group's Items,
			// so panels docked elsewhere raise no arrange event.
			return ((panel is BaseLayoutItem) &&
					((ParentWindow.MdiGroup as LayoutGroup).Items.Contains<object>(panel)));
		}

		#region IDisposable Members

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Notifiers are released only when called from Dispose, and mdiPanelHelpers_ keeps its
		/// entries afterwards.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (ticHelper_ != null)
				{
					ticHelper_.Dispose();
				}

				if (scanHelper_ != null)
				{
					scanHelper_.Dispose();
				}

				if (peakListTableHelper_ != null)
				{
					peakListTableHelper_.Dispose();
				}

				if (mdiPanelHelpers_ != null)
				{
					foreach (PropertyChangeNotifier h in mdiPanelHelpers_)
					{
						h.Dispose();
					}
				}

			}
		}
		#endregion
	}
}
