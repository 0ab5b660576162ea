using System;

namespace quasanix.purifier_api.Events
{
    /// <summary>
    /// Raised when a search has been submitted to, or completed on, the search server: which
    /// project manager it belongs to, its task id (or peak list file), the progress job, whether
    /// it succeeded and whether it was the last of the searches submitted together.
    /// </summary>
    public class MascotSearchSubmittedEventArgs : EventArgs
    {
        public MascotSearchSubmittedEventArgs(IProjectManager projectManager, string taskId, long progressId, bool isValid, bool allSearchesCompleted)
        {
            ProjectManager = projectManager;
            TaskId = taskId;
            ProgressId = progressId;
            IsValid = isValid;
            AllSearchesCompleted = allSearchesCompleted;
        }

        public IProjectManager ProjectManager { get; private set; }
        public string TaskId { get; private set; }
        public long ProgressId { get; private set; }
        public bool IsValid { get; private set; }
        public bool AllSearchesCompleted { get; private set; }
    }
}
