using quasanix.purifier_api.config;

namespace quasanix.purifier_api.distillerdata
{
    /// <summary>
    /// A holder of the Mascot configuration files that tells where they were read from.
    /// </summary>
    public interface IConfigFilesSource
    {
        MascotConfigFiles.ConfigFileSources_e ConfigFileSource { get; }

        /// <summary>
        /// The places a caller may let the files be read from; OR-ed together they form the
        /// sourceFilesFrom mask of MascotConfigFiles.GetParams (the same bits as ConfigFileSources_e).
        /// </summary>
        public enum ConfigSourceOptions
        {
            /// <summary>The Mascot server's own configuration.</summary>
            MSCONFIG = (int)MascotConfigFiles.ConfigFileSources_e.MascotServer,
            /// <summary>The copy cached for this user.</summary>
            USER = (int)MascotConfigFiles.ConfigFileSources_e.CacheDirectory,
            /// <summary>The copy kept in a project file.</summary>
            ADHOCCONFIG = (int)MascotConfigFiles.ConfigFileSources_e.RovFile
        }
    }
}
