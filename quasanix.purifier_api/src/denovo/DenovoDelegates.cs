using System;
using quasanix.purifier_api.Events;
using quasanix.purifier_api.Utils;
using quasanix.denovo;

namespace quasanix.purifier_api.denovo
{
    /// <summary>
    /// Delegate invoced upon calling EnqueDeNovoQueries method.
    /// </summary>
    /// <param name="owner">Project to performe De Novo calculations</param>
    /// <param name="index">Index of the project</param>
    /// <param name="precursorIndex">The API creates a new peaklist from precursorIndex due to selection of spectra for processing.</param>
    /// <param name="queue">Queue loaded with DeNovo queries as a result of method execution.</param>
    /// <returns>New peaklist created for the DeNovo caclulations.</returns>
    /// <seealso cref="EnqueDenovoQueriesHandler"/>
    public delegate PeakList EnqueDenovoQueriesHandler(Project owner, int index, int precursorIndex, ref QueueWrapper<KeepAliveWrapper<DenovoQuery>> queue, params DenovoEngine[] engines);

    /// <summary>
    /// Delegate invoked at the end of processing PeakList asynchronously.
    /// </summary>
    /// <param name="success">Outcome validity.</param>
    /// <seealso cref="DeNovoQueueFinishedHandler"/>
    public delegate void DeNovoQueueFinishedHandler(bool? success);

    /// <summary>
    /// Delegate invoked upon the end of procesing DeNovo algorithm on all PeakLists.
    /// </summary>
    /// <param name="peakLists">Collection of peal lists.</param>
    /// <param name="success">True if the algorithm completed with no errors, false otherwise and null if unkonwn.</param>
    /// <seealso cref="PeakListsDeNovoFinished"/>
    public delegate void PeakListsDeNovoFinished(PeakLists peakLists, bool? success);

    /// <summary>
    /// Invoked at the end of processing the DeNovo algorithm for a single PeakList.
    /// </summary>
    /// <param name="peakList">Peaklist to query.</param>
    /// <param name="success">True if the algorithm completed successfully, false otherwise and null if unkonwn.</param>
    /// <seealso cref="PeakListDeNovoFinished"/>
    public delegate void PeakListDeNovoFinished(PeakList peakList, bool? success);
}
