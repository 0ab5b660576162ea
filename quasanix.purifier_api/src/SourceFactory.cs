using quasanix.purifier_api.IndependentMultifile;

namespace quasanix.purifier_api
{
    /// <summary>
    /// Makes the source object of a project's data file: an IndependentMultifileSource when the
    /// project belongs to an independent multifile project, a Source otherwise.
    /// </summary>
    internal static class SourceFactory
    {
        internal static ISource CreateSource(Project project, int index, bool loaded)
        {
            if (project.ProjectManager.IsIndependentMultifile)
            {
                return new IndependentMultifileSource(project, index, loaded);
            }
            return new Source(project, index, loaded);
        }
    }
}
