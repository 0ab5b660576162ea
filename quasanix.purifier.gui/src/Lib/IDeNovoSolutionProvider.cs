using quasanix.msparser;
using quasanix.purifier_api;
using quasanix.purifier_api.denovo;
using quasanix.purifier_api.Fragment;

namespace quasanix.purifier.gui.Lib
{
    /// <summary>
    /// Something that holds a de novo solution with the peak list it was found in.
    /// </summary>
    public interface IDeNovoSolutionProvider
    {
        ms_denovo_solution DeNovoSolution { get; }
        PeakList SolutionPeakList { get; }
        GUIProjectDocument Document { get; }
        ms_denovo_params DeNovoParameters { get; }
        PurifierIonSeriesCollection SelectedSeries { get; set; }
        DeNovoSearch DeNovoSearch { get; }
    }
}
