/*
 * FILENAME:    FileType.cs
 * 
 * DESCRIPTION: Class to describe each type of mass spec file that is readable in the GUI.
 *              This type will describe the file extension registry key, file dialog title
 *              and the file filter (e.g. *.wiff, *.raw, etc).
 */

using mdroapi;

using quasanix.purifier.gui.Lib;
using quasanix.purifier.gui.resources;
using quasanix.purifier_api.internalclasses;

using System.Linq;
using System.Text;

namespace quasanix.purifier.gui.settings
{
    /// <summary>
    /// Class to describe each type of file that is readable in the GUI.
    /// </summary>
    public class FileType
    {
        /// <summary>
        /// Set only in the constructor, so each instance keeps the one FileType_e it was built for.
        /// </summary>
        public FileTypes.FileType_e FileFormat { get; private set; }
        /// <summary>
        /// Backs FileFilter. It stays empty for every type whose switch case appends no filter, for
        /// example BrukerBaf, BrukerTrap, Masslynx, MasslynxMSE, AgilentTrap and AgilentQtof, so
        /// FileFilter then returns an empty string.
        /// </summary>
        private StringBuilder sbFilter_;
        public string FileFilter
        { 
            get { return sbFilter_.ToString(); }
            internal set
            {
                // Clears the existing builder's contents rather than replacing the builder, so the
                // setter swaps out the whole filter instead of adding to it.
                sbFilter_.Clear();
                sbFilter_.Append(value);
            }
        }
        /// <summary>
        /// The constructor sets regEntry_ and title_ to empty, but it never sets fallbackRegEntry_.
        /// That field therefore stays null for every type except MasslynxMSE.
        /// </summary>
        private string regEntry_, title_, fallbackRegEntry_;
        internal string RegistryKey
        {
            get { return regEntry_; }
        }

        /// <summary>
        /// RegistrySettings reads this name only when the primary RegistryKey gives an empty or
        /// missing value, so a null here means there is no fallback.
        /// </summary>
        internal string AlternativeRegistryKey
        {
            get { return fallbackRegEntry_; }
        }

        public string FileDialogTitle
        {
            get { return title_; }
        }

        /// <summary>
        /// Null when GetMdroFormat gives no mdro format for this type. FileTypes then leaves the
        /// type out of its reverse lookup by mdro format.
        /// </summary>
        private mdroDataSourceFormat_e? mdroFormat_;

        public mdroDataSourceFormat_e? MdroFormat
        {
            get { return mdroFormat_; }
        }

