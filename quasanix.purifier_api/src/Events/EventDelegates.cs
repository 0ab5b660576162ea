/*
 * Declares the callback signatures used for progress weighting, peak-list creation flow control,
 * loading searches and peak lists, Mascot search notifications, save-as and silencing progress.
 */
using quasanix.purifier_api.progress;

namespace quasanix.purifier_api.Events
{
    public delegate double AdjustTotalPercentageHandler(PurifierAggregatingProgressWrapper source, PurifierProgressItem sender, ProgressEventArgs e);

    public delegate bool CreatePeakListsFlowControlHandler(bool loadingDataSource);

    public delegate void LoadNewSearchHandler(Search newSearch);

    public delegate void LoadPeakListsHandler(PeakLists peaklists);

    /// <summary>
    /// The completed and submitted handlers share MascotSearchSubmittedEventArgs, so one method can
    /// serve both.
    /// </summary>
    public delegate void MascotSearchCompletedEventHandler(object sender, MascotSearchSubmittedEventArgs e);

    public delegate void MascotSearchSubmittedEventHandler(object sender, MascotSearchSubmittedEventArgs e);

    public delegate bool ProjectManagerSaveAsHandler(IProjectManager manager, string filename);

    public delegate bool SilenceMDROProgressHandler();
}
