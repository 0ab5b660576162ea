using quasanix.purifier.gui.Utilities;
using PurifierApiExtensionMethods;
using System.Windows;

namespace quasanix.purifier.gui.Help
{
    public static class HelpExtensionMethods
    {
        public static bool HasHelpString(this object obj)
        {
            // Non-DependencyObject inputs short-circuit to false before FindHelp runs, so only
            // dependency objects with non-blank help text count.
            return obj is DependencyObject && !(obj as DependencyObject).FindHelp().IsNullOrWhiteSpace();
        }

        public static string GetHelpString(this object obj)
        {
            if(HasHelpString(obj))
            {
                // FindHelp runs a second time here, after the check above.
                return (obj as DependencyObject).FindHelp();
            }

            // Objects without usable help get an empty string instead.
            return string.Empty;
        }
    }
}