        /// <summary>
        /// Internal, so instances come from FileTypes, which builds one per FileType_e value except
        /// None. The switch below fills the dialog filter, the registry value name and the dialog
        /// title for each format.
        /// </summary>
        internal FileType(FileTypes.FileType_e type)
        {
            FileFormat = type;
            sbFilter_ = new StringBuilder();
            regEntry_ = string.Empty;
            title_ = string.Empty;
            mdroFormat_ = type.GetMdroFormat();
            switch (type)
            {
                case FileTypes.FileType_e.Rover:
                    // The filter takes the standard file-dialog form "description|pattern": the
                    // text before the bar is shown, and the text after it is matched.
                    sbFilter_.Append("Mascot Distiller (*.rov)|*.rov");
                    regEntry_ = "MascotDistillerFolder";
                    title_ = Purifier.IDS_SELECT_DISTILLER_FILE;
                    break;
                case FileTypes.FileType_e.Analyst:
                    sbFilter_.Append("Analyst (*.wiff)|*.wiff");
                    regEntry_ = "AnalystFolder";
                    title_ = Purifier.IDS_SELECT_ANALYST_FILE;
                    break;
                // No filter is appended here, so the dialog for this format gets an empty
                // FileFilter unless the internal setter supplies one.
                case FileTypes.FileType_e.BrukerBaf:
                    regEntry_ = "BrukerBafFolder";
                    title_ = Purifier.IDS_SELECT_BRUKERBAF_FILE;
                    break;
                case FileTypes.FileType_e.BrukerTIMS:
                    regEntry_ = "BrukerTDFFolder";
                    title_ = Purifier.IDS_SELECT_BRUKERTIMS_FILE;
                    break;
                case FileTypes.FileType_e.BrukerTof:
                    regEntry_ = "BrukerTofFolder";
                    title_ = Purifier.IDS_SELECT_BRUKER_XMASS_TOF_FILE;
                    break;
                case FileTypes.FileType_e.BrukerTrap:
                    regEntry_ = "BrukerFolder";
                    title_ = Purifier.IDS_SELECT_BRUKERTRAP_FILE;
                    break;
                case FileTypes.FileType_e.Masslynx:
                    regEntry_ = "MassLynxFolder";
                    title_ = Purifier.IDS_SELECT_MASSLYNX_FILE;
                    break;

                // Fall back to the MassLynx registry entry so that the last folder
                // used for MassLynx data is remembered for this file format as well.
                case FileTypes.FileType_e.MasslynxMSE:
                    regEntry_ = "MassLynxMSEFolder";
                    fallbackRegEntry_ = "MassLynxFolder";
                    title_ = Purifier.IDS_SELECT_MASSLYNX_MSE_FILE;
                    break;

                case FileTypes.FileType_e.XCalibur:
                    sbFilter_.Append("XCalibur (*.raw)|*.raw");
                    regEntry_ = "XCaliburFolder";
                    title_ = Purifier.IDS_SELECT_XCALIBUR_FILE;
                    break;
                case FileTypes.FileType_e.DataExplorer:
                    // Several patterns in one filter entry are separated by semicolons after the
                    // bar. This one entry matches any of the four extensions.
                    sbFilter_.Append("Data Explorer (*.dat,*.ms,*.spc,*.t2d)|*.dat;*.ms;*.spc;*.t2d");
                    regEntry_ = "DataExplorerFolder";
                    title_ = Purifier.IDS_SELECT_DATAEXPLORER_FILE;
                    break;
                case FileTypes.FileType_e.AgilentTrap:
                    regEntry_ = "AgilentFolder";
                    title_ = Purifier.IDS_SELECT_AGILENT_TRAP_FILE;
                    break;
                case FileTypes.FileType_e.AgilentQtof:
                    regEntry_ = "AgilentQTOF";
                    title_ = Purifier.IDS_SELECT_AGILENTQTOF_FILE;
                    break;
                case FileTypes.FileType_e.Text:
                    sbFilter_.Append("Text (*.txt)|*.txt");
                    regEntry_ = "TextFolder";
                    title_ = Purifier.IDS_SELECT_TEXT_FILE;
                    break;
                case FileTypes.FileType_e.Kratos:
                    // The compound pattern *.run.gz matches gzip-compressed run files alongside
                    // plain *.run files.
                    sbFilter_.Append("Shimadzu Axima (*.run,*.run.gz)|*.run;*.run.gz");
                    regEntry_ = "ShimadzuAximaFolder";
                    title_ = Purifier.IDS_SELECT_AXIMA_FILE;
                    break;
                case FileTypes.FileType_e.LCMSSolution:
                    sbFilter_.Append("Shimadzu LCMS-IT-TOF (*.lcd)|*.lcd");
                    regEntry_ = "ShimadzuLCMSSolutionFolder";
                    title_ = Purifier.IDS_SELECT_LCMSSOLUTION_FILE;
                    break;
                case FileTypes.FileType_e.MzXML:
                    sbFilter_.Append("mzXML (*.mzXML)|*.mzXML");
                    regEntry_ = "mzXMLFolder";
                    title_ = Purifier.IDS_SELECT_MZXML_FILE;
                    break;
                case FileTypes.FileType_e.MzML:
                    sbFilter_.Append("mzML (*.mzML)|*.mzML");
                    regEntry_ = "mzML";
                    title_ = Purifier.IDS_SELECT_MZML_FILE;
                    break;
                // Reached by None and by any enum value without a case. The filter, the registry
                // name and the title all stay empty, and AlternativeRegistryKey stays null.
                default:
                    break;
            }
        }
    }
}
