/*
 * Routes F1 help requests from WPF elements and WinForms dialogs into the single static
 * HelpRequest event, with a resolved help string carried in HelpEventArgs. WPF elements carry
 * their help in the HelpString attached property, set through SetHelpString, which for bar items
 * also records the first help seen for each content text. WinForms components have no attached
 * properties, so their strings live in a static dictionary keyed by component that
 * SetWinFormsHelpString fills and ClearWinFormsHelpString empties. Both request paths fall back to
 * DefaultHelp when nothing specific is found, and the WPF path first tries a per-type default.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using DevExpress.Xpf.Bars;
using quasanix.purifier_api;
using PurifierApiExtensionMethods;
using quasanix.purifier.gui.Utilities;

namespace quasanix.purifier.gui.Help
{
    /// <summary>
    /// Event payload for HelpRequest. The string is fixed at construction and may be DefaultHelp
    /// when nothing more specific was found.
    /// </summary>
    public class HelpEventArgs : System.EventArgs
    {
        public string HelpString { get; private set; }

        public HelpEventArgs(string helpString)
        {
            HelpString = helpString;
        }
    }

    public static partial class HelpProvider
    {
        /// <summary>
        /// Registered without metadata, so an element that never had SetHelpString called returns
        /// null from GetHelpString.
        /// </summary>
        public static readonly DependencyProperty HelpStringProperty = DependencyProperty.RegisterAttached("HelpString", 
            typeof(string), typeof(HelpProvider));


        public static string DefaultHelp { get; set; }


        /// <summary>
        /// Help for WinForms components, keyed by the component instance. An entry stays until
        /// ClearWinFormsHelpString removes it.
        /// </summary>
        private static Dictionary<Component, string> winFormsHelpString { get; set; }


        /// <summary>
        /// Maps the Content or ActualContent text of a bar item to its help string. Only the first
        /// value per text is kept (see SetHelpString).
        /// </summary>
        private static Dictionary<string, string> contentToHelpLookup { get; set; }


        /// <summary>
        /// Fallback help per exact runtime type, used by executed when no help is found on the
        /// element or its parents.
        /// </summary>
        private static Dictionary<Type, string> typeDefaultHelp { get; set; }


        static HelpProvider()
        {
            // We need this helper to capture Help command requests from the UI and raise the
            // HelpRequest event for WPF.
            // Note that UnRegisterClassCommandBinding does not exist
            CommandManager.RegisterClassCommandBinding(typeof(FrameworkElement),
                new CommandBinding(ApplicationCommands.Help, executed, canExecute));

            // The dictionaries are created after the command binding, but both are in place before
            // any static member is used.
            winFormsHelpString = new Dictionary<Component, string>();
            contentToHelpLookup = new Dictionary<string, string>();
            typeDefaultHelp = new Dictionary<Type, string>();
        }


        /// <summary>
        /// Always true, so the Help command never greys out and executed runs even when HelpRequest
        /// has no subscriber.
        /// </summary>
        private static void canExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }


        public static void SetDefaultHelpForType(Type type, string value)
        {
            // A second call for the same type replaces the value. Lookup uses the exact runtime
            // type, so derived types do not inherit it.
            typeDefaultHelp[type] = value;
        }


        /// <summary>
        /// Called from when reloading dynamic content.
        /// </summary>
        public static void ResetHelpString(IBarItem item, IBarItem? parent = null)
        {
            if (item.HasHelpString())
            {
                // The item's own help string wins. The parent's is used only when the item has
                // none.
                SetHelpString(item as DependencyObject, item.GetHelpString());
            }
            else if (parent is not null && parent.HasHelpString())
            {
                SetHelpString(item as DependencyObject, parent.GetHelpString());
            }
            if (item.HasProperty("Items"))
            {
                object? items = item.GetPropertyValue("Items");
                // Only CommonBarItemCollection children are walked; any other Items value is left
                // alone. Each child is visited with this item as its parent.
                if (items is CommonBarItemCollection)
                {
                    foreach (IBarItem child in (items as CommonBarItemCollection)!)
                    {
                        ResetHelpString(child, item);
                    }
                }
            }
        }


        public static void SetHelpString(DependencyObject obj, string value)
        {
            // For bar items, the help is also indexed by the item's displayed content text,
            // besides being set as the attached property.
            if (obj.GetType().Namespace.EqualsIgnoreCase("DevExpress.Xpf.Bars"))
            {
                string? key = null;
                // Content is preferred; ActualContent is read only when there is no Content
                // property or its value is null.
                if (obj.HasProperty("Content") && obj.GetPropertyValue("Content") is not null)
                {
                    var content = obj.GetPropertyValue("Content");
                    if (content != null)
                    {
                        key = content.ToString();
                    }
                }
                else if (obj.HasProperty("ActualContent"))
                {
                    var content = obj.GetPropertyValue("ActualContent");
                    if (content != null)
                    {
                        key = content.ToString();
                    }
                }
                // Blank keys are skipped, and an existing key is never overwritten. Two items
                // labelled "Open" with helps "a" then "b" leave "Open" mapped to "a".
                if (!key.IsNullOrWhiteSpace() && !contentToHelpLookup.ContainsKey(key))
                {
                    contentToHelpLookup[key] = value;
                }
            }
            // Runs for every object, whether or not it is a bar item.
            obj.SetValue(HelpStringProperty, value);
        }



        /// <summary>
        /// The help string attached to the element itself (FindHelp searches its parents too).
        /// </summary>
        public static string GetHelpString(DependencyObject obj)
        {
            return obj.GetValue(HelpStringProperty) as string;
        }

        /// <summary>
        /// F1 on a WPF element: raises HelpRequest with the help of the element that has focus (or
        /// of its nearest parent with one), else the default help of its type, else DefaultHelp.
        /// </summary>
        private static void executed(object sender, ExecutedRoutedEventArgs e)
        {
            if (HelpRequest != null)
            {
                // OriginalSource is the element where F1 was pressed. Sender is only the element
                // whose class binding is handling the command.
                DependencyObject element = (e.OriginalSource as DependencyObject) ?? (sender as DependencyObject);
                string helpString = element != null ? element.FindHelp() : string.Empty;
                if (helpString.IsNullOrWhiteSpace() && element != null && typeDefaultHelp.ContainsKey(element.GetType()))
                {
                    helpString = typeDefaultHelp[element.GetType()];
                }
                if (helpString.IsNullOrWhiteSpace())
                {
                    helpString = DefaultHelp;
                }
                // Handling stops the routed command from bubbling to ancestor FrameworkElements,
                // whose class binding would raise HelpRequest again. Without subscribers it stays
                // unhandled and routing continues.
                e.Handled = true;
                HelpRequest(sender, new HelpEventArgs(helpString));
            }
        }

        public static string GetWinFormsHelpString(Component obj)
        {
            if (winFormsHelpString.ContainsKey(obj))
            {
                return winFormsHelpString[obj];
            }

            // Unregistered components get an empty string, which WinFormsHelp turns into
            // DefaultHelp.
            return string.Empty;
        }

        public static void SetWinFormsHelpString(Component obj, string value)
        {
            winFormsHelpString[obj] = value;
        }

        public static void ClearWinFormsHelpString(Component obj)
        {
            // A null component is ignored here, whereas Get and Set pass it to the dictionary,
            // which rejects a null key.
            if (obj != null)
            {
                if (winFormsHelpString.ContainsKey(obj))
                {
                    winFormsHelpString.Remove(obj);
                }
            }
        }

        /// <summary>
        /// Wires to WinForms HelpRequest events to raise normal WPF HelpRequest events with.
        /// the correct help string. Inspired by code mentioned in here:
        /// 
        /// http://stackoverflow.com/questions/364404/how-to-use-multiple-winform-helpher-file-in-a-wpf-project
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void WinFormsHelp(object sender, System.EventArgs e)
        {
            if (HelpRequest != null)
            {
                // Senders that are not components produce no HelpRequest at all.
                if (sender is System.ComponentModel.Component)
                {
                    string helpString = String.Empty;
                    if (sender != null)
                    {
                        helpString = HelpProvider.GetWinFormsHelpString(sender as Component);
                    }
                    if (helpString.IsNullOrWhiteSpace())
                    {
                        helpString = HelpProvider.DefaultHelp;
                    }
                    HelpRequest(sender, new HelpEventArgs(helpString));
                }
            }
        }

        /// <summary>
        /// Raised by both the WPF command path and the WinForms dialog path.
        /// </summary>
        public static event HelpRequestHandler HelpRequest;
    }
}
