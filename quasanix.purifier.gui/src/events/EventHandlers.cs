/*
 * Declares the delegate types for the GUI's own events and callbacks, spread over the
 * quasanix.purifier.gui, quasanix.purifier.gui.events and quasanix.purifier.gui.Help namespaces.
 * Each names its event-args type; the bodies live wherever handlers are written.
 */
using System;
using quasanix.purifier.gui.events;
using quasanix.purifier.gui.Events;
using quasanix.purifier.gui.Trees;

namespace quasanix.purifier.gui
{
    // The event and callback signatures of the GUI's own events (their EventArgs are in events/).
    public delegate void RequestGUIRefreshHandler(object sender, EventArgs e);
    public delegate void PeakIgnoredHandler(object sender, PeakIgnoredEvent e);
    public delegate void ArrangeMDIWindowsHandler(object sender, ArrangeMDIWindowsEventArgs args);
    public delegate void MouseDirectlyOverChangedHandler(object sender, MouseDirectlyOverChangedEventArgs args);
    public delegate void TreeTooltipEventHandler(object sender, TreeTooltipEventArgs args);
    public delegate void TreeNodeExpansionEventHandler(object sender, TreeNodeExpansionEventArgs args);
    public delegate void TreeNodeSelectionEventHandler(object sender, NodeEventArgs args);
    /// <summary>
    /// Returns the match result and also reports searchChildNodes through an out parameter, which
    /// the handler must assign before returning.
    /// </summary>
    public delegate bool NodeSearchMatchHandler(IPurifierTreeNode node, out bool searchChildNodes);
    /// <summary>
    /// Receives both the new and the old value, so a check can compare them.
    /// </summary>
    public delegate bool IsItemValueValidHandler(PurifierTreeViewItem item, object value, object oldValue);
}

namespace quasanix.purifier.gui.events
{
    public delegate void PeakDetectionCompletedHandler(object sender, PeakDetectionCompletedEventArgs args);
}

namespace quasanix.purifier.gui.Help
{
    public delegate void HelpRequestHandler(object sender, HelpEventArgs args);
}
