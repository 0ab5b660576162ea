/*
 * Event arguments that name the peak whose ignore flag changed.
 */
using System;
using quasanix.purifier_api;

namespace quasanix.purifier.gui.Events
{
    public partial class PeakIgnoredEvent : EventArgs
    {
        /// <summary>
        /// The peak whose ignore flag changed.
        /// </summary>
        public Peak Source { get; private set; }

        /// <summary>
        /// Reads the flag from the peak on each access, so it reflects the peak's current state.
        /// </summary>
        public bool IsIgnored
        {
            get { return Source.ignore; }
        }

        public PeakIgnoredEvent( Peak source )
        {
            Source = source;
        }
    }
}
