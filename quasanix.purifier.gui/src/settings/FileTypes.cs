/*
 * Builds one shared catalogue of FileType descriptions, one for each FileType_e value except None,
 * and looks entries up either by enum value or by mdro data-source format. GetSupportedFileTypes
 * creates the instance on its first call and returns it after that, so every caller shares the
 * same FileType objects. This matters because FileType does not override Equals, so dictionaries
 * keyed by FileType compare by reference. Enumeration follows the order of Enum.GetValues, which
 * is ascending numeric value.
 */
using mdroapi;

using quasanix.purifier.gui.Lib;
using quasanix.purifier_api.internalclasses;

using System;
using System.Collections.Generic;
using System.Linq;

namespace quasanix.purifier.gui.settings
{
    /// <summary>
    /// Enumeration of all mass spec file types that the Distiller GUI can open.
    /// </summary>
    public class FileTypes : IEnumerable<FileType>
    {
        /// <summary>
        /// Enumeration of all possible file formats.
        /// </summary>
        public enum FileType_e
        {
            /// <summary>
            /// The values count up from None = 0 to MzXML = 12, and then BrukerBaf is pinned to 14.
            /// That leaves 13 unassigned and gives AgilentQtof 15, MzML 16, MasslynxMSE 17 and
            /// BrukerTIMS 18.
            /// </summary>
            None, Rover, Analyst, BrukerTrap, Masslynx, XCalibur, DataExplorer, AgilentTrap, 
            BrukerTof, Text, Kratos, LCMSSolution, MzXML, BrukerBaf = 14, AgilentQtof, MzML, MasslynxMSE,
            BrukerTIMS
        };
        private Dictionary<mdroDataSourceFormat_e, FileType> mdroDataFormats_;
        private static FileTypes supportedFileTypes_;
        private List<FileType> fileTypes_;
        private FileTypes()
        {
            fileTypes_ = new List<FileType>();
            mdroDataFormats_ = new Dictionary<mdroDataSourceFormat_e, FileType>();
            foreach (FileType_e type in Enum.GetValues(typeof(FileType_e)))
            {
                if (type == FileType_e.None) // ignore
                    continue;

                FileType fileType = new FileType(type);
                fileTypes_.Add(fileType);
                if (fileType.MdroFormat.HasValue)
                {
                    // Dictionary.Add throws if a key already exists, so two FileType_e values
                    // giving the same mdro format would make the constructor throw.
                    mdroDataFormats_.Add(fileType.MdroFormat.Value, fileType);
                }
            }
        }

        public static FileTypes GetSupportedFileTypes()
        {
            if (supportedFileTypes_ == null)
                supportedFileTypes_ = new FileTypes();
            return supportedFileTypes_;
        }

        /// <summary>
        /// Returns null for any mdro format that no FileType claimed.
        /// </summary>
        public FileType GetMdroDataFormatFileType(mdroDataSourceFormat_e format)
        {
            if ((mdroDataFormats_ != null) &&
               (mdroDataFormats_.ContainsKey(format)))
                return mdroDataFormats_[format];
            return null;
        }

        public FileType GetFileType(FileType_e format)
        {
            // A linear scan of the list, returning the first match. FileType_e.None has no entry,
            // so it gives null.
            return this.Where(type => type.FileFormat == format).FirstOrDefault();
        }

        #region IEnumerable<FileType> implementation
        public IEnumerator<FileType> GetEnumerator()
        {
            return fileTypes_.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return fileTypes_.GetEnumerator();
        }
        #endregion
    }
}
