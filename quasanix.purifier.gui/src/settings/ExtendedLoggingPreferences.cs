/*
 * Extends a LoggingPreferences, built from a source instance through the base constructor, with a
 * link to the DistillerData2 results file the settings belong to. Edits stay on this object until
 * CopyToSource writes each setting into the LoggingPrefs of the current results file. SaveAs does
 * the same for any path by briefly pointing RSTFile at the target file. IsLogLevelSet answers
 * per-source level queries from the bit masks held on this object.
 */
using Alphaleonis.Win32.Filesystem;
using quasanix.msparser;
using quasanix.purifier_api.distillerdata;

namespace quasanix.purifier.gui.settings
{
    public partial class ExtendedLoggingPreferences : LoggingPreferences
    {
        public ExtendedLoggingPreferences(LoggingPreferences source, DistillerData2 rstFile)
            : base(source)
        {
            RSTFile = rstFile;
        }

        /// <summary>
        /// The results file the settings belong to.
        /// </summary>
        public DistillerData2 RSTFile { get; private set; }

        public string RSTFileName
        {
            // Only the file name part of RSTFilePath, without its directory.
            get { return Path.GetFileName(RSTFile.RSTFilePath); }
        }

        public LoggingPreferences SourcePreferences
        {
            // Read from whichever RSTFile is current at the time of each access, which lets SaveAs
            // redirect CopyToSource by swapping RSTFile.
            get { return RSTFile.LoggingPrefs; }
        }

        /// <summary>
        /// Writes nine settings from this object into the current file's preferences; nothing
        /// reaches disk until the file is saved.
        /// </summary>
        internal void CopyToSource()
        {
            SourcePreferences.Logging = base.Logging;
            SourcePreferences.DeleteLogFile = base.DeleteLogFile;
            SourcePreferences.DisplayLogPane = base.DisplayLogPane;
            SourcePreferences.LogLevels = base.LogLevels;
            SourcePreferences.LogToFile = base.LogToFile;
            SourcePreferences.DistillerLogLevels = base.DistillerLogLevels;
            SourcePreferences.MDROLogLevels = base.MDROLogLevels;
            SourcePreferences.MSParserLogLevels = base.MSParserLogLevels;
            SourcePreferences.MSQuantLibLogLevels = base.MSQuantLibLogLevels;
        }

        internal bool SaveAs(string rstFilePath)
        {
            DistillerData2 originalFile = RSTFile;
            // string.Equals is an ordinal, case-sensitive compare, so only an identical path
            // reuses the current object; any other path gets its own DistillerData2 so the
            // settings land in the target file.
            RSTFile = RSTFile.RSTFilePath.Equals(rstFilePath) ? RSTFile : new DistillerData2(rstFilePath);
            CopyToSource();
            bool saved = RSTFile.SaveRSTFile(rstFilePath);
            // RSTFile points back at the original file once the save has run, whatever its result.
            RSTFile = originalFile;
            return saved;
        }

        public bool IsLogLevelSet(ms_loggingmonitor.Level_e lvl, ms_loggingmonitor.Source_e src = ms_loggingmonitor.Source_e.LOGGING_SOURCE_ALL)
        {
            // Tests the level's bit against the mask for the given source: Distiller and Distiller
            // GUI share DistillerLogLevels, and LOGGING_SOURCE_ALL and any unlisted source use
            // LogLevels. A non-zero AND with the mask gives true.
            switch (src)
            {
                case ms_loggingmonitor.Source_e.LOGGING_SOURCE_DISTILLER:
                case ms_loggingmonitor.Source_e.LOGGING_SOURCE_DISTILLER_GUI:
                    return (base.DistillerLogLevels & (int)lvl) > 0;
                case ms_loggingmonitor.Source_e.LOGGING_SOURCE_MDRO:
                    return (base.MDROLogLevels & (int)lvl) > 0;
                case ms_loggingmonitor.Source_e.LOGGING_SOURCE_MSPARSER:
                    return (base.MSParserLogLevels & (int)lvl) > 0;
                case ms_loggingmonitor.Source_e.LOGGING_SOURCE_MSQUANTLIB:
                    return (base.MSQuantLibLogLevels & (int)lvl) > 0;
                default:
                    return (base.LogLevels & (int)lvl) > 0;
            }
        }
    }
}
