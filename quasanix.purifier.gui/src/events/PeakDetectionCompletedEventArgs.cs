using System;
using quasanix.purifier_api;

namespace quasanix.purifier.gui.events
{
    /// <summary>
    /// Describe the status of a completed peaklist 
    /// </summary>
    public partial class PeakDetectionCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Completed status
        /// </summary>
        public enum PeakListCompletionStatus_e
        {
            /// <summary>
            /// Default value, used when no status has been set.
            /// </summary>
            UNKNOWN = 0,

            /// <summary>
            /// Error occured during processing
            /// </summary>
            ERROR = 1,

            /// <summary>
            /// User cancelled processing
            /// </summary>
            CANCELLED = 2,

            /// <summary>
            /// Peaklist processing was successful
            /// </summary>
            COMPLETED = 3
        };

        /// <summary>
        /// Returns the completion status of a peaklist processing
        /// </summary>
        public PeakListCompletionStatus_e Status { get; private set; }

        /// <summary>
        /// One-based index of the project the completion applies to.
        /// </summary>
        public int ProjectIndex { get; private set; }

        /// <summary>
        /// The project manager whose peak detection finished.
        /// </summary>
        public IProjectManager Manager { get; private set; }

        /// <summary>
        /// Create completion status specifier
        /// </summary>
        /// <param name="manager">ProjectManager instance</param>
        /// <param name="status">Status of peaklist processing</param>
        public PeakDetectionCompletedEventArgs(IProjectManager manager, PeakListCompletionStatus_e status, int projectIndex = 1): base()
        {
            this.Manager = manager;
            this.Status = status;

            // An out-of-range index throws only for independent multifile managers. Any other
            // manager falls back to project 1. This check dereferences Manager, so a null manager
            // throws NullReferenceException.
            if (projectIndex < 1 || projectIndex > this.Manager.GetNumberOfProjects())
            {
                if (manager.IsIndependentMultifile)
                    throw new ArgumentOutOfRangeException("projectIndex");
                else
                    projectIndex = 1;
            }
            this.ProjectIndex = projectIndex;
        }
    }
}
