using System.Collections.Generic;
using quasanix.msparser;

namespace quasanix.purifier_api
{
    /// <summary>
    /// Provides an interface for defining modification objects used for display purposes in the GUI module.
    /// </summary>
    public interface IPurifierModification
    {
        /// <summary>
        /// Gets the modification title.
        /// </summary>
        string Title { get; }
        bool IsHidden { get; }
        string ListTitle { get; }
        string DisplayTitle { get; }
        List<char> ModifiedResidues { get; }
        List<double> NeutralLosses { get; }
        /// <summary>
        /// Position says where the modification applies, taking its values from the Mascot Parser
        /// MOD_TYPES enumeration.
        /// </summary>
        MOD_TYPES Position { get; }

        /// <summary>
        /// Returns true if modification can be applied as a fix.
        /// </summary>
        bool CanBeFixed();
    }
}
