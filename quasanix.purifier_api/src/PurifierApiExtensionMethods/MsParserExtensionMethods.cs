using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Alphaleonis.Win32.Filesystem;
using quasanix.msparser;
using quasanix.msquantlib;
using quasanix.purifier_api;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.legacy;
using quasanix.purifier_api.progress;
using quasanix.purifier_api.Protein;
using quasanix.purifier_api.Results;
using quasanix.purifier_api.tasks;
using quasanix.purifier_api.config;
using quasanix.purifier_api.resources;
using quasanix.purifier_api.Utils;
using Path = Alphaleonis.Win32.Filesystem.Path;
using VectorString = quasanix.msparser.VectorString;
using TaskNames = quasanix.purifier_api.tasks.TaskNames;

namespace PurifierApiExtensionMethods
{
    /// <summary>
    /// Extension methods to aid using msparser library from Purifier API
    /// </summary>
    public static class MsParserExtensionMethods
    {
        // NOTE:this file should only hold extensions methods defined for msparser objects
        //      the extensions for general purifier api objects should go in ExtensionMethods.cs
        //      we could in future split these extension methods in the assemblies they operate on
        //      but for now it is handy having everything together. Care must be taken to organise
        //      region inside the file in the order in which they correspond to assembly dependencies

        /// <summary>
        /// Logs a message to the logging monitor 
        /// </summary>
        /// <param name="loggingMonitor">The logging monitor</param>
        /// <param name="eSeverity">The severity level</param>
        /// <param name="eSource">The source</param>
        /// <param name="lMsgId">The message identifier</param>
        /// <param name="text">The message</param>
        /// <param name="contextId">The context id</param>
        /// <param name="srcFileName">The source file name</param>
        /// <param name="srcFileLineNum">The source file line number</param>
        public static void logMessage(this ms_loggingmonitor loggingMonitor, ms_loggingmonitor.Level_e eSeverity, ms_loggingmonitor.Source_e eSource, int lMsgId, string text,
            int contextId = 0, [CallerFilePath] string srcFileName = "", [CallerLineNumber] int srcFileLineNum = 0)
        {
            if (loggingMonitor != null)
            {
                loggingMonitor.logMessage(eSeverity, eSource, lMsgId, text, srcFileName, srcFileLineNum, contextId);
            }
        }

        /// <summary>
        /// msparser errors have a default constructor, and there is a static accessor to this object
        /// This method loops through all reported errors and logs them
        /// </summary>
        /// <param name="errors">The msparser errors object to log</param>
        /// <param name="clearErrors"></param>
        public static void LogAllErrors(this ms_errors errors, bool clearErrors = false)
        {
            if (errors != null)
            {
                var eh = errors.getErrorHandler();
                for (var i = 0; i < eh.getNumberOfErrors(); i++)
                {
                    // Only error-severity entries are logged, with fixed message id 262144.
                    if (eh.getErrorSeverity(i) == ms_log.msg_sev.msg_error) // Only log error - but msparser treats all messages as MSG_ERROR
                        logMessage(ms_loggingmonitor.getDefaultMonitor(), ms_loggingmonitor.Level_e.error, ms_loggingmonitor.Source_e.PurifierCore, 262144,
                            eh.getErrorString(i));
                }
                if (clearErrors)
                {
                    errors.clearAllErrors();
                }
            }
        }

        #region enzyme file

        /// <summary>
        /// Gets the enzyme file as a string
        /// </summary>
        /// <param name="enzymefile">The enzymefile to extract the string from</param>
        /// <param name="manager">IProjectManager object which holds the mascot config files logic</param>
        /// <returns>The enzyme file</returns>
        public static string ToString(this ms_enzymefile enzymefile, IProjectManager manager)
        {
            StringBuilder sb = new StringBuilder();
            if (enzymefile != null)
            {
                bool tempFile = false;
                string tempFilePath = null;

                // Use mascot.dat file if is is configured otherwise attempt to read from disk - if it exists
                if (manager.MascotConfigFiles.ConfigFileSource != MascotConfigFiles.ConfigFileSources_e.RovFile &&
                    File.Exists(enzymefile.getFileName()))
                {
                    tempFilePath = enzymefile.getFileName();
                }
                else // or dump to a temporary file
                {
                    var tf = manager.GetTempFileName();
                    enzymefile.setFileName(tf);
                    enzymefile.save_file();
                    tempFilePath = tf;
                    tempFile = true;
                }

                sb.Append(File.ReadAllText(tempFilePath));

                if (tempFile)
                {
                    File.Delete(tempFilePath);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Determines whether the specified msparser enzyme is the special case nocleave.
        /// </summary>
        /// <param name="enzyme">The enzyme.</param>
        /// <returns>True if the enzyme is nocleave, false otherwise</returns>
        public static bool IsNoCleave(this ms_enzyme enzyme)
        {
            // Treated as no-cleave when there is exactly one cutter whose restrict string is 26
            // characters long.
            return enzyme != null && enzyme.getNumberOfCutters() == 1 && enzyme.getRestrict(0).Length == 26;
        }

        #endregion

        #region config files

        /// <summary>
        /// Loads the content of the mas file from source
        /// </summary>
        /// <param name="masses">The masses</param>
        /// <param name="buffer">The buffer.</param>
        /// <returns>True if loaded, false otherwise</returns>
        public static bool ReadBuffer(this ms_masses masses, string buffer)
        {
            if (masses != null && !buffer.IsNullOrWhiteSpace())
            {
                ((ms_errors)masses).clearAllErrors();
                using (var tempFile = new TemporaryFile(".tmp"))
                {
                    File.WriteAllText(tempFile.FilePath, buffer);
                    masses.setFileName(tempFile.FilePath);
                    masses.read_file();
                }
                return ((ms_errors)masses).isValid();
            }
            return false;
        }

        /// <summary>
        /// Gets the mas file in string form in memory
        /// </summary>
        /// <param name="configFile">The configfile to extract the string from</param>
        /// <param name="manager">IProjectManager object which holds the mascot config files logic</param>
        /// <returns>The config file</returns>
        public static string SaveBuffer(this ms_masses configFile, IProjectManager manager)
        {
            StringBuilder sb = new StringBuilder();
            if (configFile != null)
            {
                bool tempFile = false;
                string tempFilePath = null;

                // Use mascot.dat file if is is configured otherwise attempt to read from disk - if it exists
                if (manager.MascotConfigFiles.ConfigFileSource != MascotConfigFiles.ConfigFileSources_e.RovFile &&
                    File.Exists(configFile.getFileName()))
                {
                    tempFilePath = configFile.getFileName();
                }
                else // or dump to a temporary file
                {
                    var tf = manager.GetTempFileName();
                    configFile.setFileName(tf);
                    configFile.save_file();
                    tempFilePath = tf;
                    tempFile = true;
                }

                sb.Append(File.ReadAllText(tempFilePath));

                if (tempFile)
                {
                    File.Delete(tempFilePath);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Gets the mascot.dat in string form in memory
        /// </summary>
        /// <param name="configFile">The configfile to extract the string from</param>
        /// <param name="manager">IProjectManager object which holds the mascot config files logic</param>
        /// <returns>The config file</returns>
        public static string SaveBuffer(this ms_datfile configFile, IProjectManager manager)
        {
            StringBuilder sb = new StringBuilder();
            if (configFile != null)
            {
                bool tempFile = false;
                string tempFilePath = null;

                // Use mascot.dat file if is is configured otherwise attempt to read from disk - if it exists
                if (manager.MascotConfigFiles.ConfigFileSource != MascotConfigFiles.ConfigFileSources_e.RovFile &&
                    File.Exists(configFile.getFileName()))
                {
                    tempFilePath = configFile.getFileName();
                }
                else // or dump to a temporary file
                {
                    var tf = manager.GetTempFileName();
                    configFile.setFileName(tf);
                    configFile.save_file();
                    tempFilePath = tf;
                    tempFile = true;
                }

                sb.Append(File.ReadAllText(tempFilePath));

                if (tempFile)
                {
                    File.Delete(tempFilePath);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Tries to get a string form of the features that are enabled in this viewer
        /// </summary>
        /// <param name="configFile">The msparser datfile object</param>
        /// <param name="featureList">A string value of the enabled features depending upon this viewer build</param>
        /// <returns>True if featureList is populated, false otherwise</returns>
        public static bool TryGetFeatures(this ms_datfile configFile, out string featureList)
        {
            featureList = null;
            var sb = new StringBuilder();
            var features = ms_purifierlic.getLicensedFeatures().GetLicFeatures();
            foreach (var f in features)
            {
                sb.AppendLine(string.Format("  {0}", f));
            }
            featureList = sb.ToString();
            return true;
        }

        /// <summary>
        /// Gets a string list of the features based upon the currently loaded dat file signature
        /// </summary>
        /// <param name="configFile">The dat file</param>
        /// <returns>A formatted list of the valid features</returns>
        public static string GetFeaturesText(this ms_datfile configFile)
        {
            var sb = new StringBuilder();

            sb.AppendLine(ms_purifierlic.getLicensedFeatures().getViewLicInfo());
            sb.AppendLine(ms_purifierlic.getLicensedFeatures().getNodeLocks());
            sb.AppendLine(ms_purifierlic.getLicensedFeatures().getSearchPaths());

            // No license information
            if (sb.ToString().IsNullOrWhiteSpace())
            {
                sb.Clear();
                sb.Append(PurifierRes.IDS_RUNNING_VIEWER_MODE);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Gets the fragmentation rules file in string form in memory
        /// </summary>
        /// <param name="configFile">The fragmentation rules file to extract the string from</param>
        /// <param name="manager">IProjectManager object which holds the mascot config files logic</param>
        /// <returns>The fragmentation rules file</returns>
        public static string SaveBuffer(this ms_fragrulesfile configFile, IProjectManager manager)
        {
            StringBuilder sb = new StringBuilder();
            if (configFile != null)
            {
                bool tempFile = false;
                string tempFilePath = null;

                // Use fragmentation_rules.txt file if is is configured otherwise attempt to read from disk - if it exists
                if (manager.MascotConfigFiles.ConfigFileSource != MascotConfigFiles.ConfigFileSources_e.RovFile &&
                    File.Exists(configFile.getFileName()))
                {
                    tempFilePath = configFile.getFileName();
                }
                else // or dump to a temporary file
                {
                    var tf = manager.GetTempFileName();
                    configFile.setFileName(tf);
                    configFile.save_file();
                    tempFilePath = tf;
                    tempFile = true;
                }

                sb.Append(File.ReadAllText(tempFilePath));

                if (tempFile)
                {
                    File.Delete(tempFilePath);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Gets the instruments that are present in this msparser FragRuleFile object 
        /// </summary>
        /// <param name="file">The file.</param>
        /// <returns>The list of valid instruments</returns>
        public static List<string> GetInstrumentNames(this ms_fragrulesfile file)
        {
            var instruments = new List<string>();
            for (int i = 0; i < file.getNumberOfInstruments(); i++)
            {
                instruments.Add(file.getInstrumentName(i));
            }
            return instruments;
        }

        /// <summary>
        /// Determines whether the fragmentation rules file holds an instrument of the given name (case insensitive)
        /// </summary>
        /// <param name="instruments">The fragmentation rules file.</param>
        /// <param name="instrumentName">The instrument name to look for.</param>
        /// <returns>True if the instrument is present, false otherwise</returns>
        public static bool Find(this ms_fragrulesfile instruments, string instrumentName)
        {
            if (instruments != null)
            {
                for (int i = 0; i < instruments.getNumberOfInstruments(); i++)
                {
                    if (instruments.getInstrumentName(i).EqualsIgnoreCase(instrumentName))
                    {
                        return true;
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Gets the entire taxonomy file as it is in memory as the mascot cgi process would see
        /// </summary>
        /// <param name="configFile">The taxonomy to extract the string from</param>
        /// <param name="manager">IProjectManager object which holds the mascot config files logic</param>
        /// <returns>The entire taxonomy file</returns>
        public static string SaveBuffer(this ms_taxonomyfile configFile, IProjectManager manager)
        {
            StringBuilder sb = new StringBuilder();
            if (configFile != null)
            {
                bool tempFile = false;
                string tempFilePath = null;

                // Use taxonomy.dat file if is is configured otherwise attempt to read from disk - if it exists
                if (manager.MascotConfigFiles.ConfigFileSource != MascotConfigFiles.ConfigFileSources_e.RovFile &&
                    File.Exists(configFile.getFileName()))
                {
                    tempFilePath = configFile.getFileName();
                }
                else // or dump to a temporary file
                {
                    var tf = manager.GetTempFileName();
                    configFile.setFileName(tf);
                    configFile.save_file();
                    tempFilePath = tf;
                    tempFile = true;
                }

                sb.Append(File.ReadAllText(tempFilePath));

                if (tempFile)
                {
                    File.Delete(tempFilePath);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Gets the modifications loaded in the mod_file in msparser as an xml string
        /// </summary>
        /// <param name="configFile">The modFile to extract the string from</param>
        /// <param name="manager">IProjectManager object which holds the mascot config files logic</param>
        /// <returns>The mod file as an xml string</returns>
        public static string SaveBuffer(this ms_modfile configFile, IProjectManager manager)
        {
            StringBuilder sb = new StringBuilder();
            if (configFile != null)
            {
                bool tempFile = false;
                string tempFilePath = null;

                // Use mod_file.xml file if is is configured otherwise attempt to read from disk - if it exists
                if (manager.MascotConfigFiles.ConfigFileSource != MascotConfigFiles.ConfigFileSources_e.RovFile &&
                    File.Exists(configFile.getFileName()))
                {
                    tempFilePath = configFile.getFileName();
                }
                else // or dump to a temporary file
                {
                    var tf = manager.GetTempFileName();
                    configFile.setFileName(tf);
                    configFile.save_file();
                    tempFilePath = tf;
                    tempFile = true;
                }

                sb.Append(File.ReadAllText(tempFilePath));

                if (tempFile)
                {
                    File.Delete(tempFilePath);
                }
            }
            return sb.ToString();
        }
        #endregion

        #region modifications

        /// <summary>
        /// Sets the modfile buffer to be the buffer string provided
        /// </summary>
        /// <param name="modFile">The modFile.</param>
        /// <param name="buffer">The buffer</param>
        /// <returns>True if the buffer has been read by exiued ms_modfile object, false otherwise</returns>
        public static bool ReadBuffer(this ms_modfile modFile, string buffer)
        {
            if (modFile != null && !buffer.IsNullOrWhiteSpace())
            {
                // Clears earlier errors so isValid reflects only this read.
                modFile.clearAllErrors();
                using (var tempFile = new TemporaryFile(".tmp"))
                {
                    File.WriteAllText(tempFile.FilePath, buffer);
                    modFile.setFileName(tempFile.FilePath);
                    modFile.read_file();
                    return modFile.isValid();
                }
            }
            return false;
        }

        /// <summary>
        /// Gets the modifications from ms_modfile object from it’s list of names
        /// </summary>
        /// <param name="modfile">modification file object</param>
        /// <param name="modificationNames">the list of modifications</param>
        /// <returns>The modifications vector</returns>
        public static ms_modvector GetModifications(this ms_modfile modfile, List<string> modificationNames)
        {
            var vec = new ms_modvector();
            foreach (var name in modificationNames)
            {
                var mod = modfile.getModificationByName(name);
                if (mod != null && !vec.Contains(mod))
                {
                    vec.appendModification(mod);
                }
            }
            return vec;
        }

        /// <summary>
        /// Gets the corresponding modification for a PurifierAminoAcid
        /// </summary>
        /// <param name="modfile">modfile object</param>
        /// <param name="aa">The modified amino acid from the legacy dat file</param>
        /// <returns>The corresponding modification</returns>
        public static ms_modification GetModification(this ms_modfile modfile, PurifierAminoAcid aa)
        {
            if (aa.IsModified)
            {
                for (int i = 0; i < modfile.getNumberOfModifications(); i++)
                {
                    var mod = modfile.getModificationByNumber(i);
                    if (mod.GetCleanTitle().Equals(aa.ModifiedName) && mod.isResidueModified(aa.Residue[0]))
                    {
                        return mod;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Finds modification using unimod titles
        /// </summary>
        /// <param name="modfile">The modification file.</param>
        /// <param name="unimodTitle">The unimod title.</param>
        /// <param name="residue">The residue.</param>
        /// <returns></returns>
        public static ms_modification GetModificationByUnimodName(this ms_modfile modfile, string unimodTitle, char residue)
        {
            for (int i = 0; i < modfile.getNumberOfModifications(); i++)
            {
                var mod = modfile.getModificationByNumber(i);
                if (mod.GetCleanTitle().EqualsIgnoreCase(unimodTitle) && mod.isResidueModified(residue))
                {
                    return mod;
                }
            }
            return null;
        }

        /// <summary>
        /// Tries to find the modification in the modification file based upon the title and residue
        /// </summary>
        /// <param name="modfile">The modification file</param>
        /// <param name="modTitle">The modification title</param>
        /// <param name="residue">The residue</param>
        /// <param name="modification">The modification</param>
        /// <returns></returns>
        public static bool TryFindModificationByName(this ms_modfile modfile, string modTitle, char residue, out ms_modification modification)
        {
            modification = null;
            if (modfile != null)
            {
                for (int i = 0; i < modfile.getNumberOfModifications(); i++)
                {
                    var mod = modfile.getModificationByNumber(i);
                    if (mod.isResidueModified(residue))
                    {
                        // Matching order is exact title, then clean title, then prefix; the first
                        // modification that matches any of them wins.
                        if (mod.getTitle().EqualsIgnoreCase(modTitle))
                        {
                            modification = mod;
                        }
                        else if (mod.GetCleanTitle().EqualsIgnoreCase(modTitle))
                        {
                            modification = mod;
                        }
                        else if (mod.getTitle().ToLower().StartsWith(modTitle.ToLower()))
                        {
                            modification = mod;
                        }
                    }
                    if (modification != null)
                    {
                        break;
                    }
                }
            }
            return modification != null;
        }

        /// <summary>
        /// Gets the residues the msparser modification applies to
        /// </summary>
        /// <param name="mod">The modification</param>
        /// <returns>An array of modified residues</returns>
        public static char[] Residues(this ms_modification mod)
        {
            var residues = new char[mod.getNumberOfModifiedResidues()];
            for (int i = 0; i < mod.getNumberOfModifiedResidues(); i++)
            {
                residues[i] = mod.getModifiedResidue(i);
            }
            return residues;
        }

        /// <summary>
        /// Gets a tidied version of the msparser modification title
        /// </summary>
        /// <param name="mod">The ms_modification</param>
        /// <returns>The clean title</returns>
        public static string GetCleanTitle(this ms_modification mod)
        {
            if (mod == null)
            {
                return String.Empty;
            }

            string title = mod.getTitle().Trim();
            var right = title.LastIndexOf(")");
            var left = title.LastIndexOf("(");
            // Strips a trailing parenthesised part, e.g. "Oxidation (M)" gives "Oxidation". left >
            // 1 keeps titles such as "(X)" intact.
            if (right == title.Length - 1 && left > 1)
            {
                title = title.Substring(0, left);
                title = title.Trim();
            }

            return title;
        }

        /// <summary>
        /// Gets the list of modification names contained within the ms_modvector
        /// </summary>
        /// <param name="vec">The vector of modifications</param>
        /// <param name="cleanTitle">Whether the modification names should be cleaned</param>
        /// <returns>The list of names as strings</returns>
        public static List<string> GetModificationNames(this ms_modvector vec, bool cleanTitle = false)
        {
            var names = new List<string>();
            if (vec != null)
            {
                var count = vec.getNumberOfModifications();
                for (int i = 0; i < count; i++)
                {
                    names.Add(cleanTitle ? vec.getModificationByNumber(i).GetCleanTitle() : vec.getModificationByNumber(i).getTitle());
                }
            }
            return names;
        }

        /// <summary>
        /// Determines whether the modification vector contains a modification
        /// </summary>
        /// <param name="vec">The vector</param>
        /// <param name="mod">The modification</param>
        /// <returns>
        ///   <c>true</c> if the specified vec contains mod; otherwise, <c>false</c>.
        /// </returns>
        public static bool Contains(this ms_modvector vec, ms_modification mod)
        {
            // vector.contains fails to determine if contained as vector<ms_modification*>
            // need to simulate it using this
            return vec != null && mod != null && vec.getModificationByName(mod.getTitle()) != null;
        }

        /// <summary>
        /// The index of a modification in a modificatin vector
        /// </summary>
        /// <param name="vec">The vector</param>
        /// <param name="mod">The modification</param>
        /// <returns>The index of the modification in the vector, otherwise -1</returns>
        public static int IndexOf(this ms_modvector vec, ms_modification mod)
        {
            if (Contains(vec, mod))
            {
                var count = vec.getNumberOfModifications();
                for (int i = 0; i < count; i++)
                {
                    if (vec.getModificationByNumber(i).getTitle().Equals(mod.getTitle()))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// The index of a modification in a modification vector
        /// </summary>
        /// <param name="vec">The vector</param>
        /// <param name="mod">The modification</param>
        /// <returns>The index of the modification,otherwise -1</returns>
        public static int IndexOf(this ms_modvector vec, string mod)
        {
            if (vec != null)
            {
                return vec.IndexOf(vec.getModificationByName(mod));
            }
            return -1;
        }

        #endregion

        #region peptides

        /// <summary>
        ///  Returns ion score rounded to nearest integer
        /// </summary>
        /// <param name="peptide"></param>
        /// <returns></returns>
        public static int IonsScore(this ms_peptide peptide)
        {
            // Adds 0.5 and truncates, e.g. 34.5 gives 35; negative scores round toward zero.
            return (int) (peptide.getIonsScore() + 0.5);
        }

        #endregion

        #region Quantitation Keys

        /// <summary>
        /// Determines whether an opaque string is set in the ms_peptide_quant_key object
        /// </summary>
        /// <param name="key">The ms_peptide_quant key</param>
        /// <returns>
        ///   <c>true</c> if an opaque string is set; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsOpaqueStringSet(this ms_peptide_quant_key key)
        {
            string osValue;
            // IMPORTANT using the method here that only checks for round(MNO) against now round(NO) has to be faster
            return key.getOpaqueString(out osValue);
        }

        /// <summary>
        /// Determines whether an id is set in the ms_peptide_quant_key object
        /// </summary>
        /// <param name="key">The ms_peptide_quant key</param>
        /// <returns>
        ///   <c>true</c> if an id is set; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsIdSet(this ms_peptide_quant_key key)
        {
            int idValue;
            // IMPORTANT using the method here that only checks for round(MNO) against now round(N)
            // ...has to be faster
            return key.getID(out idValue);
        }

        /// <summary>
        /// Determines whether an opaque string and id are set in the ms_peptide_quant_key object
        /// </summary>
        /// <param name="key">The ms_peptide_quant key</param>
        /// <returns>
        ///   <c>true</c> if both an opaque string and id are set; otherwise, <c>false</c>.
        /// </returns>
        public static bool AreOpaqueStringAndIdSet(this ms_peptide_quant_key key)
        {
            string osValue;
            int idValue;
            var os = key.getOpaqueStringAndID(out osValue, out idValue);

            if (os)
            {
                // A successful read is rejected when the ID is -1 or the string is empty, so
                // partial keys do not count.
                if (idValue == -1 || string.IsNullOrEmpty(osValue))
                {
                    os = false;
                }
            }
            return os;
        }

        /// <summary>
        /// Determines whether the query and rank are are set in the ms_peptide_quant_key object
        /// </summary>
        /// <param name="key">The ms_peptide_quant key</param>
        /// <returns>
        ///   <c>true</c> if the query and rank are set; otherwise, <c>false</c>.
        /// </returns>
        public static bool AreQueryAndRankSet(this ms_peptide_quant_key key)
        {
            int query, rank;
            return key.getQueryAndRank(out query, out rank);
        }

        /// <summary>
        /// Determines whether the query, rank and charge are set in the ms_peptide_quant_key object
        /// </summary>
        /// <param name="key">The ms_peptide_quant key</param>
        /// <returns>
        ///   <c>true</c> if the query, rank and charge are set; otherwise, <c>false</c>.
        /// </returns>
        public static bool AreQueryRankAndChargeSet(this ms_peptide_quant_key key)
        {
            if (!key.AreQueryAndRankSet())
            {
                return false;
            }

            int z;
            return key.getCharge(out z);
        }

        /// <summary>
        /// This extension method mimics the behaviour as performed in ms_quantitation.addPeptideQuant
        /// </summary>
        /// <param name="a">The key that is already present in the list</param>
        /// <param name="b">The key to check for presence in the list against 'a'</param>
        /// <param name="ms2">Should we perform the test as if it is ms_2 quant</param>
        /// <returns></returns>
        public static bool CompareEquals(this ms_peptide_quant_key a, ms_peptide_quant_key b, bool? ms2 = null)
        {
            // This extension method mimics the behaviour as performed in ms_quantitation.addPeptideQuant
            if (ReferenceEquals(a, b))
            {
                return true;
            }

            // the following tests are the same as the C++ implementation
            if (a == null || b == null)
            {
                return false;
            }

            int qa, qb, ra, rb;
            // In MS2 mode, query and rank alone decide when both keys have them.
            if (ms2.HasValue && ms2.Value)
            {
                if (a.getQueryAndRank(out qa, out ra) && b.getQueryAndRank(out qb, out rb))
                {
                    return qa == qb && ra == rb;
                }
            }

            // MS1
            if (a.AreOpaqueStringAndIdSet())
            {
                if (!b.AreOpaqueStringAndIdSet())
                {
                    return false;
                }

                int ia, ib;
                string sa, sb;
                if (a.getOpaqueStringAndID(out sa, out ia) && b.getOpaqueStringAndID(out sb, out ib))
                {
                    return ia == ib && sa == sb;
                }
            }
            else if (a.IsOpaqueStringSet())
            {
                if (b.IsOpaqueStringSet())
                {
                    // A key holding only a string never equals one that also holds an ID; the same
                    // applies the other way round below.
                    if (b.IsIdSet())
                    {
                        return false;
                    }

                    string sa, sb;
                    if (a.getOpaqueString(out sa) && b.getOpaqueString(out sb))
                    {
                        return sa == sb;
                    }
                }
            }
            else if (a.IsIdSet())
            {
                if (b.IsIdSet())
                {
                    if (b.IsOpaqueStringSet())
                    {
                        return false;
                    }

                    int ia, ib;
                    if (a.getID(out ia) && b.getID(out ib))
                    {
                        return ia == ib;
                    }
                }
            }
            else if (a.AreQueryRankAndChargeSet())
            {
                if (!b.AreQueryRankAndChargeSet())
                {
                    return false;
                }

                int za, zb;
                if (a.getQueryAndRank(out qa, out ra) && a.getCharge(out za) &&
                    b.getQueryAndRank(out qb, out rb) && b.getCharge(out zb))
                {
                    return qa == qb && ra == rb && za == zb;
                }
            }
            else if (a.AreQueryAndRankSet() && b.AreQueryAndRankSet()) // MS2
            {
                // A key with only query and rank never equals one that also holds a charge.
                if (b.AreQueryRankAndChargeSet())
                {
                    return false;
                }

                if (a.getQueryAndRank(out qa, out ra) && b.getQueryAndRank(out qb, out rb))
                {
                    return qa == qb && ra == rb;
                }
            }
            return false;
        }

        /// <summary>
        /// Allows the msparser library ms_peptide_quant_key_vector object to enumerated over
        /// There is an underlying .size() a zero based .get(int index) so the enumerator would be
        /// fine in being absent
        /// </summary>
        /// <param name="keys">The ms_peptide_quant_key_vector object</param>
        /// <returns>The enumerable list of ms_peptide_quant_key objects</returns>
        public static IEnumerable<ms_peptide_quant_key> GetEnumerator(this ms_peptide_quant_key_vector keys)
        {
            if (keys != null)
            {
                for (int i = 0; i < keys.size(); i++)
                {
                    yield return keys.get(i);
                }
            }
        }

        /// <summary>
        /// Determines whether the given vector contains the specified key.
        /// Taking into account MS2 checking
        /// </summary>
        /// <param name="vector">The vector.</param>
        /// <param name="key">The key.</param>
        /// <param name="ms2">if set to <c>true</c> account for ms2 when determining equality inside of CompareEquals.</param>
        /// <returns></returns>
        public static bool Contains(this ms_peptide_quant_key_vector vector, ms_peptide_quant_key key, bool? ms2 = null)
        {
            var size = vector.size();
            for (int j = 0; j < size; j++)
            {
                if (vector.get(j).CompareEquals(key, ms2))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Removes the key if contained in the vector only once.
        /// As you cannot add the same quant key more than once
        /// </summary>
        /// <param name="vector">The vector.</param>
        /// <param name="key">The key.</param>
        /// <returns>True if exactly one copy of the key existed and was removed, false otherwise</returns>
        public static bool Remove(this ms_peptide_quant_key_vector vector, ms_peptide_quant_key key)
        {
            if (vector.Contains(key))
            {
                var newVec = new ms_peptide_quant_key_vector();
                // Rebuilds the vector without every matching key, then swaps it in.
                for (int i = 0; i < vector.size(); i++)
                {
                    var k = vector.get(i);
                    if (!k.CompareEquals(key))
                    {
                        newVec.push(k);
                    }
                }
                vector.swap(newVec);
                return !vector.Contains(key);
            }
            return false;
        }

        #endregion

        #region quant methods

        /// <summary>
        /// Determines whether the quant method is compatible with ion mobility filtering based
        /// upon the method specified, mainly whether it is a ms1 quant method and that any mass time
        /// matching is enabled.
        /// </summary>
        /// <param name="qm">The quantitation method to test</param>
        /// <returns>
        ///   <c>true</c> if [is compatible with ion mobility filtering] [the specified qm]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsCompatibleWithIonMobilityFiltering(this ms_quant_method qm)
        {
            // this feature is not available unless its an MS1 method
            if (qm.IsMS2QuantMethod())
            {
                return false;
            }

            // If we have all charges on, and we have mass time matching off
            // ...we should run ion mobility filtering to collapse back down to the top species
            if (qm.IsMS1QuantMethod() && qm.haveIntegration() && qm.getIntegration().isAllChargeStates())
            {
                // BUGFIX if they are using the XML interface we need to prevent a crash when setting precursor filters
                // without an according precursor class
                if (qm.getProtocol().getPrecursor() != null && qm.getProtocol().getPrecursor().isAllowMassTimeMatch() == false)
                {
                    return true;
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Generates a list of replicate components of the number of projects currently loaded in the project manager 
        /// </summary>
        /// <param name="method">The quant method to add the components to</param>
        /// <param name="manager">The project manager to order the components from</param>
        /// <returns>True if the components were added</returns>
        public static bool SetAutomaticReplicateComponents(this ms_quant_method method, IProjectManager manager)
        {
            if (manager != null && method != null && method.IsReplicate())
            {
                method.clearComponents();
                method.clearReportRatios();
                for (int i = 0; i < manager.GetNumberOfProjects(); i++)
                {
                    var component = new ms_quant_component();
                    component.setFileIndex(i + 1);
                    // File indexes are 1-based. The first component is named "Ref" and the rest
                    // "C1", "C2" and so on.
                    component.setName((i > 0) ? string.Format("C{0}", i) : "Ref");
                    method.appendComponent(component);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the default ratios.
        /// </summary>
        /// <param name="method">The method to set the ratios on</param>
        /// <returns>True if the ratios were added</returns>
        public static bool SetupDefaultRatios(this ms_quant_method method)
        {
            if (method != null && method.getNumberOfComponents() > 1)
            {
                method.clearReportRatios();
                // One ratio per non-reference component, each against component 0, e.g. with three
                // components: "C1/Ref" and "C2/Ref".
                for (int i = 1; i < method.getNumberOfComponents(); i++)
                {
                    // Create the default ratios as components vs the first (index 0) component
                    ms_quant_ratio ratio = new ms_quant_ratio();
                    ms_quant_numerator numerator = new ms_quant_numerator();
                    numerator.setCoefficient("1");
                    numerator.setName(method.getComponentByNumber(i).getName());
                    ms_quant_numerator denominator = new ms_quant_numerator();
                    denominator.setCoefficient("1");
                    denominator.setName(method.getComponentByNumber(0).getName());
                    ratio.appendNumerator(numerator);
                    ratio.appendDenominator(denominator);
                    ratio.setName(numerator.getName() + "/" + denominator.getName());
                    method.appendReportRatio(ratio);
                }
                return true;
            }
            return false;
        }

        public static IEnumerable<string> GetRatioNames(this ms_quant_method method)
        {
            if (method != null)
            {
                for (int i = 0; i < method.getNumberOfReportRatios(); i++)
                {
                    yield return method.getReportRatioByNumber(i).getName();
                }
            }
            yield break;
        }

        /// <summary>
        /// Gets the component moverz range.
        /// </summary>
        /// <param name="method">The quantitation method.</param>
        /// <param name="min">The minimum componnet moverz</param>
        /// <param name="max">The maximum componnet moverz.</param>
        /// <returns>True if a range could be determined, false otherwise</returns>
        public static bool GetComponentMZRange(this ms_quant_method method, out double min, out double max)
        {
            min = double.MaxValue;
            max = double.MinValue;
            if (method != null)
            {
                var components = method.getNumberOfComponents();
                for (int i = 0; i < components; i++)
                {
                    var mz = method.getComponentByNumber(i).getMoverz().getMonoisotopic().ToDouble(0);
                    if (mz < min) min = mz;
                    if (mz > max) max = mz;
                }
                // Returns true even with no components, leaving min at MaxValue and max at
                // MinValue.
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the quantitation method as a quantitation configuration xml string
        /// </summary>
        /// <param name="method">The quant method to convert</param>
        /// <returns>The xml string of the method, otherwise an empty string</returns>
        public static string ToXmlString(this ms_quant_method method)
        {
            if (method != null)
            {
                ms_quant_configfile configFile = new ms_quant_configfile();
                // A copy is appended so the config file never takes ownership of the caller's
                // method.
                ms_quant_method clone = new ms_quant_method(method);
                configFile.appendMethod(clone);
                var methodXmlString = configFile.save_buffer();
                clone.Dispose();
                configFile.Dispose();
                return methodXmlString;
            }
            return string.Empty;
        }

        /// <summary>
        /// Save a quantitation method as a xml file in the given path.
        /// </summary>
        /// <param name="method">The method.</param>
        /// <param name="path">The path.</param>
        public static void SaveToXMLFile(this ms_quant_method method, string path)
        {
            if (method != null)
            {
                ms_quant_configfile configFile = new ms_quant_configfile();
                ms_quant_method clone = new ms_quant_method(method);
                configFile.appendMethod(clone);
                configFile.setFileName(path);
                configFile.save_file();
                clone.Dispose();
                configFile.Dispose();
            }
        }
        
        /// <summary>
        /// Gets the names of the components defined within the supplied quantitation method
        /// </summary>
        /// <param name="method">The quant method to supply the names for.</param>
        /// <returns>The names of the components defined within the supplied quantitation method</returns>
        public static IEnumerable<string> GetComponentNames(this ms_quant_method method)
        {
            if (method != null)
            {
                for (int i = 0; i < method.getNumberOfComponents(); i++)
                {
                    yield return method.getComponentByNumber(i).getName();
                }
            }
            yield break;
        }

        /// <summary>
        /// Gets the components contained in the method
        /// </summary>
        /// <param name="method">The method.</param>
        /// <returns>An enumerator around the components contained in the quant method</returns>
        public static IEnumerable<ms_quant_component> GetComponents(this ms_quant_method method)
        {
            if (method != null)
            {
                for (int i = 0; i < method.getNumberOfComponents(); i++)
                {
                    yield return method.getComponentByNumber(i);
                }
            }
            yield break;
        }

        /// <summary>
        /// Sets the quant method's protein score type
        /// </summary>
        /// <param name="method">The method to set the score type on.</param>
        /// <param name="scoreType">The score type.</param>
        public static bool SetProteinScoreType(this ms_quant_method method, QuantitationData.ProteinScoreType_e scoreType)
        {
            if (method == null)
            {
                return false;
            }

            var newScoreType = Enum.GetName(typeof (QuantitationData.ProteinScoreType_e), scoreType);
            method.setProtScoreType(newScoreType);
            return true;
        }

        /// <summary>
        /// Gets the ms_quant_method protein score and if cannot be found, returns mudpit
        /// </summary>
        /// <param name="method">The quant method object to parse</param>
        /// <returns>The mudpit protein score type from the method, if one could be parsed, otherwise mudpit</returns>
        public static QuantitationData.ProteinScoreType_e GetProteinScoreType(this ms_quant_method method)
        {
            if (method != null)
            {
                QuantitationData.ProteinScoreType_e scoreType;
                if (Enum.TryParse(method.getProtScoreType(), out scoreType))
                {
                    return scoreType;
                }
            }
            return QuantitationData.ProteinScoreType_e.mudpit;
        }

        /// <summary>
        /// Sets the quant method's protein ratio type.
        /// </summary>
        /// <param name="method">The quant method to set the protein ratio type on</param>
        /// <param name="ratioType">The score type.</param>
        /// <returns>True if the ms_quant_method's protein ratio type was updated, false otherwise</returns>
        public static bool SetProteinRatioType(this ms_quant_method method, QuantitationData.ProteinRatioType_e ratioType)
        {
            if (ratioType == QuantitationData.ProteinRatioType_e.unknown)
            {
                return false;
            }
            if (method == null)
            {
                return false;
            }
            var proteinRatioType = Enum.GetName(typeof(QuantitationData.ProteinRatioType_e), ratioType);
            method.setProteinRatioType(proteinRatioType);
            return true;
        }

        /// <summary>
        /// Gets the protein ratio type from the msparser ms_quant_method object or defaults to unknown if not set/cannot be parsed
        /// </summary>
        /// <param name="method">The quant method object to parse</param>
        /// <returns>The protein ratio type from the method, if one could be parsed, otherwise unknown</returns>
        public static QuantitationData.ProteinRatioType_e GetProteinRatioType(this ms_quant_method method)
        {
            if (method != null)
            {
                QuantitationData.ProteinRatioType_e proteinRatioType;
                if (Enum.TryParse(method.getProteinRatioType(), out proteinRatioType))
                {
                    return proteinRatioType;
                }
            }
            return QuantitationData.ProteinRatioType_e.unknown;
        }

        /// <summary>
        /// Gets the normalisation method from the ms_quant_method or defaults to
        /// none if not found or cannot parse the method
        /// </summary>
        /// <param name="method">The quant method to parse</param>
        /// <returns>The normalisation method from the method, if one could be parsed, otherwise none</returns>
        public static QuantitationData.NormalisationMethod_e GetNormalisationMethod(this ms_quant_method method)
        {
            if (method != null && method.haveNormalisation())
            {
                QuantitationData.NormalisationMethod_e normalisationMethod;
                if (Enum.TryParse(method.getNormalisation().getMethod(), out normalisationMethod))
                {
                    return normalisationMethod;
                }
            }
            return QuantitationData.NormalisationMethod_e.none;
        }

        /// <summary>
        /// Sets the normalisation method, but only if it has been changed
        /// </summary>
        /// <param name="method">The quant method.</param>
        /// <param name="normalisationMethod">The normalisation method to assign.</param>
        /// <returns>True if a change to the method has occurred, false otherwise</returns>
        public static bool SetNormalisationMethod(this ms_quant_method method, QuantitationData.NormalisationMethod_e normalisationMethod)
        {
            if (method != null)
            {
                // test normalisation method is valid
                if (normalisationMethod == QuantitationData.NormalisationMethod_e.sum && method.getProtocol().getReporter() == null)
                {
                    return false;
                }
                // Returns false for no change, so true always means the method was modified.
                if (GetNormalisationMethod(method) == normalisationMethod) return false;
                if (!method.haveNormalisation())
                {
                    method.setNormalisation(new ms_quant_normalisation());
                }
                method.getNormalisation().setMethod(normalisationMethod.ToString());
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the outlier removal method from the method
        /// </summary>
        /// <param name="method">The method.</param>
        /// <returns>The refined version of the filtering method if set, otherwise none</returns>
        public static QuantitationData.OutlierRemovalMethod_e GetOutlierRemovalMethod(this ms_quant_method method)
        {
            QuantitationData.OutlierRemovalMethod_e outlierMethod;
            if (method != null && method.getOutliers() != null && Enum.TryParse(method.getOutliers().getMethod(), out outlierMethod))
            {
                return outlierMethod;
            }
            return QuantitationData.OutlierRemovalMethod_e.none;
        }

        public static bool SetOutlierRemovalMethod(this ms_quant_method method, QuantitationData.OutlierRemovalMethod_e outliers)
        {
            var hasChanged = false;
            if (method != null)
            {
                if (method.getOutliers() == null)
                {
                    method.setOutliers(new ms_quant_outliers());
                }
                var outliersString = Enum.GetName(typeof(QuantitationData.OutlierRemovalMethod_e), outliers);
                if (method.getOutliers().getMethod() != outliersString)
                {
                    method.getOutliers().setMethod(outliersString);
                    hasChanged = true;
                }
            }
            return hasChanged;
        }

        /// <summary>
        /// Gets the peptide quality threshold information from the msparser object. Defaults to homology, 0 if thresholds are missing
        /// </summary>
        /// <param name="method">The quant method to get the threshold information from.</param>
        /// <param name="thresholdType">Type of the threshold.</param>
        /// <param name="thresholdValue">The threshold value.</param>
        /// <returns>True if the information is found, otherwise false</returns>
        public static bool GetPeptideQualityThreshold(this ms_quant_method method, out QuantitationData.PeptideThresholdType_e thresholdType, out double thresholdValue)
        {
            thresholdType = QuantitationData.PeptideThresholdType_e.homology;
            thresholdValue = 0;
            if (method != null && method.getQuality() != null)
            {
                thresholdType = EnumExtensions.GetEnumerator<QuantitationData.PeptideThresholdType_e>(QuantitationData.PeptideThresholdType_e.homology).Where(e => e.ToQualityMethodString() == method.getQuality().getPepThresholdType()).FirstOrDefault();
                thresholdValue = method.getQuality().getPepThresholdValue().ToDouble(0);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the peptide quality threshold
        /// </summary>
        /// <param name="method">The quant method.</param>
        /// <param name="thresholdType">Type of the threshold.</param>
        /// <param name="thresholdValue">The threshold value.</param>
        /// <exception cref="PurifierApiInternalException">Method  ms_quant_method.setPeptideQualityThreshold failed, as thresholdValue is null</exception>
        public static void SetPeptideQualityThreshold(this ms_quant_method method, QuantitationData.PeptideThresholdType_e thresholdType, double? thresholdValue = null)
        {
            if (method != null)
            {
                // getQuality is not null-checked; a method without quality throws here.
                method.getQuality().setPepThresholdType(thresholdType.ToQualityMethodString());
                if (thresholdValue != null)
                {
                    method.getQuality().setPepThresholdValue("" + thresholdValue.Value);
                }
                else if (thresholdType == QuantitationData.PeptideThresholdType_e.maximum_expect || thresholdType == QuantitationData.PeptideThresholdType_e.minimum_score)
                {
                    // A missing value is an error only for these two types; for the others the
                    // stored value is kept.
                    ErrorCodes_e.ERR_MISSING_PARAMETER.GenerateException("thresholdValue");
                }
            }
        }

        /// <summary>
        /// Gets the peptide selection from msparser ms_quant_average derived object
        /// </summary>
        /// <param name="protocol">The average protocol object</param>
        /// <returns>The peptide selection</returns>
        public static QuantitationData.PeptideSelectionMethod_e GetPeptideSelection(this ms_quant_average protocol)
        {
            QuantitationData.PeptideSelectionMethod_e selection;
            if (protocol != null && Enum.TryParse(protocol.getSelection(), out selection))
            {
                return selection;
            }
            return QuantitationData.PeptideSelectionMethod_e.unique_sequence;
        }

        /// <summary>
        /// Sets the peptide selection on the msparser ms_quant_average derived object
        /// </summary>
        /// <param name="protocol">The protocol.</param>
        /// <param name="selection">The selection method.</param>
        public static bool SetPeptideSelection(this ms_quant_average protocol, QuantitationData.PeptideSelectionMethod_e selection)
        {
            if (protocol != null)
            {
                protocol.setSelection(selection.GetFieldName());
                return true;
            }
            return false;
        }

        /// <summary>
        /// Determines whether the ms_quant_method is ms2
        /// </summary>
        /// <param name="method">The method to check.</param>
        /// <returns>True if the method is either a reporter or isobar based method, false otherwise</returns>
        public static bool IsMS2QuantMethod(this ms_quant_method method)
        {
            if (method == null || method.getProtocol() == null)
            {
                return false;
            }

            var protocolType = method.getProtocol().getType();
            return protocolType.EqualsIgnoreCase("REPORTER") || protocolType.EqualsIgnoreCase("MULTIPLEX");
        }

        /// <summary>
        /// Determines whether the ms_quant_method is ms1
        /// </summary>
        /// <param name="method">The method to check.</param>
        /// <returns>True if the method is not a reporter or isobar based method, false otherwise</returns>
        public static bool IsMS1QuantMethod(this ms_quant_method method)
        {
            if (method == null || method.getProtocol() == null)
            {
                return false;
            }

            return !method.IsMS2QuantMethod();
        }

        /// <summary>
        /// Determines whether the changes made between two instances of ms_quant_method object require quantitation data to
        /// be re-requantified using msquantlib
        /// </summary>
        /// <param name="method">The ms_quant_method to compare with.</param>
        /// <param name="updatedMethod">The ms_quant_method holding the changes.</param>
        /// <param name="originalSettings">The original settings.</param>
        /// <param name="updatedSettings">The updated settings.</param>
        /// <param name="originalRange">The original range.</param>
        /// <param name="updatedRange">The updated range.</param>
        /// <param name="currentResults">The current results.</param>
        /// <returns>True if the required internal objects need reloading such as CDB objects from Purifier DB</returns>
        public static bool DoChangesRequireMSQuantLibRequantitation(this ms_quant_method method, ms_quant_method updatedMethod, MascotSearchDisplaySettings originalSettings = null, 
            MascotSearchDisplaySettings updatedSettings = null, PurifierNumberRanges originalRange = null, PurifierNumberRanges updatedRange = null, QuantitationData currentResults = null)
        {
            // The out value is ignored here; only the requant verdict is returned.
            bool doNotNeedToReRunLFQTimeAlign = false;
            var result = doChangesRequireMSQuantLibRequantitation(method, updatedMethod, originalSettings, updatedSettings, originalRange, updatedRange, currentResults, out doNotNeedToReRunLFQTimeAlign);
            // At debug level both methods are written to temp XML and diffed against the schema so
            // the exact changes are logged. This costs two file writes per call and has no effect
            // on the result.
            if (PurifierApiEnvironment.LoggingMonitor.IsLogLevelSet(ms_loggingmonitor.Level_e.debug, ms_loggingmonitor.Source_e.PurifierServer))
            {
                using (var oldMethodFile = new TemporaryFile(".tmp"))
                {
                    using (var newMethodFile = new TemporaryFile(".tmp"))
                    {
                        method.SaveToXMLFile(oldMethodFile.FilePath);
                        updatedMethod.SaveToXMLFile(newMethodFile.FilePath);

                        var xmlSchemaLocation = "http://www.quasanix.com/xmlns/schema/quantitation_2" + " " +
                                                Path.Combine(FileUtils.ToXercesSafePath(PurifierApiEnvironment.XmlSchemaDirectory), "quantitation_2.xsd");
                        var errors = new ms_errs();

                        string outPath1, outPath2, outPath3;
                        if (ms_fileutilities.compareXmlFiles(oldMethodFile.FilePath, newMethodFile.FilePath, xmlSchemaLocation,
                            17, new VectorString(), new VectorString(), errors, out outPath1, out outPath2, out outPath3))
                        {
                            if (!outPath1.IsNullOrWhiteSpace())
                            {
                                ErrorCodes_e.DB1_QUANT_SETTINGS_CHANGED.LogMessage(ms_loggingmonitor.Source_e.PurifierServer, new object[] {outPath1});
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Determines whether changes made between ms_quant_method instances require LFQ reruns to be re-run from issuing the mascot search (i.e. altered time alignment)
        /// </summary>
        /// <param name="method">The ms_quant_method to compare with.</param>
        /// <param name="updatedMethod">The ms_quant_method holding the changes.</param>
        /// <param name="originalSettings">The original settings.</param>
        /// <param name="updatedSettings">The updated settings.</param>
        /// <param name="originalRange">The original range.</param>
        /// <param name="updatedRange">The updated range.</param>
        /// <param name="currentResults">The current results.</param>
        /// <returns></returns>
        public static bool DoChangesRequireLFQTimeAlignment(this ms_quant_method method, ms_quant_method updatedMethod, MascotSearchDisplaySettings originalSettings = null, MascotSearchDisplaySettings updatedSettings = null, 
            PurifierNumberRanges originalRange = null, PurifierNumberRanges updatedRange = null, QuantitationData currentResults = null)
        {
            // Runs the full comparison only for its out flag; the requant verdict is discarded.
            bool doNotNeedToReRunLFQTimeAlign = true;
            doChangesRequireMSQuantLibRequantitation(method, updatedMethod, originalSettings, updatedSettings, originalRange, updatedRange, currentResults, out doNotNeedToReRunLFQTimeAlign);

            return !doNotNeedToReRunLFQTimeAlign;
        }

        /// <summary>
        /// Determines whether the changes made bewteen two ms_quant_method instances require quantitation data to be re-quantified using msquantlib
        /// </summary>
        /// <param name="method">The ms_quant_method to compare with.</param>
        /// <param name="updatedMethod">The ms_quant_method holding the changes.</param>
        /// <param name="originalSettings">The original settings.</param>
        /// <param name="updatedSettings">The updated settings.</param>
        /// <param name="originalRange">The original range.</param>
        /// <param name="updatedRange">The updated range.</param>
        /// <param name="currentResults">The current results.</param>
        /// <param name="doNotNeedToReRunLFQTimeAlign">Outputs whether the changes  do not require LFQ retime</param>
        /// <returns>True if the required internal objects need reloading such as CDB objects from Purifier DB</returns>
        private static bool doChangesRequireMSQuantLibRequantitation(this ms_quant_method method, ms_quant_method updatedMethod, MascotSearchDisplaySettings originalSettings, 
            MascotSearchDisplaySettings updatedSettings, PurifierNumberRanges originalRange, PurifierNumberRanges updatedRange, QuantitationData currentResults, out bool doNotNeedToReRunLFQTimeAlign)
        {
            // Starts as "no retime needed"; each failing check below clears it, so the out value
            // reports whether any incompatibility forces a fresh LFQ time alignment.
            doNotNeedToReRunLFQTimeAlign = true;

            // MS2 methods never need an msquantlib requant here. This dereferences method before
            // the null test below, so a null method throws rather than returning.
            if (method.IsMS2QuantMethod())
            {
                return false;
            }

            // Stays true when either method is null, so a null pair reports that no requantitation
            // is needed.
            var compatible = true;
            if (method != null && updatedMethod != null)
            {
                string differences;
                // A nonzero result from isMethodCompatible means the methods differ structurally;
                // the differences text is only logged.
                if (method.isMethodCompatible(updatedMethod, out differences) != 0)
                {
                    compatible = false;
                    if (PurifierApiEnvironment.LoggingMonitor.IsLogLevelSet(ms_loggingmonitor.Level_e.info, ms_loggingmonitor.Source_e.PurifierServer))
                    {
                        ErrorCodes_e.LOG_QUANT_METHODS_NOT_COMPATIBLE.LogMessage(ms_loggingmonitor.Source_e.PurifierServer, new object[] {differences});
                    }

                    // NOTE the following changes will require a new LFQ Time alignment to be triggered:
                    // * Change to normalisation
                    // * Change to number of components
                    // * Change to protocol components or components fractions
                    // * Change to components adding/removing abundances 
                    // * Change to heavy species if MS1 ESD pairs detected from Mascot and custom modification available
                    // * Quantitation method IS replicate (LFQ)
                    doNotNeedToReRunLFQTimeAlign = false;
                }

                // The following changes mean right now LFQ requant (from CDB via MSQuantLib) but with no LFQ retime
                if (compatible)
                {
                    // Change of presence of normalisation method
                    if (!updatedMethod.HaveNormalisationMethod() && method.HaveNormalisationMethod())
                    {
                        // can only check rules if we've got the QuantitationData results available
                        compatible = false;
                        // Dropping normalisation is acceptable only when the loaded results
                        // already cache the data covered by that flag; otherwise both requant and
                        // retime are required.
                        if (currentResults != null && currentResults.Loaded && currentResults.MS1QuantitationResults.isDataCached(ms_ms1quantitation.MS1QUANT_BUGFIX_NUM.BUGFIX_MSQUANT_12409))
                        {
                            if (PurifierApiEnvironment.LoggingMonitor.IsLogLevelSet(ms_loggingmonitor.Level_e.info, ms_loggingmonitor.Source_e.PurifierServer))
                            {
                                ErrorCodes_e.LOG_QUANT_METHODS_NOT_COMPATIBLE.LogMessage(ms_loggingmonitor.Source_e.PurifierServer, new object[] { "missing normalisation data" });
                            }
                            compatible = true;
                        }

                        if (!compatible)
                        {
                            doNotNeedToReRunLFQTimeAlign = false;
                        }
                    } // Change of presence of normalisation method & normalisation data not available
                    else if (updatedMethod.HaveNormalisationMethod() && !method.HaveNormalisationMethod())
                    {
                        compatible = false;
                        doNotNeedToReRunLFQTimeAlign = false;

                        // Adding normalisation starts as incompatible and is relaxed only when
                        // every listed protein or peptide can be found in the current results.
                        if (currentResults != null && currentResults.MS1QuantitationResults.isDataCached(ms_ms1quantitation.MS1QUANT_BUGFIX_NUM.BUGFIX_MSQUANT_12409))
                        {
                            if (updatedMethod.getNormalisation().getProteins() != null)
                            {
                                var proteins = updatedMethod.getNormalisation().getProteins();
                                compatible = true;
                                // If the results contains all the proteins we can just run a local requantitation
                                for (int i = 0; i < proteins.getNumberOfProteins() && compatible; i++)
                                {
                                    var protein = proteins.getProtein(i);

                                    bool proteinFound = false;
                                    // Database numbers run from 1 to DatabaseNames.Count
                                    // inclusive. A protein is rejected if any database holds it as
                                    // a non-quantitation protein or with zero quantitation
                                    // peptides.
                                    for (int j = 1; j <= currentResults.Search.DatabaseNames.Count; j++)
                                    {
                                        var p = currentResults.Search.ProteinsManager.GetProtein(protein.getAccession(), j);
                                        if (p != null)
                                        {
                                            if (p is QuantitationProtein)
                                            {
                                                proteinFound = true;
                                                if ((p as QuantitationProtein).QuantitationPeptidesCount == 0)
                                                {
                                                    compatible = false;
                                                    break;
                                                }
                                            }
                                            else
                                            {
                                                compatible = false;
                                                break;
                                            }
                                        }
                                    }
                                    if (!proteinFound)
                                    {
                                        compatible = false;
                                    }
                                }
                            }
                            else if (updatedMethod.getNormalisation().getPeptides() != null)
                            {
                                compatible = true;
                                var peptides = updatedMethod.getNormalisation().getPeptides();
                                var allurPeptidesLines = new HashSet<string>();
                                // Match numbers are 1-based. Peptide sequences from the method are
                                // upper-cased before lookup, so the lookup depends on
                                // getPeptideString returning upper case.
                                for (int i = 1; i <= currentResults.MS1QuantitationResults.getNumMatches(); i++)
                                {
                                    var match = currentResults.MS1QuantitationResults.getMatch(i);
                                    allurPeptidesLines.Add(match.getPeptideString());
                                }
                                for (int i = 0; i < peptides.getNumberOfPeptides() && compatible; i++)
                                {
                                    var peptide = peptides.getPeptide(i);
                                    compatible = allurPeptidesLines.Contains(peptide.getSequence().ToUpper());
                                }
                            }
                            else
                            {
                                compatible = false;
                            }
                        }
                    }
                    else if (updatedMethod.HaveNormalisationMethod() && method.HaveNormalisationMethod())
                    {
                        // check normalisation panels are the same
                        compatible &= updatedMethod.getNormalisation().getMethod().Equals(method.getNormalisation().getMethod());
                        // Parameters are compared by position, so the same parameters in a
                        // different order count as a change.
                        compatible &= method.getNormalisation().getNumberOfParameters() == updatedMethod.getNormalisation().getNumberOfParameters();
                        if (compatible)
                        {
                            for (int i = 0; i < updatedMethod.getNormalisation().getNumberOfParameters() && compatible; i++)
                            {
                                var p1 = updatedMethod.getNormalisation().getParameterByNumber(i);
                                var p2 = method.getNormalisation().getParameterByNumber(i);
                                compatible &= p1.getName().Equals(p2.getName());
                                compatible &= p1.getValue().Equals(p2.getValue());
                            }
                        }

                        if (compatible)
                        {
                            // check normalisation peptide lists
                            // Note: we cannot assume tht even if the peptide lists changed that we need an LFQ retime because the peptide list could relate to whatever is
                            // ...flagged is_normalisable="true" against different Mascot significance thresholds

                            if (updatedMethod.getNormalisation().getPeptides() != null)
                            {
                                if (method.getNormalisation().getPeptides() == null)
                                {
                                    compatible = false;
                                }
                                else if (updatedMethod.getNormalisation().getPeptides().getNumberOfPeptides() == method.getNormalisation().getPeptides().getNumberOfPeptides())
                                {
                                    for (int i = 0; i < updatedMethod.getNormalisation().getPeptides().getNumberOfPeptides() && compatible; i++)
                                    {
                                        compatible &= updatedMethod.getNormalisation().getPeptides().getPeptide(i).getSequence().Equals(method.getNormalisation().getPeptides().getPeptide(i).getSequence());
                                    }
                                }
                                else
                                {
                                    compatible = false;
                                }
                            }
                            else if (method.getNormalisation().getPeptides() != null)
                            {
                                compatible = false;
                            }
                        }
                        if (compatible)
                        {
                            // check normalisation protein lists
                            // Note: we cannot assume that even if the peptide lists changed that we need an LFQ retime because the protein list could relate to whatever is
                            // ...flagged is_normalisable="true" against different Mascot significance thresholds
                            if (updatedMethod.getNormalisation().getProteins() != null)
                            {
                                if (method.getNormalisation().getProteins() != null)
                                {
                                    if (updatedMethod.getNormalisation().getProteins().getNumberOfProteins() == method.getNormalisation().getProteins().getNumberOfProteins())
                                    {
                                        for (int i = 0; i < updatedMethod.getNormalisation().getProteins().getNumberOfProteins() && compatible; i++)
                                        {
                                            compatible &= updatedMethod.getNormalisation().getProteins().getProtein(i).getAccession().Equals(method.getNormalisation().getProteins().getProtein(i).getAccession());
                                        }
                                    }
                                    else
                                    {
                                        compatible = false;
                                    }
                                }
                                else
                                {
                                    compatible = false;
                                }
                            }
                            else if (method.getNormalisation().getProteins() != null)
                            {
                                compatible = false;
                            }
                        }

                        if (!compatible)
                        {
                            doNotNeedToReRunLFQTimeAlign = false;
                        }
                        if (PurifierApiEnvironment.LoggingMonitor.IsLogLevelSet(ms_loggingmonitor.Level_e.info, ms_loggingmonitor.Source_e.PurifierServer))
                        {
                            ErrorCodes_e.LOG_QUANT_METHODS_NOT_COMPATIBLE.LogMessage(ms_loggingmonitor.Source_e.PurifierServer, new object[] { "Normalisation changed" });
                        }
                    }
                }
                // Any change that could admit more peptides than before forces requantitation. A
                // tighter filter does not, because the existing results still contain every
                // peptide it keeps.
                if (compatible)
                {
                    bool concreteOpenChanged = false;
                    // has it opened up things?
                    // if has the Peptide inclusion thresholds that would essentially open bottom end
                    // up thereby increasing the number of quantified peptides
                    if (method.haveQuality() && updatedMethod.haveQuality())
                    {
                        var q1 = method.getQuality();
                        var q2 = updatedMethod.getQuality();

                        if (q1.havePepThresholdType() && q2.havePepThresholdType())
                        {
                            var q1type = q1.getPepThresholdType();
                            var q2type = q2.getPepThresholdType();

                            // although totally unuatural with different thresholds types for online or offline, one could do it
                            // ...better flagged up as a remappable difference issue than a rerun required
                            if (q1type != q2type)
                            {
                                // Moving from "at least homology" to "at least identity" only
                                // tightens the filter, so it is the one type change allowed. Every
                                // other type change counts as opening up.
                                if (!(q1type == "at least homology" && q2type == "at least identity"))
                                {
                                    concreteOpenChanged = true;
                                }
                            }
                            else if (q1type == "minimum score")
                            {
                                var v1 = q1.getPepThresholdValue().ToDouble(0);
                                var v2 = q2.getPepThresholdValue().ToDouble(0);
                                // For a minimum score, a lower value admits more peptides, e.g. a
                                // change from 20 to 15 opens up; 15 to 20 does not.
                                if (v2 < v1)
                                {
                                    concreteOpenChanged = true;
                                }
                            }
                            else if (q1type == "maximum expect")
                            {
                                var v1 = q1.getPepThresholdValue().ToDouble(0);
                                var v2 = q2.getPepThresholdValue().ToDouble(0);
                                // For a maximum expect, a higher value admits more peptides, e.g.
                                // a change from 0.05 to 0.1 opens up.
                                if (v2 > v1)
                                {
                                    concreteOpenChanged = true;
                                }
                            }
                        }
                        else
                        {
                            // A threshold type missing on either side cannot be compared, so it is
                            // treated as opening up.
                            concreteOpenChanged = true;
                        }

                        if (!concreteOpenChanged)
                        {
                            // Turning off unique-sequence filtering admits more peptides.
                            if (q1.isUniquePepseq() && !q2.isUniquePepseq())
                            {
                                concreteOpenChanged = true;
                            }
                        }

                        if (!concreteOpenChanged)
                        {
                            // A lower minimum precursor charge admits more charge states, e.g. 2
                            // to 1.
                            if (q2.getMinPrecursorCharge() < q1.getMinPrecursorCharge())
                            {
                                concreteOpenChanged = true;
                            }
                        }
                    }
                    else
                    {
                        // Quality missing on either side is also treated as opening up.
                        concreteOpenChanged = true;
                    }

                    if (concreteOpenChanged)
                    {
                        compatible = false;
                        if (PurifierApiEnvironment.LoggingMonitor.IsLogLevelSet(ms_loggingmonitor.Level_e.info, ms_loggingmonitor.Source_e.PurifierServer))
                        {
                            ErrorCodes_e.LOG_QUANT_METHODS_NOT_COMPATIBLE.LogMessage(ms_loggingmonitor.Source_e.PurifierServer, new object[] { "Peptide inclusion thresholds have opened up" });
                        }
                    }
                    if (!compatible)
                    {
                        doNotNeedToReRunLFQTimeAlign = false;
                    }
                }
                if (compatible)
                {
                    // Despite the name, this holds whether the original allowed mass-time
                    // matching. Only a change from off to on is incompatible; turning it off keeps
                    // the existing results.
                    bool allowMassTimeMatchDenied = false;
                    if (method.haveProtocol() && method.getProtocol().getPrecursor() != null)
                    {
                        allowMassTimeMatchDenied = method.getProtocol().getPrecursor().isAllowMassTimeMatch();
                    }
                    if (updatedMethod.haveProtocol() && updatedMethod.getProtocol().getPrecursor() != null)
                    {
                        if (allowMassTimeMatchDenied != updatedMethod.getProtocol().getPrecursor().isAllowMassTimeMatch())
                        {
                            if (!allowMassTimeMatchDenied)
                            {
                                compatible = false;
                            }
                        }
                    }

                    if (!compatible)
                    {
                        if (PurifierApiEnvironment.LoggingMonitor.IsLogLevelSet(ms_loggingmonitor.Level_e.info, ms_loggingmonitor.Source_e.PurifierServer))
                        {
                            ErrorCodes_e.LOG_QUANT_METHODS_NOT_COMPATIBLE.LogMessage(ms_loggingmonitor.Source_e.PurifierServer, new object[] { "mass time match changed" });
                        }
                        doNotNeedToReRunLFQTimeAlign = false;
                    }
                }

                // Changes to the integration of any sort presumably needs to trigger LFQ requant, so we're removing the:
                // * simple ratios flag should we test this as well - its true a quant method with simple ratios is probably the same as one without them
                if (compatible)
                {
                    if (updatedMethod.haveIntegration() && !method.haveIntegration())
                    {
                        compatible = false;
                    }
                    else if (method.haveIntegration() && !updatedMethod.haveIntegration())
                    {
                        compatible = false;
                    }

                    if (updatedMethod.haveIntegration() && method.haveIntegration())
                    {
                        if (updatedMethod.getIntegration().getMethod() != method.getIntegration().getMethod())
                        {
                            compatible = false;
                        }

                        if (updatedMethod.getIntegration().getSource() != method.getIntegration().getSource())
                        {
                            compatible = false;
                        }

                        if (updatedMethod.getIntegration().isAllowElutionShift() != method.getIntegration().isAllowElutionShift())
                        {
                            compatible = false;
                        }

                        if (updatedMethod.getIntegration().isAllowElutionShift() && method.getIntegration().isAllowElutionShift())
                        {
                            if (updatedMethod.getIntegration().getElutionTimeDelta().ToDouble(0) != method.getIntegration().getElutionTimeDelta().ToDouble(0))
                            {
                                compatible = false;
                            }
                            else if (updatedMethod.getIntegration().getElutionTimeDeltaUnit() != method.getIntegration().getElutionTimeDeltaUnit())
                            {
                                compatible = false;
                            }
                        }

                        // Only a change from specific charge states to all charge states is
                        // incompatible. The reverse narrows the data and is accepted here.
                        if (!method.getIntegration().isAllChargeStates() && updatedMethod.getIntegration().isAllChargeStates())
                        {
                            compatible = false;
                        }

                        if (method.getIntegration().isAllChargeStates() && updatedMethod.getIntegration().isAllChargeStates())
                        {
                            if (method.getIntegration().getAllChargeStatesThreshold().ToDouble(0) != updatedMethod.getIntegration().getAllChargeStatesThreshold().ToDouble(0))
                            {
                                compatible = false;
                            }
                        }

                        if (method.getIntegration().haveXicSmoothing() && !updatedMethod.getIntegration().haveXicSmoothing())
                        {
                            compatible = false;
                        }

                        if (!method.getIntegration().haveXicSmoothing() && updatedMethod.getIntegration().haveXicSmoothing())
                        {
                            compatible = false;
                        }

                        if (method.getIntegration().haveXicSmoothing() && updatedMethod.getIntegration().haveXicSmoothing())
                        {
                            if (method.getIntegration().getXicSmoothing() != updatedMethod.getIntegration().getXicSmoothing())
                            {
                                compatible = false;
                            }
                        }

                        if (method.getIntegration().haveXicMaxWidth() && !updatedMethod.getIntegration().haveXicMaxWidth())
                        {
                            compatible = false;
                        }

                        if (!method.getIntegration().haveXicMaxWidth() && updatedMethod.getIntegration().haveXicMaxWidth())
                        {
                            compatible = false;
                        }

                        // Note: we do not test xo_min/xo_max since there's a 1 to N relationship between intervals and the number of components defined
                        // ...in the quant method - as components are derived from original data, existing xo_min/xo_max associated from intervals but not present
                        // ...in the components until the method is processed

                        if (method.getIntegration().haveXicMaxWidth() && updatedMethod.getIntegration().haveXicMaxWidth())
                        {
                            if (method.getIntegration().getXicMaxWidth() != updatedMethod.getIntegration().getXicMaxWidth())
                            {
                                compatible = false;
                            }
                        }
                    }
                    if (!compatible)
                    {
                        doNotNeedToReRunLFQTimeAlign = false;
                        if (PurifierApiEnvironment.LoggingMonitor.IsLogLevelSet(ms_loggingmonitor.Level_e.info, ms_loggingmonitor.Source_e.PurifierServer))
                        {
                            ErrorCodes_e.LOG_QUANT_METHODS_NOT_COMPATIBLE.LogMessage(ms_loggingmonitor.Source_e.PurifierServer, new object[] {"integration has changed" });
                        }
                    }
                }

                if (compatible)
                {
                    // A missing integration counts as "not simple ratio" when compared against the
                    // updated method.
                    bool originalIsSimpleRatio = false;
                    if (method.haveIntegration())
                    {
                        originalIsSimpleRatio = method.getIntegration().isSimpleRatio();
                    }

                    if (updatedMethod.haveIntegration() && originalIsSimpleRatio != updatedMethod.getIntegration().isSimpleRatio())
                    {
                        // deprecated but still should treat as making quant methods incompatible
                        compatible = false;
                    }

                    // Changes to the ratios themselves
                    if (method.getNumberOfReportRatios() != updatedMethod.getNumberOfReportRatios())
                    {
                        compatible = false;
                    }
                    else
                    {
                        // Check the names of the ratios only, if they are different we can 
                        // still update the quant files
                        for (int i = 0; i < method.getNumberOfReportRatios() && compatible; i++)
                        {
                            bool namesMatch, numeratorsMatch, denominatorsMatch;
                            if (!CompareRatioDefinitions(method.getReportRatioByNumber(i), updatedMethod.getReportRatioByNumber(i), out namesMatch, out numeratorsMatch, out denominatorsMatch))
                            {
                                // A ratio that was only renamed, or any ratio in replicate
                                // results, is accepted when its numerators and denominators still
                                // match.
                                if (!namesMatch && numeratorsMatch && denominatorsMatch || currentResults != null && currentResults.IsReplicate && numeratorsMatch && denominatorsMatch)
                                {
                                    continue;
                                }
                                compatible = false;
                                break;
                            }
                            if (method.IsReplicate() && !AreReplicateRatiosCompatible(method, updatedMethod, i))
                            {
                                compatible = false;
                            }
                        }
                    }

                    if (!compatible)
                    {
                        // Ratio changes always need requantitation, but a retime is needed only
                        // when the replicate fraction layout also changed.
                        if (!AreReplicateFractionsCompatible(method, updatedMethod))
                        {
                            doNotNeedToReRunLFQTimeAlign = false;
                        }
                        if (PurifierApiEnvironment.LoggingMonitor.IsLogLevelSet(ms_loggingmonitor.Level_e.info, ms_loggingmonitor.Source_e.PurifierServer))
                        {
                            ErrorCodes_e.LOG_QUANT_METHODS_NOT_COMPATIBLE.LogMessage(ms_loggingmonitor.Source_e.PurifierServer, new object[] { "ratios have changed" });
                        }
                    }
                }

                if (compatible)
                {
                    // Changes to the number of components or their corrections
                    if (method.getNumberOfComponents() != updatedMethod.getNumberOfComponents())
                    {
                        compatible = false;
                    }
                    else
                    {
                        for (int i = 0; i < method.getNumberOfComponents() && compatible; i++)
                        {
                            var oc = method.getComponentByNumber(i);
                            var nc = updatedMethod.getComponentByNumber(i);
                            if (oc.getNumberOfCorrections() != nc.getNumberOfCorrections())
                            {
                                compatible = false;
                            }
                            else
                            {
                                for (int j = 0; j < oc.getNumberOfCorrections() && compatible; j++)
                                {
                                    // Corrections are compared by position and by content string,
                                    // so reordering them counts as a change.
                                    compatible = oc.getCorrection(j).getContent() == nc.getCorrection(j).getContent();
                                }
                            }

                            if (compatible && method.IsReplicate())
                            {
                                // do not allow quant methods to change the way it groups the fractions in the components
                                if (oc.getFileIndex() != nc.getFileIndex())
                                {
                                    compatible = false;
                                }
                            }
                        }
                    }
                    if (!compatible)
                    {
                        doNotNeedToReRunLFQTimeAlign = false;
                        if (PurifierApiEnvironment.LoggingMonitor.IsLogLevelSet(ms_loggingmonitor.Level_e.info, ms_loggingmonitor.Source_e.PurifierServer))
                        {
                            ErrorCodes_e.LOG_QUANT_METHODS_NOT_COMPATIBLE.LogMessage(ms_loggingmonitor.Source_e.PurifierServer, new object[] { "component corrections have changed" });
                        }
                    }
                }
                
                // Changes to min intensity threshold
                if (compatible)
                {
                    var oldXicThreshold = 0.0;
                    var newXicThreshold = 0.0;
                    if (method.haveIntegration())
                    {
                        // A missing integration counts as an XIC threshold of 0, so an absent
                        // integration and an explicit 0 compare equal.
                        oldXicThreshold = method.getIntegration().getXicThreshold().ToDouble(0);
                    }
                    if (updatedMethod.haveIntegration())
                    {
                        newXicThreshold = updatedMethod.getIntegration().getXicThreshold().ToDouble(0);
                    }
                    compatible = oldXicThreshold == newXicThreshold;
                    if (!compatible)
                    {
                        doNotNeedToReRunLFQTimeAlign = false;
                        if (PurifierApiEnvironment.LoggingMonitor.IsLogLevelSet(ms_loggingmonitor.Level_e.info, ms_loggingmonitor.Source_e.PurifierServer))
                        {
                            ErrorCodes_e.LOG_QUANT_METHODS_NOT_COMPATIBLE.LogMessage(ms_loggingmonitor.Source_e.PurifierServer, new object[] { "XicThreshold has changed" });
                        }
                    }
                }

                if (compatible && originalSettings != null && updatedSettings != null)
                {
                    // Protein updates cannot span the ion / standard score boundary
                    if (originalSettings.IsPercolator != updatedSettings.IsPercolator)
                    {
                        compatible = false;
                    }
                    else if (originalSettings.ReportNumberHits < updatedSettings.ReportNumberHits)
                    {
                        compatible = false;
                    }
                    else if (originalSettings.SignificanceThreshold < updatedSettings.SignificanceThreshold)
                    {
                        compatible = false;
                    }
                    else if (originalSettings.ProteinGrouping != updatedSettings.ProteinGrouping)
                    {
                        compatible = false;
                    }
                    if (!compatible)
                    {
                        doNotNeedToReRunLFQTimeAlign = false;
                        if (PurifierApiEnvironment.LoggingMonitor.IsLogLevelSet(ms_loggingmonitor.Level_e.info, ms_loggingmonitor.Source_e.PurifierServer))
                        {
                            ErrorCodes_e.LOG_QUANT_METHODS_NOT_COMPATIBLE.LogMessage(ms_loggingmonitor.Source_e.PurifierServer, new object[] { "Protein grouping/thresholds has changed" });
                        }
                    }
                }

                if (compatible)
                {
                    compatible = AreReplicateFractionsCompatible(method, updatedMethod);
                    if (!compatible)
                    {
                        doNotNeedToReRunLFQTimeAlign = false;
                    }
                }

                // Primary range is smaller or equal than original used
                if (compatible)
                {
                    if (updatedRange != null && originalRange != null)
                    {
                        // A protein range that is the same or a subset can be served from the
                        // existing results; a wider range cannot.
                        compatible = updatedRange.IsSameOrSubsetOf(originalRange);
                        if (!compatible)
                        {
                            doNotNeedToReRunLFQTimeAlign = false;
                            if (PurifierApiEnvironment.LoggingMonitor.IsLogLevelSet(ms_loggingmonitor.Level_e.info, ms_loggingmonitor.Source_e.PurifierServer))
                            {
                                ErrorCodes_e.LOG_QUANT_METHODS_NOT_COMPATIBLE.LogMessage(ms_loggingmonitor.Source_e.PurifierServer, new object[] { "Protein range has increase" });
                            }
                        }
                    }
                }
            }
            // The flag holds compatibility, so it is negated to answer "requantitation required".
            return !compatible; // negate so return reflects doChangesRequireMSQuantLibRequantitation
        }

        /// <summary>
        /// Determines whether replicate component fractions are the same (same components, with same fraction keyed against the same file numbers)
        /// </summary>
        /// <param name="originalMethod">The original method.</param>
        /// <param name="updatedMethod">The updated method.</param>
        /// <returns>True if the method has identical matching replicate component fractions as the original method, false otherwise</returns>
        public static bool AreReplicateFractionsCompatible(this ms_quant_method originalMethod, ms_quant_method updatedMethod)
        {
            var retVal = true;
            // Returns true unless both methods are replicate, so a non-replicate pair never blocks
            // a comparison.
            if (originalMethod != null && updatedMethod != null && originalMethod.IsReplicate() && updatedMethod.IsReplicate())
            {
                retVal = false;
                retVal = originalMethod.getNumberOfComponents() == updatedMethod.getNumberOfComponents();
                if (retVal)
                {
                    var originalFilesAssociatedWithComponents = new HashSet<string>();
                    var updatedFilesAssociatedWithComponents = new HashSet<string>();

                    for (int i = 0; i < originalMethod.getNumberOfComponents(); i++)
                    {
                        var oc = originalMethod.getComponentByNumber(i);
                        foreach (var fileIndex in oc.GetComponentFileIndexes())
                        {
                            // Each key combines name, file index and fraction, e.g. "Ref_1_" for
                            // file 1 with no fraction or "C1_2_3" for fraction 3. The two sets
                            // must match exactly.
                            originalFilesAssociatedWithComponents.Add(string.Format("{0}_{1}_{2}", oc.getName(), fileIndex, oc.GetComponentFractionFromFileIndex(fileIndex)));
                        }

                        var nc = updatedMethod.getComponentByNumber(i);
                        foreach (var fileIndex in nc.GetComponentFileIndexes())
                        {
                            updatedFilesAssociatedWithComponents.Add(string.Format("{0}_{1}_{2}", nc.getName(), fileIndex, nc.GetComponentFractionFromFileIndex(fileIndex)));
                        }
                    }

                    // With equal counts, a one-way containment check is enough to prove set
                    // equality.
                    retVal = updatedFilesAssociatedWithComponents.Count == originalFilesAssociatedWithComponents.Count;
                    if (retVal)
                    {
                        foreach (var x in updatedFilesAssociatedWithComponents)
                        {
                            if (!originalFilesAssociatedWithComponents.Contains(x))
                            {
                                retVal = false;
                                break;
                            }
                        }
                    }
                }
            }
            return retVal;
        }
        /// <summary>
        /// For known to be LFQ quant methods (ms_quant_method.IsReplicate()), detect whether the two methods
        /// have compatible component replicate component - aka: compatible ratios
        /// </summary>
        /// <param name="originalMethod">The original method to compare with the updated method.</param>
        /// <param name="updatedMethod">The updated method to test for fraction compatibility.</param>
        /// <param name="ratioIndex">The index of the ratio position to compare.</param>
        /// <returns>True if the changes to the method do not break LFQ and the two methods remain LFQ compatible</returns>
        public static bool AreReplicateRatiosCompatible(this ms_quant_method originalMethod, ms_quant_method updatedMethod, int ratioIndex)
        {
            // An out-of-range ratioIndex, a difference in ratio count, or a non-replicate method
            // gives false rather than throwing.
            if (originalMethod != null && updatedMethod != null && 
                originalMethod.getNumberOfReportRatios() == updatedMethod.getNumberOfReportRatios() &&
                ratioIndex >= 0 && ratioIndex < originalMethod.getNumberOfReportRatios() &&
                originalMethod.IsReplicate() && updatedMethod.IsReplicate())
            {
                var or = originalMethod.getReportRatioByNumber(ratioIndex);
                var ur = updatedMethod.getReportRatioByNumber(ratioIndex);
                if (or.getNumberOfNumerators() != ur.getNumberOfNumerators())
                {
                    return false;
                }
                if (or.getNumberOfDenominators() != ur.getNumberOfDenominators())
                {
                    return false;
                }
                for (int i = 0; i < or.getNumberOfNumerators(); i++)
                {
                    var oNumerator = or.getNumeratorByNumber(i);
                    var uNumerator = ur.getNumeratorByNumber(i);
                    if (!compareReplicateRatioComponents(oNumerator, uNumerator, originalMethod, updatedMethod))
                    {
                        return false;
                    }
                }
                for (int i = 0; i < or.getNumberOfDenominators(); i++)
                {
                    var oDenominator = or.getDenominatorByNumber(i);
                    var uDenominator = ur.getDenominatorByNumber(i);
                    if (!compareReplicateRatioComponents(oDenominator, uDenominator, originalMethod, updatedMethod))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        private static bool compareReplicateRatioComponents(ms_quant_numerator originalComponent, ms_quant_numerator updatedComponent,
            ms_quant_method originalMethod, ms_quant_method updatedMethod)
        {
            // First test is the co-efficients are the same
            if (originalComponent.getCoefficient().ToDouble(0) != updatedComponent.getCoefficient().ToDouble(0))
            {
                return false;
            }

            var originalFileNumbers = GetReplicateComponentFileNumbers(originalMethod, originalComponent.getName());
            var updatedFileNumbers = GetReplicateComponentFileNumbers(updatedMethod, updatedComponent.getName());

            if (originalFileNumbers.Length != updatedFileNumbers.Length)
            {
                return false;
            }

            // no two original file numbers can exist so mimicing HashSet of some sort
            // ...having the key as the number is the quickest approach if only comparing one type
            var originalFileNumberMap = new HashSet<int>(originalFileNumbers);
            for (var i = 0; i < updatedFileNumbers.Length; i++)
            {
                // missing file indexes - can stop immediately
                if (!originalFileNumberMap.Contains(updatedFileNumbers[i]))
                {
                    return false;
                }

                // check fractions align
                // as quant methods can be LFQ and have all fractions 'undefined' we cannot assume that all file indexes are defined with fractions
                var originalFraction = originalMethod.TryGetReplicateComponentFractionFromFileIndex(updatedFileNumbers[i]);
                var updatedFraction = updatedMethod.TryGetReplicateComponentFractionFromFileIndex(updatedFileNumbers[i]);

                // check and ensure fractions are both null or both something
                if (originalFraction != updatedFraction)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Assuming the method you pass in is known to be a replicate method, (ms_quant_method.isReplicate)
        /// get the list of file numbers for a given component in the quant method
        /// </summary>
        /// <param name="method">The quant method to retrieve the file at file index numbers from</param>
        /// <param name="componentName">The name of the component to get the component indexes from</param>
        /// <returns>An array of file numbers (from 1) from a given component. It could be zero if the component is not found</returns>
        public static int[] GetReplicateComponentFileNumbers(this ms_quant_method method, string componentName)
        {
            if (method != null && method.IsReplicate())
            {
                var component = method.getComponentByName(componentName);
                if (component != null)
                {
                    // Holds file index contents, numbered from 1, in stored order.
                    var retVal = new int[component.getNumberOfFileIndexes()];
                    for (int i = 0; i < component.getNumberOfFileIndexes(); i++)
                    {
                        retVal[i] = component.getFileIndex(i).getContent();
                    }
                    return retVal;
                }
            }
            return new int[0];
        }

        /// <summary>
        /// Extracts the file indexes from a msparser file index
        /// </summary>
        /// <param name="component">The ms_quant_component to extract the content, (aka: source at file index) from</param>
        /// <returns>An array of content</returns>
        public static int[] GetComponentFileIndexes(this ms_quant_component component)
        {
            if (component != null && component.haveFileIndex())
            {
                var retVal = new int[component.getNumberOfFileIndexes()];
                for (int i = 0; i < retVal.Length; i++)
                {
                    retVal[i] = component.getFileIndex(i).getContent();
                }
                return retVal;
            }
            return new int[]{};
        }

        /// <summary>
        /// Gets the fraction value from a component in a method via the fileIndex and the fraction number
        /// </summary>
        /// <param name="component">The component to extract the fraction number from.</param>
        /// <param name="fileIndex">Index of the file.</param>
        /// <returns>The fraction number if there is one set for the given file index, otherwise null</returns>
        public static int? GetComponentFractionFromFileIndex(this ms_quant_component component, int fileIndex)
        {
            if (component != null && component.haveFileIndex())
            {
                for (int i = 0; i < component.getNumberOfFileIndexes(); i++)
                {
                    if (component.getFileIndex(i).getContent() == fileIndex)
                    {
                        return component.getFileIndex(i).haveFraction() ? component.getFileIndex(i).getFraction() : new int?();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Verifies whether the replicated component settings for LFQ are valid.
        /// A component may not exist for a file, and all files must be configured into components, all components must have a name (register as false when manually processed not by PA)
        /// the fractions must be specified if any (all components must have included fraction details for their source files)
        /// </summary>
        /// <param name="method">The ms_quant_method to inspect.</param>
        /// <param name="manager">The manager interface to enumerate the loaded data sources.</param>
        /// <param name="errorHandler">The error handler object to append any errors to.</param>
        /// <returns></returns>
        public static bool VerifyReplicateComponentSettings(this ms_quant_method method, IProjectManager manager, ErrorHandler errorHandler = null)
        {
            // The finally block logs the last error whenever errorHandler holds one, including
            // errors added by earlier callers.
            try
            {
                if (method != null && manager != null && method.IsReplicate())
                {
                    // All files must have an associated component
                    if (method.getNumberOfComponents() == manager.GetAllSources().Count)
                    {
                        // If you manually edit an output quant method file, you can relabel the file_index
                        // not to match the number of files
                        var files = new HashSet<int>();
                        var fractionPopulationCount = 0;
                        for (int i = 0; i < method.getNumberOfComponents(); i++)
                        {
                            // Only the first file index of each component is considered in this
                            // layout.
                            files.Add(method.getComponentByNumber(i).getFileIndex());
                            if (method.getComponentByNumber(i).getFileIndex(0).haveFraction())
                            {
                                fractionPopulationCount++;
                            }

                            // All components must be named otherwise the rendering will fail
                            var componentName = method.getComponentByNumber(i).getName();

                            if (componentName.IsNullOrWhiteSpace())
                            {
                                if (errorHandler != null)
                                {
                                    errorHandler.addError(ErrorCodes_e.ERR_INVALID_QUANT_COMPONENT_SETTINGS, PurifierRes.TXT_NOT_ALL_ASSIGNED_TO_COMPONENTS);
                                }
                                return false;
                            }
                        }

                        // Either all of the fraction numbers must be populated or none of them, can be a mix
                        if (fractionPopulationCount > 0 && fractionPopulationCount < method.getNumberOfComponents())
                        {
                            if (errorHandler != null)
                            {
                                errorHandler.addError(ErrorCodes_e.ERR_INVALID_QUANT_COMPONENT_SETTINGS, PurifierRes.TXT_FRACTIONS_NOT_SET_FOR_ALL_FILES);
                            }
                            return false;
                        }

                        // Fewer distinct files than components means two components share a file.
                        if (files.Count < method.getNumberOfComponents())
                        {
                            if (errorHandler != null)
                            {
                                errorHandler.addError(ErrorCodes_e.ERR_INVALID_QUANT_COMPONENT_SETTINGS, PurifierRes.TXT_NOT_ALL_ASSIGNED_TO_COMPONENTS);
                            }
                            return false;
                        }

                        for (int i = 1; i <= method.getNumberOfComponents(); i++)
                        {
                            if (!files.Contains(i))
                            {
                                if (errorHandler != null)
                                {
                                    errorHandler.addError(ErrorCodes_e.ERR_INVALID_QUANT_COMPONENT_SETTINGS, PurifierRes.TXT_NOT_ALL_ASSIGNED_TO_COMPONENTS);
                                }
                                return false;
                            }
                        }
                        return true;
                    }
                    else
                    {
                        // Second layout: components group several files and need fractions. At
                        // least two components are required.
                        if (method.getNumberOfComponents() < 2)
                        {
                            if (errorHandler != null)
                            {
                                errorHandler.addError(ErrorCodes_e.ERR_INVALID_QUANT_COMPONENT_SETTINGS, PurifierRes.TXT_AT_LEAST_TWO_COMPONENTS);
                            }
                            return false;
                        }
                        else
                        {
                            // Check for fractions, if lists don't exist at all in quant method
                            // set method to use lfq matching

                            MultiMap<string, int> fracList = new MultiMap<string, int>();
                            HashSet<int> files = new HashSet<int>();
                            List<string> componentlist = new List<string>();

                            for (int i = 0; i < method.getNumberOfComponents(); i++)
                            {
                                var comp = method.getComponentByNumber(i);
                                var compname = comp.getName();

                                // All components must be named (not blank).
                                if (compname.IsNullOrWhiteSpace())
                                {
                                    if (errorHandler != null)
                                    {
                                        errorHandler.addError(ErrorCodes_e.ERR_INVALID_QUANT_COMPONENT_SETTINGS, PurifierRes.TXT_NOT_ALL_ASSIGNED_TO_COMPONENTS);
                                    }
                                    return false;
                                }

                                componentlist.Add(compname);

                                // Add to the list of found files
                                for (int j = 0; j < comp.getNumberOfFileIndexes(); j++)
                                {
                                    if (!comp.getFileIndex(j).haveFraction())
                                    {
                                        if (errorHandler != null)
                                        {
                                            errorHandler.addError(ErrorCodes_e.ERR_INVALID_QUANT_COMPONENT_SETTINGS, PurifierRes.TXT_FRACTIONS_MUST_BE_SET_FOR_COMPONENTS);
                                        }
                                        return false;
                                    }
                                    else
                                    {
                                        fracList.Add(compname, comp.getFileIndex(j).getFraction());
                                    }

                                    files.Add(comp.getFileIndex(j).getContent());
                                }
                            }

                            // Count should == number of sources added to Purifier Analyst
                            if (files.Count != manager.GetAllSources().Count)
                            {
                                if (errorHandler != null)
                                {
                                    errorHandler.addError(ErrorCodes_e.ERR_INVALID_QUANT_COMPONENT_SETTINGS, PurifierRes.TXT_NOT_ALL_ASSIGNED_TO_COMPONENTS);
                                }
                                return false;
                            }

                            // Ensure all indices are set to a value (assuming indices are start from 1
                            for (int i = 1; i <= manager.GetAllSources().Count; i++)
                            {
                                if (!files.Contains(i))
                                {
                                    if (errorHandler != null)
                                    {
                                        errorHandler.addError(ErrorCodes_e.ERR_INVALID_QUANT_COMPONENT_SETTINGS, PurifierRes.TXT_NOT_ALL_ASSIGNED_TO_COMPONENTS);
                                    }
                                    return false;
                                }
                            }

                            // Ensure NO component fraction numbers are identical within each component.
                            for (int j = 0; j < componentlist.Count; j++)
                            {
                                // A repeated fraction within one component collapses in the set,
                                // e.g. fractions {1,2,2} give a count of 2 against 3.
                                var hs = new HashSet<int>(fracList[componentlist[j]]);

                                if (hs.Count != fracList[componentlist[j]].Count)
                                {
                                    if (errorHandler != null)
                                    {
                                        errorHandler.addError(ErrorCodes_e.ERR_INVALID_QUANT_COMPONENT_SETTINGS, PurifierRes.TXT_FRACTION_NUMBERS_MUST_BE_UNIQUE_IN_COMP);
                                    }
                                    {
                                        return false;
                                    }
                                }
                            }

                            // All good !
                            return true;
                        }
                    }
                }
                // Reached when the method or manager is null, or the method is not replicate.
                return false;
            }
            finally
            {
                if (errorHandler != null && !errorHandler.isValid())
                {
                    LogMessage(PurifierApiEnvironment.LoggingMonitor, errorHandler.getLastErrorString(), ms_loggingmonitor.Source_e.PurifierServer, ms_loggingmonitor.Level_e.warning, errorHandler.getLastError());
                }
            }
            
        }

        /// <summary>
        /// Returns the first component listing the file index; later components that share it are
        /// ignored.
        /// </summary>
        public static bool TryGetReplicateComponentFromFileIndex(this ms_quant_method method, int fileIndex, out ms_quant_component component)
        {
            component = null;
            if (method != null && method.IsReplicate())
            {
                for (int i = 0; i < method.getNumberOfComponents() && component == null; i++)
                {
                    ms_quant_component c = method.getComponentByNumber(i);
                    for (int j = 0; j < c.getNumberOfFileIndexes(); j++)
                    {
                        if (c.getFileIndex(j).getContent() == fileIndex)
                        {
                            component = c;
                            break;
                        }
                    }
                }
            }
            return component!=null;
        }

        /// <summary>
        /// Returns null when the file has no component or the matching entry has no fraction.
        /// </summary>
        public static int? TryGetReplicateComponentFractionFromFileIndex(this ms_quant_method method, int fileIndex)
        {
            ms_quant_component component;
            if (method.TryGetReplicateComponentFromFileIndex(fileIndex, out component))
            {
                for (int i = 0; i < component.getNumberOfFileIndexes(); i++)
                {
                    ms_quant_file_index fl = component.getFileIndex(i);
                    if (fl.haveFraction() && fl.getContent() == fileIndex)
                    {
                        return fl.getFraction();
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Any component holding more than one file means fractions are grouped.
        /// </summary>
        public static bool IsMethodLFQWithFractions(this ms_quant_method method)
        {
            if (method != null && method.IsReplicate())
            {
                var components = method.GetComponents();
                foreach (var ms_qc in components)
                {
                    if (ms_qc.getNumberOfFileIndexes() > 1)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public static bool HaveMS1QuantThresholdsChanged(this ms_quant_method method, ms_quant_method updatedMethod,
            MascotSearchDisplaySettings originalSettings = null, MascotSearchDisplaySettings updatedSettings = null)
        {
            var result = false;
            if (method != null && updatedMethod != null)
            {
                var allreadyProcessed = false;
                var testToProcess = 0;

                // The tests run in order 0 to 3 and stop at the first change found. Case 3 is
                // skipped when either settings object is null.
                while (allreadyProcessed == false && result == false) {
                    switch (testToProcess)
                    {
                        case 0:
                            string tmp;
                            // Unlike the requant check, this treats any threshold change in either
                            // direction as a change.
                            if (method.isMethodCompatible(updatedMethod, out tmp) != ms_quant_method.QuantitationProtocolCompatibility.MP_ERROR_NO_ERROR)
                            {
                                result = true;
                            }
                            break;
                        case 1:
                            result = !(method.haveQuality() == updatedMethod.haveQuality());
                            if (!result && method.haveQuality())
                            {
                                var oldQuality = method.getQuality();
                                var newQuality = updatedMethod.getQuality();

                                result = !(oldQuality.haveIsolatedPrecursor() == newQuality.haveIsolatedPrecursor());
                                if (!result)
                                {
                                    result = !(oldQuality.isIsolatedPrecursor() == newQuality.isIsolatedPrecursor());
                                }
                                if (!result)
                                {
                                    result = !(oldQuality.getIsolatedPrecursorThreshold().ToDouble(0) == newQuality.getIsolatedPrecursorThreshold().ToDouble(0));
                                }
                                if (!result)
                                {
                                    result = oldQuality.getPepThresholdType() != newQuality.getPepThresholdType();
                                }
                                // For "at least ..." types the numeric value is not used, so only
                                // other types compare it.
                                if (!result && !(oldQuality.getPepThresholdType().StartsWith("at least ")))
                                {
                                    result = oldQuality.getPepThresholdValue() != newQuality.getPepThresholdValue();
                                }
                                if (!result)
                                {
                                    result = !(oldQuality.isUniquePepseq() == newQuality.isUniquePepseq());
                                }
                                if (!result)
                                {
                                    result = !(oldQuality.getMinPrecursorCharge() == newQuality.getMinPrecursorCharge());
                                }
                                if (!result)
                                {
                                    result = !(oldQuality.haveTotalIntensity() == newQuality.haveTotalIntensity());
                                }
                                if (!result)
                                {
                                    result = !(oldQuality.isTotalIntensity() == newQuality.isTotalIntensity());
                                }
                                if (!result && newQuality.isTotalIntensity())
                                {
                                    result = !(oldQuality.getTotalIntensityThreshold().ToDouble(0) == newQuality.getTotalIntensityThreshold().ToDouble(0));
                                }
                            }
                            break;
                        case 2:
                            result = !(method.haveIntegration() == updatedMethod.haveIntegration());
                            if (!result && method.haveIntegration())
                            {
                                var oldIntegration = method.getIntegration();
                                var newIntegration = updatedMethod.getIntegration();
                                result = !(oldIntegration.haveMatchedRho() == newIntegration.haveMatchedRho());
                                if (!result && oldIntegration.haveMatchedRho())
                                {
                                    result = !(oldIntegration.getMatchedRho().ToDouble(0) == newIntegration.getMatchedRho().ToDouble(0));
                                }
                                if (!result)
                                {
                                    result = !(oldIntegration.haveElutionProfileCorrelationThreshold() == newIntegration.haveElutionProfileCorrelationThreshold());
                                    if (!result && oldIntegration.haveElutionProfileCorrelationThreshold())
                                    {
                                        result = !(oldIntegration.getElutionProfileCorrelationThreshold().ToDouble(0) == newIntegration.getElutionProfileCorrelationThreshold().ToDouble(0));
                                    }
                                }
                            }
                            break;
                        case 3:
                            if (originalSettings != null && updatedSettings != null)
                            {
                                result = !(originalSettings.IsPercolator == updatedSettings.IsPercolator);
                                if (!result)
                                {
                                    result = !(originalSettings.ReportNumberHits == updatedSettings.ReportNumberHits);
                                }
                                if (!result)
                                {
                                    result = !(originalSettings.SignificanceThreshold == updatedSettings.SignificanceThreshold);
                                }
                                if (!result)
                                {
                                    result = !(originalSettings.ProteinGrouping == updatedSettings.ProteinGrouping);
                                }
                            }
                            break;
                        default:
                            allreadyProcessed = true;
                            break;
                    }
                    ++testToProcess;
                }
            }
            return result;
        }

        /// <summary>
        /// Determines whether this instance has satellites.
        /// </summary>
        /// <param name="method">The quantitation method.</param>
        /// <returns>True if any component has components defined, false otherwise</returns>
        public static bool HaveSatellites(this ms_quant_method method)
        {
            if (method != null)
            {
                for (int i = 0; i < method.getNumberOfComponents(); i++)
                {
                    if (method.getComponentByNumber(i).haveSatellite())
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Determines whether the ms_quant_method has a normalisation method other than ms_quant_normalisation.NONE
        /// </summary>
        /// <param name="method">The method to test.</param>
        /// <returns>True if the method employs normalisation, false otherwise</returns>
        public static bool HaveNormalisationMethod(this ms_quant_method method)
        {
            return method != null && method.haveNormalisation() && method.getNormalisation().haveMethod() && method.getNormalisation().getMethod() != QuantitationData.NormalisationMethod_e.none.ToString();
        }

        public static bool IsPrecursor(this ms_quant_method method)
        {
            return method != null && method.getProtocol() != null && method.getProtocol().getPrecursor() != null;
        }

        public static bool IsAverage(this ms_quant_method method)
        {
            return method != null && method.getProtocol() != null && method.getProtocol().getAverage() != null;
        }

        public static bool IsReplicate(this ms_quant_method method)
        {
            return method != null && method.getProtocol() != null && method.getProtocol().getReplicate() != null;
        }

        public static bool IsReporter(this ms_quant_method method)
        {
            return method != null && method.getProtocol() != null && method.getProtocol().getReporter() != null;
        }

        public static bool IsMultiplex(this ms_quant_method method)
        {
            return method != null && method.getProtocol() != null && method.getProtocol().getMultiplex() != null;
        }

        public static int? GetIndexFromFileIndex(this ms_quant_component component, int fileIndex)
        {
            if (component != null && component.haveFileIndex())
            {
                for (int i = 0; i < component.getNumberOfFileIndexes(); i++)
                {
                    if (component.getFileIndex(i).getContent() == fileIndex)
                    {
                        return i;
                    }
                }
            }
            return null;
        }

        public static int? GetFileIndexFromFraction(this ms_quant_component component, int fraction)
        {
            if (component != null && component.haveFileIndex())
            {
                for (int i = 0; i < component.getNumberOfFileIndexes(); i++)
                {
                    if (component.getFileIndex(i).haveFraction() && component.getFileIndex(i).getFraction() == fraction)
                    {
                        return component.getFileIndex(i).getContent();
                    }
                }
            }
            return null;
        }

        public static bool CompareRatioDefinitions(this ms_quant_ratio ratio, ms_quant_ratio other, out bool namesMatch, out bool numeratorsMatch, out bool denominatorsMatch)
        {
            namesMatch = true;
            numeratorsMatch = true;
            denominatorsMatch = true;
            if (ratio == null || other == null)
            {
                namesMatch = false;
                numeratorsMatch = false;
                denominatorsMatch = false;
            }
            else
            {
                namesMatch = ratio.getName().Equals(other.getName());

                numeratorsMatch = ratio.getNumberOfNumerators() == other.getNumberOfNumerators();
                for (var i = 0; i < ratio.getNumberOfNumerators() && numeratorsMatch; i++)
                {
                    var oNumerator = ratio.getNumeratorByNumber(i);
                    var uNumerator = other.getNumeratorByNumber(i);
                    numeratorsMatch = numeratorsMatch & oNumerator.getName() == uNumerator.getName();
                    numeratorsMatch = numeratorsMatch & oNumerator.getCoefficient().ToDouble(0) == uNumerator.getCoefficient().ToDouble(0);
                }
                denominatorsMatch = ratio.getNumberOfDenominators() == other.getNumberOfDenominators();
                for (var i = 0; i < ratio.getNumberOfDenominators() && denominatorsMatch; i++)
                {
                    var oDenominator = ratio.getDenominatorByNumber(i);
                    var uDenominator = other.getDenominatorByNumber(i);
                    denominatorsMatch = denominatorsMatch & oDenominator.getName() == uDenominator.getName();
                    denominatorsMatch = denominatorsMatch & oDenominator.getCoefficient().ToDouble(0) == uDenominator.getCoefficient().ToDouble(0);
                }
            }
            return namesMatch && numeratorsMatch && denominatorsMatch;
        }

        /// <summary>
        /// Gets the method from an integrator field value
        /// </summary>
        /// <param name="integration">The integration field</param>
        /// <returns>The refined method from an integrator field value if set/matches to value in enum, otherwise none</returns>
        public static QuantitationData.IntegrationMethod_e GetMethod(this ms_quant_integration integration)
        {
            QuantitationData.IntegrationMethod_e method;
            if (integration != null && Enum.TryParse(integration.getMethod(), out method))
            {
                return method;
            }
            return QuantitationData.IntegrationMethod_e.none;
        }

        public static QuantitationData.IntegrationSource_e GetSource(this ms_quant_integration integration)
        {
            QuantitationData.IntegrationSource_e source;
            if (integration != null && Enum.TryParse(integration.getSource(), out source))
            {
                return source;
            }
            return QuantitationData.IntegrationSource_e.survey;
        }

        public static bool SetMethod(this ms_quant_integration integration, QuantitationData.IntegrationMethod_e method)
        {
            if (integration != null && integration.GetMethod() != method)
            {
                integration.setMethod(method.GetFieldName());
                return true;
            }
            return false;
        }

        public static bool SetSource(this ms_quant_integration integration, QuantitationData.IntegrationSource_e source)
        {
            if (integration != null && integration.GetSource() != source)
            {
                integration.setSource(source.GetFieldName());
                return true;
            }
            return false;
        }

        public static void SetSelection(this ms_quant_average average, AveragePeptideSelection_e selection)
        {
            if (average != null)
            {
                switch (selection)
                {
                    case AveragePeptideSelection_e.UNIQUE_SEQUENCE:
                        average.setSelection("unique_sequence");
                        break;
                    case AveragePeptideSelection_e.UNIQUE_MR:
                        average.setSelection("unique_mr");
                        break;
                    case AveragePeptideSelection_e.UNIQUE_MZ:
                        average.setSelection("unique_mz");
                        break;
                    default:
                        throw new PurifierApiInternalException(ErrorCodes_e.ERR_INVALID_PARAMETER_VALUE.GetErrorString("selection"), ErrorCodes_e.ERR_INVALID_PARAMETER_VALUE);
                }
            }
        }
        #endregion

        #region logging

        /// <summary>
        /// Determines whether that is log level currently set in the loggingmonitor
        /// </summary>
        /// <param name="loggingmonitor">The loggingmonitor object to test</param>
        /// <param name="level">The level to test is flagged</param>
        /// <param name="src">The location which this is being logged from. It defaults PUrifierServer</param>
        /// <returns>
        ///   <c>true</c> if [is log level set] [the specified level]; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsLogLevelSet(this ms_loggingmonitor loggingmonitor, ms_loggingmonitor.Level_e level,
            ms_loggingmonitor.Source_e src = ms_loggingmonitor.Source_e.PurifierServer)
        {
            // level is a bit flag tested against the source's mask.
            return (loggingmonitor.getLogMask((uint) src) & (int) level) > 0;
        }

        /// <summary>
        /// Logs the exception.
        /// </summary>
        /// <param name="loggingmonitor">The loggingmonitor object to log the exception into.</param>
        /// <param name="e">The exception to print.</param>
        /// <param name="src">The source of the logging message - defaults to PurifierServer.</param>
        /// <param name="logStackTrace">if set to <c>true</c> log stack trace also.</param>
        /// <param name="srcFileName">Name of the source file.</param>
        /// <param name="srcFileLineNum">The source file line number.</param>
        public static void LogException(this ms_loggingmonitor loggingmonitor, Exception e, ms_loggingmonitor.Source_e src = ms_loggingmonitor.Source_e.PurifierServer, bool logStackTrace = false,
            [CallerFilePath] string srcFileName = "", [CallerLineNumber] int srcFileLineNum = 0)
        {
            // Non-internal exceptions are wrapped so an error code is always available.
            PurifierApiInternalException ex2 = e is PurifierApiInternalException ? e as PurifierApiInternalException : new PurifierApiInternalException(e);
            loggingmonitor.logMessage(ms_loggingmonitor.Level_e.error, src, (int) ex2.ErrorCode, ex2.Message ?? "", srcFileName, srcFileLineNum);
            if (logStackTrace)
            {
                try
                {
                    loggingmonitor.logMessage(ms_loggingmonitor.Level_e.error, src, (int) ex2.ErrorCode, e.ToLogString(System.Environment.StackTrace) ?? "", srcFileName, srcFileLineNum);
                }
                catch (ArgumentNullException)
                {
                    loggingmonitor.logMessage(ms_loggingmonitor.Level_e.error, src, (int) ex2.ErrorCode, e.StackTrace ?? "", srcFileName, srcFileLineNum);
                }

                if (e is PurifierApiInternalException && ex2.InnerException != null)
                {
                    loggingmonitor.logMessage(ms_loggingmonitor.Level_e.error, src, (int) ex2.ErrorCode, ex2.InnerExceptionStackTrace, srcFileName, srcFileLineNum);
                }
            }
        }

        /// <summary>
        /// Logs a message to the logging monitor object.
        /// </summary>
        /// <param name="loggingmonitor">The loggingmonitor object to log the messsage into.</param>
        /// <param name="message">The message.</param>
        /// <param name="source">The source of the logging message - defaults to PurifierServer.</param>
        /// <param name="level">The level of the logging message - defaults to info.</param>
        /// <param name="errorCode">The error core associated with the message.</param>
        /// <param name="srcFileName">Name of the source file.</param>
        /// <param name="srcFileLineNum">The source file line number.</param>
        public static void LogMessage(this ms_loggingmonitor loggingmonitor, string message,
            ms_loggingmonitor.Source_e source = ms_loggingmonitor.Source_e.PurifierServer, ms_loggingmonitor.Level_e level = ms_loggingmonitor.Level_e.info, int errorCode = (int)ErrorCodes_e.ERR_UNKNOWN,
            [CallerFilePath] string srcFileName = "", [CallerLineNumber] int srcFileLineNum = 0)
        {
            if (loggingmonitor.IsLogLevelSet(level))
            {
                loggingmonitor.logMessage(level, source, errorCode, message, srcFileName, srcFileLineNum);
            }
        }
        #endregion

        #region mdro

        /// <summary>
        /// Determines whether the specified distiller sub-search is in the master search.
        /// </summary>
        /// <param name="masterSearch">The master search.</param>
        /// <param name="status">The distiller search status object reference.</param>
        /// <returns>True if the distiller search (Library/DB/PTM distiller instance) is contained in the master search, false otherwise</returns>
        public static bool IsSubSearch(this ms_distiller_master_search masterSearch, PurifierSearchStatus status)
        {
            for (int i = 1; i <= masterSearch.getNumSubsearches(); ++i)
            {
                var subsearch = masterSearch.getSubsearch(i);
                if (subsearch.getTaskId().EqualsIgnoreCase(status.getTaskId())
                    && subsearch.getTitle().EqualsIgnoreCase(status.getTitle())
                    && subsearch.getResultsFile().EqualsIgnoreCase(status.getResultsFile()))
                {
                    return true;
                }
                // A case-sensitive task ID plus the results file is enough to match, even when
                // titles differ.
                if (subsearch.getTaskId().Equals(status.getTaskId()) // NOTE: important so include it
                    && subsearch.getResultsFile().EqualsIgnoreCase(status.getResultsFile()))
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Determines whether the specified umod config file contains the modification by using the modifcation fullname
        /// </summary>
        /// <param name="umod">The umod.</param>
        /// <param name="modName">The mod fullname.</param>
        /// <returns>True if the umod contains the named modification, false otherwise</returns>
        public static bool Contains(this ms_umod_configfile umod, string modName)
        {
            return umod != null && umod.getModBrickByName(modName) != null;
        }

        /// <summary>
        /// Reads the config file from fileLocation.
        /// </summary>
        /// <param name="umod">The umod.</param>
        /// <param name="fileLocation">The file location.</param>
        /// <param name="schemaFile">The schema file.</param>
        /// <param name="connection">The connection.</param>
        /// <returns>True if the umod config file could be read, false otherwise</returns>
        public static bool ReadFile(this ms_umod_configfile umod, string fileLocation, string schemaFile, ms_connection_settings connection = null)
        {
            if (umod != null)
            {
                umod.clearAllErrors();
                if (connection != null)
                {
                    umod.setConnectionSettings(connection);
                }
                if (!schemaFile.IsNullOrWhiteSpace())
                {
                    umod.setSchemaFileName(schemaFile);
                }
                umod.setFileName(fileLocation);
                umod.read_file();
                return umod.isValid();
            }
            return false;
        }

        /// <summary>
        /// Gets the distiller mascot results file mzdata single peaklist per precursor charge flag.
        /// </summary>
        /// <param name="resfile">The resfile.</param>
        /// <returns>True if single peaklists per precursor charge flag was found, false if the Mascot results file version could not be determined</returns>
        public static bool? IsSinglePeakListPerPrecursorCharge(this ms_mascotresfile resfile)
        {
            // Versions from 2.6 onward record this flag; earlier versions or an unreadable version
            // give null, and a missing value means false.
            var mdroVersionNewThan3 = resfile.IsMDROVersionNewThanOrTheSame(2, 6, -1, -1);
            if (mdroVersionNewThan3 == true)
            {
                var mzdataSingleCharge = resfile.getSectionValueStr(ms_mascotresfile.section.SEC_PARAMETERS, "_DISTILLER_SINGLE_PEAK_LIST_PER_PRECURSOR_CHARGE");
                if (!mzdataSingleCharge.IsNullOrWhiteSpace())
                {
                    return mzdataSingleCharge.ToBool();
                }
                return false;
            }
            return null;
        }

        /// <summary>
        /// Gets the distiller_mdro version recorded in the search parameters of the Mascot results file
        /// </summary>
        /// <param name="resfile">The MascotResults file</param>
        /// <returns>The version string, if recorded</returns>
        public static string GetMDROVersionUsed(this ms_mascotresfile resfile)
        {
            return resfile.getSectionValueStr(ms_mascotresfile.section.SEC_PARAMETERS, "_DISTILLER_MDRO_VERSION");
        }

        /// <summary>
        /// For the mdro files which were created with the distiller version as passed in in the results file,
        /// is the distiller version in the file at least newer than or the same as the one passed in
        /// </summary>
        /// <param name="resfile">The MascotResults file</param>
        /// <param name="major">The distiller_mdro major version number.</param>
        /// <param name="minor">The distiller_mdro minor version number.</param>
        /// <param name="running">The distiller_mdro running version number.</param>
        /// <param name="revision">The distiller_mdro revision version number.</param>
        /// <returns>True if the distiller version is the same or newer than the given version numbers, false otherwise</returns>
        public static bool? IsMDROVersionNewThanOrTheSame(this ms_mascotresfile resfile, int major, int minor = -1, int running = -1, int revision = -1)
        {
            var distillerVersion = resfile.GetMDROVersionUsed();
            if (distillerVersion.IsNullOrWhiteSpace())
            {
                return null;
            }
            try
            {
                return ExtensionMethods.IsNewerThanOrTheSame(Version.Parse(distillerVersion), major, minor, running, revision);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Gets the search parameters from the Mascot result file, such as crl, databases, parse rules (tol etc) etc.
        /// </summary>
        /// <param name="resfile">The results file.</param>
        /// <returns>A dictionary map of the search parameters</returns>
        public static Dictionary<string, string> GetSearchParameters(this ms_mascotresfile resfile)
        {
            var result = new Dictionary<string, string>();
            foreach (var s in Enum.GetNames(typeof(SearchMimeNames_e)))
            {
                var value = resfile.getSectionValueStr(ms_mascotresfile.section.SEC_PARAMETERS, s);
                // DB is rebuilt from ms_searchparams as a comma list, e.g. "A,B" for two
                // databases.
                if (s == SearchMimeNames_e.DB.ToString())
                {
                    value = "";
                    var searchParams = new ms_searchparams(resfile);
                    for (var i = 1; i <= searchParams.getNumberOfDatabases(); i++)
                    {
                        if (i > 1)
                        {
                            value = value + ",";
                        }
                        value = value + searchParams.getDB(i);
                    }
                }
                // Empty parameters are left out, so lookups fall back to the default value.
                if (!value.IsNullOrWhiteSpace())
                {
                    result[s] = value;
                }   
            }
            return result;
        }

        /// <summary>
        /// Reads a results file and will compare its search parameters with a list of parameters
        /// that are provided to it.
        /// </summary>
        /// <param name="resfile">The resultx file.</param>
        /// <param name="mParams">The search parameters.</param>
        /// <returns>True if they are the same, false otherwise</returns>
        public static bool CompareSearchParams(this ms_mascotresfile resfile, Dictionary<string, string> mParams)
        {
            var retVal = true;
            // At debug level every field is compared and logged. Otherwise the loop stops at the
            // first mismatch.
            var verbose = ms_loggingmonitor.getDefaultMonitor().IsLogLevelSet(ms_loggingmonitor.Level_e.debug);
            foreach (var s in Enum.GetNames(typeof(SearchMimeNames_e)))
            {
                // adding com to the verification test will cause verification tests to fail
                // must remove it, until Mascot distiller is added as an independant job
                if (s == SearchMimeNames_e.COM.ToString())
                    continue;

                if (s == SearchMimeNames_e.USERNAME.ToString() ||
                    s == SearchMimeNames_e.USEREMAIL.ToString() ||
                    s == SearchMimeNames_e.USERID.ToString())
                    continue;

                if (s == SearchMimeNames_e.FILE.ToString()) // test fist for a quick exit
                    continue;
                if (s == SearchMimeNames_e.IT_MODS_STR.ToString())
                    continue;
                if (s == SearchMimeNames_e.MODS_STR.ToString())
                    continue;
                if (s == SearchMimeNames_e.FORMVER.ToString())
                    continue;

                if (s == SearchMimeNames_e.SUBCLUSTER.ToString())
                    continue;

                if (mParams.ContainsKey(s))
                {
                    var newValue = mParams[s] ?? "";
                    string value;
                    // check for databases aand strip off the double quotes
                    if (s == SearchMimeNames_e.DB.ToString())
                    {
                        value = null;
                        var searchParams = new ms_searchparams(resfile);
                        for (var i = 1; i <= searchParams.getNumberOfDatabases(); i++)
                        {
                            if (i > 1)
                            {
                                value = value + ",";
                            }
                            value = value + searchParams.getDB(i);
                        }
                        // Keeps searchParams alive until its native calls have completed.
                        GC.KeepAlive(searchParams);
                    }
                    else if (s == SearchMimeNames_e.PEP_ISOTOPE_ERROR.ToString()
                        || s == SearchMimeNames_e.DECOY.ToString()
                        || s == SearchMimeNames_e.ERRORTOLERANT.ToString()
                        || s == SearchMimeNames_e.ERRTOLREPEAT.ToString())
                    {
                        value = resfile.getSectionValueStr(ms_mascotresfile.section.SEC_PARAMETERS, s);
                        // NOTE: sometimes we get passed in empty strings as '0' so test for this case!
                        if (value.IsNullOrWhiteSpace()) value = "0";
                        if (newValue.IsNullOrWhiteSpace()) newValue = "0";
                    }
                    else if (s == SearchMimeNames_e.FILE.ToString()) // HACK: Mascot keeps default setting without tempfile, we append in SaveSettings
                    {
                        value = resfile.getSectionValueStr(ms_mascotresfile.section.SEC_PARAMETERS, s);
                        // Maps "tempfile" to the same placeholder on both sides so the two values
                        // still compare equal. FILE is skipped earlier, so this branch is
                        // unreachable.
                        if (value.EqualsIgnoreCase("tempfile")) value = "---";
                        if (newValue.EqualsIgnoreCase("tempfile")) newValue = "---";
                    }
                    else
                    {
                        value = resfile.getSectionValueStr(ms_mascotresfile.section.SEC_PARAMETERS, s);
                    }
                    if (s == SearchMimeNames_e.DB.ToString() 
                        || s == SearchMimeNames_e.MODS.ToString()
                        || s == SearchMimeNames_e.IT_MODS.ToString())
                    {
                        if (newValue.Contains("\""))
                        {
                            newValue = newValue.Replace("\"", "");
                        }
                        // NOTE: If there are multiple databases, or modifications they may
                        // be in a different order in latter versions of Mascot
                        // as the individual entries in the list are not sorted.
                        var av = string.Join(",", value.Split(',').Select(x => x).OrderBy(x => x));
                        var bv = string.Join(",", newValue.Split(',').Select(x => x).OrderBy(x => x));
                        if (av == bv)
                        {
                            newValue = value;
                        }
                    }
                    var compAreTheSame = false;
                    // Numeric strings compare by value, so "1" and "1.0" are equal.
                    if ((newValue.IsNumeric() && value.IsNumeric()))
                    {
                        compAreTheSame = newValue.ToDouble(0) == value.ToDouble(0);
                    }
                    else
                    {
                        compAreTheSame = value == newValue;
                    }
                    retVal &= compAreTheSame;
                    if (verbose)
                    {
                        logMessage(
                            ms_loggingmonitor.getDefaultMonitor(), 
                            ms_loggingmonitor.Level_e.debug, 
                            ms_loggingmonitor.Source_e.PurifierServer, 
                            0,
                            string.Format("Field {0}: {1}={2} ({3})", s, value, newValue, compAreTheSame ? "OK" : "Fail"));
                    }
                }
                else
                {
                    // A parameter not passed in is expected to be empty in the file. For the flag
                    // fields a stored "0" counts as empty.
                    var value = resfile.getSectionValueStr(ms_mascotresfile.section.SEC_PARAMETERS, s);
                    if (value == null) value = string.Empty;
                    var newValue = string.Empty;

                    if (s == SearchMimeNames_e.PEP_ISOTOPE_ERROR.ToString()
                        || s == SearchMimeNames_e.DECOY.ToString() 
                        || s == SearchMimeNames_e.ERRORTOLERANT.ToString()
                        || s == SearchMimeNames_e.ERRTOLREPEAT.ToString())
                    {
                        // NOTE: pep_isotopic_error cannot be zero - yet the default value is 0 in the dropdown box
                        if (value == "0") value = string.Empty;
                    }
                    var compAreTheSame = false;
                    if (newValue.IsNumeric() && value.IsNumeric())
                    {
                        compAreTheSame = newValue.ToDouble(0) == value.ToDouble(0);
                    }
                    else
                    {
                        compAreTheSame = value == newValue;
                    }
                    retVal &= compAreTheSame;
                    if (verbose)
                    {
                        logMessage(
                            ms_loggingmonitor.getDefaultMonitor(),
                            ms_loggingmonitor.Level_e.debug,
                            ms_loggingmonitor.Source_e.PurifierServer,
                            0,
                            string.Format("Field {0}: {1}={2} ({3})", s, value, newValue, compAreTheSame ? "OK" : "Fail"));
                    }
                }
                if (!retVal && !verbose) break;
            }
            if (verbose)
            {
                logMessage(
                    ms_loggingmonitor.getDefaultMonitor(),
                    ms_loggingmonitor.Level_e.debug,
                    ms_loggingmonitor.Source_e.PurifierServer,
                    0,                    
                    retVal ? "Search parameters were identical" : "Search parameters were different");
            }
            return retVal;
        }
        #endregion

        #region ms parameters

        /// <summary>
        /// Gets the TOL value from from a searchparams object.
        /// </summary>
        /// <param name="_params">The search parameters.</param>
        /// <param name="scaleMass">The scale mass.</param>
        /// <returns></returns>
        public static double tolValue(this ms_searchparams _params, double scaleMass)
        {
            // for some reason ms_searchparams _params.getTOLValue() does not work

            if (_params.getTOLU().EqualsIgnoreCase("%"))
            {
                // For %, 0.1% at 1000 Da gives 1 Da. For ppm, 10 ppm at 1000 Da gives 0.01 Da.
                return scaleMass * _params.getTOL() / 100.0;
            }
            else if (_params.getTOLU().EqualsIgnoreCase("Da"))
            {
                return _params.getTOL();
            }
            else if (_params.getTOLU().EqualsIgnoreCase("ppm"))
            {
                return scaleMass * _params.getTOL() / 1000000.0f;
            }
            else if (_params.getTOLU().EqualsIgnoreCase("mmu"))
            {
                return _params.getTOL() / 1000.0f;
            }
            // An unrecognised unit gives a tolerance of 0.
            return 0.0f;
        }

        /// <summary>
        /// Gets the error message from the login result.
        /// We need to alter the msparer API code to have the correct mascot server
        /// added to the beginning of the string we expect to lookup, of form IDS_AUTH_COOKIES_LoginSuccessful
        /// <param name="code">The login result code</param>
        /// <returns>The string briefing detailing what the login error code means</returns>
        /// </summary>
        public static string GetErrorMessage(this ms_http_client.LoginResultCode code)
        {
            return code.ToString().ToResourceMessage();
        }
        #endregion

        #region quantitation
        /// <summary>
        /// Loads a CDB file into the ms_ms1quantitation object querying whether the original method has had its method
        /// change such that the quantitation data is not compatible with the new quant method settings.
        /// By passing in the original ms_quant_method the correct comparison can be made whether the new results can
        /// query for incompatibility.
        /// </summary>
        /// <param name="quantResults">The quantitation results as an ms_ms1quantitation object</param>
        /// <param name="method">The ms_quant_method.</param>
        /// <param name="cdbFilename">The CDB filename.</param>
        /// <param name="cacheFilename">The cache filename.</param>
        /// <param name="originalMethod">The original method.</param>
        /// <param name="revalidateQualityThresholds">Whether to the peptide quant thresholds should be re-checked</param>
        /// <returns></returns>
        public static bool LoadMS1QuantitationCdbFiles(this ms_ms1quantitation quantResults, ms_quant_method method, string cdbFilename, 
            string cacheFilename, ms_quant_method originalMethod = null, bool revalidateQualityThresholds = true)
        {
            var retVal = true;
            if (originalMethod != null)
            {
                // If the new method needs a requantitation, the CDB is not loaded and false is
                // returned.
                retVal = !originalMethod.DoChangesRequireMSQuantLibRequantitation(method);
            }
            if (retVal)
            {
                Task<bool> r = Task<bool>.Factory.StartNew(() =>
                {
                    return quantResults.loadCdbFile(cdbFilename, cacheFilename, revalidateQualityThresholds);
                });

                // no need to setup a task pump task for MonitorProgressInfo as the Wait method will block the UI until the method returns
                // We need to call MonitorProgressInfo, as the default progress pump thread will already be performing the download task
                // and there will be no available threads to process anything else without this path
                QuantitationData.WaitForRunLoadQuant(r, quantResults);

                retVal = r.Result && quantResults.isValid();
            }
            return retVal;
        }

        /// <summary>
        /// Loads the results from multiple CDB files associated with segmented extended dynamic ranges (ESDs)
        /// These segmented files can also contain fraction information of non segmented results
        /// </summary>
        /// <param name="quantitationResult">The quantitation result object.</param>
        /// <param name="summary">The peptide summary.</param>
        /// <param name="method">The quant method.</param>
        /// <param name="cdbFilenames">The cdb file names of the separate segmented result files</param>
        /// <param name="cacheFilenames">The path to the quant cache files of the segmented result files.</param>
        /// <param name="token">The cancellation token</param>
        /// <param name="originalMethod">The original method used to test whether the method is compatible to load the CDB/cache files.</param>
        /// <returns>True if the method loaded the set of cache/CDB files, false otherwise</returns>
        public static bool LoadMergedReport(this ms_ms1quantitation quantitationResult, ms_peptidesummary summary,
            ms_quant_method method, VectorString cdbFilenames, VectorString cacheFilenames, CancellationToken token = new CancellationToken(), ms_quant_method originalMethod = null)
        {
            // We cannot lazy load the merged report either to a memory based copy of CDB file
            // ...or leave the original files from the server in place
            // The motivation is purely to allow multi-file search results to take advantage of the
            // ...protein inference map loaded the MSQuant library, can we lazy load thec cache now

            var retVal = true;
            if (originalMethod != null)
            {
                retVal = !originalMethod.DoChangesRequireMSQuantLibRequantitation(method);
            }

            if (retVal)
            {
                // no need to pump this through the task queue
                var quantitation = new ms_ms1quantitation(summary, method);
                LockableValue<bool> createQuantCompleted = new LockableValue<bool>(false);
                bool mergeCancelled = false;

                Task createQuantTask = Task.Factory.StartNew(() =>
                {
                    retVal = quantitation.mergeQuantitationResults(cdbFilenames, cacheFilenames,
                        ms_ms1quantitation.MERGE_QUANT_RESULTS_FLAGS.MS1_QUANT_IGNORE_FILE_SEGMENTATION, originalMethod);
                }, token);

                Task progressTask = Task.Factory.StartNew(() =>
                    {
                        // MonitorProgressInfo returns true on cancel, so a cancel clears retVal.
                        // The outcome is combined with retVal once this task has finished.
                        mergeCancelled = quantitation.getProgressInfo().MonitorProgressInfo(createQuantCompleted);
                    }, PurifierProgressPump.GetDefaultProgressPump().CancellationSource.Token);

                createQuantTask.WaitForCompleted();
                // This signal stops the polling loop; it must be set after the merge task ends or
                // the wait below never returns.
                createQuantCompleted.Value = true;

                retVal &= quantitation.isValid();

                progressTask.Wait();
                retVal &= !mergeCancelled;

                // Save the merged object to local temporary files
                // then reload from those files - this has to happen
                // so the rendering code can move onto lazy access method
                // as massively reduces necessary memory foot print
                // ...you could potentially get away with not doing the load
                // ...once you have created the temporary file, but equally
                // ...it potentially fails for multifile segmented data
                if (retVal)
                {
                    // Temp files are registered for later deletion rather than disposed here,
                    // because the reloaded result reads them lazily.
                    var cdbTempFilename = new TemporaryFile(".tmp");
                    var quantTempFilename = new TemporaryFile(".tmp");
                    PurifierApiEnvironment.RegisterTemporaryFileForDeletion(cdbTempFilename);
                    PurifierApiEnvironment.RegisterTemporaryFileForDeletion(quantTempFilename);

                    LockableValue<bool> completedStep = new LockableValue<bool>(false);
                    Task stepTask = Task.Factory.StartNew(() =>
                    {
                        quantitation.saveCdbFile(cdbTempFilename.FilePath, quantTempFilename.FilePath);
                        completedStep.Value = true;
                    });

                    Task progressTask2 = Task.Factory.StartNew(() =>
                    {
                        retVal &= !quantitation.getProgressInfo().MonitorProgressInfo(completedStep, false);
                    }, PurifierProgressPump.GetDefaultProgressPump().CancellationSource.Token);

                    stepTask.WaitForCompleted();
                    progressTask2.Wait();
                    // The merged in-memory object is released once it has been saved; only the
                    // lazily loaded reload is kept.
                    quantitation.Dispose();

                    if (retVal)
                    {
                        completedStep.Value = false;

                        // Reload the data - shucks - we have to copy
                        // ...massive data which has already loaded, but it is how it has to be
                        // ...as there is no way of taking an existing CDB file and converting it
                        // ...to become a lazily accessed file
                        Task stepTask2 = Task.Factory.StartNew(() =>
                        {
                            quantitationResult.loadCdbFile(cdbTempFilename.FilePath, quantTempFilename.FilePath);
                            completedStep.Value = true;
                        });

                        // no need to pump this through the task queue
                        Task.Factory.StartNew(() =>
                        {
                            // This monitor task is not awaited, so a cancel during the reload may
                            // not be reflected in the returned value.
                            retVal &= !quantitationResult.getProgressInfo().MonitorProgressInfo(completedStep, false, PurifierRes.TXT_COMPLETING_MERGE);
                        }, PurifierProgressPump.GetDefaultProgressPump().CancellationSource.Token);

                        stepTask2.WaitForCompleted();
                    }

                    // Ensure we pick up on errors which may have occurred when loading the data
                    retVal &= quantitationResult.isValid();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Based upon the existing ms_quantitation object (for compatible and mergable quantitation results)
        /// The following code will show a progress bar with updated progress information from the msparser
        /// library. It will return when the progress is finished, and return whether the cancellation button was actuated
        /// </summary>
        /// <param name="progressInfo">The progress information.</param>
        /// <param name="completedProcess">A flag the parent thread sets to true once it has completed the load</param>
        /// <param name="enableCancel">Whether to allow the cancel button to be pressed.</param>
        /// <param name="message">The default message to display.</param>
        /// <param name="taskName">Allows the display of a process name without requiring actual thread support at higher level</param>
        /// <param name="pollingInterval">The polling interval.</param>
        /// <returns>True if the task is cancelled, false otherwise</returns>
        public static bool MonitorProgressInfo(this ms_progress_info progressInfo, LockableValue<bool> completedProcess, bool enableCancel = true, string message = "", string taskName = "", int pollingInterval = 100)
        {
            if (taskName.IsNullOrWhiteSpace())
            {
                taskName = TaskNames.TASK_MERGEMS1QUANTITATION.ToResourceMessage();
            }

            using (var progressWrapper = new PurifierProgressWrapper(1, taskName))
            {
                progressWrapper.UpdateProgressIndeterminate(taskName, ProgressStatus.RunningNoCancel);

                // unable to setup wait handles in msparser so place the below into polling mode
                while (completedProcess != true)
                {
                    ms_progress_info info = null;
                    int subTaskId = 1;

                    if (progressInfo != null && progressInfo.getNumberOfSubtasks() > 0)
                    {
                        // Subtasks are numbered from 1. The last working or indeterminate subtask
                        // wins.
                        for (int i = 1; i <= progressInfo.getNumberOfSubtasks(); ++i)
                        {
                            if (progressInfo.getSubtaskProgress(i).getStatus() == ms_progress_info.STATUS.PIS_WORKING ||
                                progressInfo.getSubtaskProgress(i).getStatus() == ms_progress_info.STATUS.PIS_INDETERMINATE)
                            {
                                info = progressInfo.getSubtaskProgress(i);
                                subTaskId = i;
                            }
                        }
                    }

                    if (info == null)
                    {
                        info = progressInfo;
                    }

                    if (info != null)
                    {
                        if (info.getStatus() == ms_progress_info.STATUS.PIS_INDETERMINATE)
                        {
                            progressWrapper.UpdateProgressIndeterminate(info.getDescription(), 
                                !enableCancel ? ProgressStatus.RunningNoCancel : ProgressStatus.Running);
                        }
                        else
                        {
                            // getTotal of 0 gives NaN or infinity, which is then cast to short.
                            double percentage = ((double)info.getProgress() / (double)info.getTotal()) * 100.0;
                            if (message.IsNullOrWhiteSpace())
                            {
                                progressWrapper.UpdateProgress(subTaskId, (short)percentage, (short)percentage, false, info.getDescription(), 
                                    !enableCancel ? ProgressStatus.RunningNoCancel : ProgressStatus.Running);
                            }
                            else
                            {
                                progressWrapper.UpdateProgress(subTaskId, (short)percentage, (short)percentage, false, message, 
                                    !enableCancel ? ProgressStatus.RunningNoCancel : ProgressStatus.Running);
                            }
                        }
                    }

                    if (progressWrapper.IsCancelRequested())
                    {
                        // Cancel only requests a break; the loop continues until the caller marks
                        // the work complete.
                        progressInfo.setBreak();
                        if (info != null)
                        {
                            info.setBreak();
                        }
                    }

                    if (PurifierProgressPump.GetDefaultProgressPump().CancellationSource.Token.IsCancellationRequested)
                    {
                        progressInfo.setBreak();
                    }

                    Task.Delay(pollingInterval).Wait();
                }

                // True means cancelled, so callers negate the result to get success.
                return progressWrapper.IsCancelRequested() || PurifierProgressPump.GetDefaultProgressPump().CancellationSource.Token.IsCancellationRequested;
            }
        }

        /// <summary>
        /// Assigns the standard defaults from a given search and the string map of the search parameters which are parsed from a results file.
        /// Allows the caller to optionally override any of the defaults if the search is a template on entering values into the fields for a search.
        /// All dates / times and URL information will not be overriden when calculating it for quant files as there is a default headerfield call
        /// to reset those to sensible values prior to this method being called.
        /// </summary>
        /// <param name="quantitation">The quantitation.</param>
        /// <param name="search">The search object to fetch the default values from.</param>
        /// <param name="overrideValues">The override values which are a fieldname to field value map</param>
        public static void AddQuantReportHeader(this ms_quantitation quantitation, Search search, Dictionary<string, string> overrideValues = null)
        {
            IProjectManager manager = search != null ? search.ProjectManager : null;
            if (quantitation != null && manager != null)
            {
                quantitation.clearHeaderFields();

                if (!manager.ProjectFilename.IsNullOrWhiteSpace())
                {
                    var pathMoz = manager.ProjectFilename.Replace('\\', '/');
                    quantitation.addHeaderFieldValue("PROJECTFILE_URI", "file:///" + pathMoz, overrideValues);
                    quantitation.addHeaderFieldValue("PROJECTFILE_NAME", Path.GetFileName(manager.ProjectFilename), overrideValues);
                }

                quantitation.clearRawFileFields();
                var allSources = manager.GetAllSources();
                var sampleName = string.Empty;
                // Raw file numbers run from 1 and match the order of GetAllSources.
                for (int f = 1; f <= allSources.Count; ++f)
                {
                    var source = allSources[f - 1];
                    using (var header = new PurifierDataSourceHeader())
                    {
                        var mdroDataSourceSpec = source.MdroDataSourceSpec;
                        header.Load(source.Path, mdroDataSourceSpec.Sample, source.Format, true);
                        uint ff = (uint) f;
                        quantitation.addRawFileField(ff, "FILENAME", mdroDataSourceSpec.ActivePath.IsNullOrWhiteSpace() ? mdroDataSourceSpec.Path : mdroDataSourceSpec.ActivePath);
                        quantitation.addRawFileField(ff, "SAMPLENAME", header.IsFieldPresent(PurifierDataSourceHeader.FieldNames_e.SampleName) ? header.GetFieldValue<string>(PurifierDataSourceHeader.FieldNames_e.SampleName) : string.Empty);
                        // The project name falls back to the sample name of the first source that
                        // has one.
                        if (sampleName.IsNullOrWhiteSpace())
                        {
                            sampleName = header.IsFieldPresent(PurifierDataSourceHeader.FieldNames_e.SampleName) ? header.GetFieldValue<string>(PurifierDataSourceHeader.FieldNames_e.SampleName) : string.Empty;
                        }
                        quantitation.addRawFileField(ff, "SAMPLEID", header.IsFieldPresent(PurifierDataSourceHeader.FieldNames_e.SampleID) ? header.GetFieldValue<string>(PurifierDataSourceHeader.FieldNames_e.SampleID) : string.Empty);
                        quantitation.addRawFileField(ff, "SOURCEINSTRUMENT", header.IsFieldPresent(PurifierDataSourceHeader.FieldNames_e.Instrument) ? header.GetFieldValue<string>(PurifierDataSourceHeader.FieldNames_e.Instrument) : string.Empty);
                        quantitation.addRawFileField(ff, "OPERATOR", header.IsFieldPresent(PurifierDataSourceHeader.FieldNames_e.Operator) ? header.GetFieldValue<string>(PurifierDataSourceHeader.FieldNames_e.Operator) : string.Empty);
                        quantitation.addRawFileField(ff, "INSTRUMENTMETHOD", header.IsFieldPresent(PurifierDataSourceHeader.FieldNames_e.InstrumentMethod) ? header.GetFieldValue<string>(PurifierDataSourceHeader.FieldNames_e.InstrumentMethod) : string.Empty);
                        quantitation.addRawFileField(ff, "CREATIONDATE", header.IsFieldPresent(PurifierDataSourceHeader.FieldNames_e.CreationDate) ? header.GetFieldValue<string>(PurifierDataSourceHeader.FieldNames_e.CreationDate) : string.Empty);
                                                
                        if (manager.IsIndependentMultifile)
                        {
                            var subsearch = search.GetSubsearch(f);
                            quantitation.addRawFileField(ff, "MASCOTSEARCH_URL", manager.MascotServer.GetResultURL(subsearch));
                            if (!source.Project.ProjectPath.IsNullOrWhiteSpace())
                            {
                                quantitation.addRawFileField(ff, "PROJECTFILE_NAME", Path.GetFileName(source.Project.ProjectPath));
                                var projectPathMoz = source.Project.ProjectPath.Replace('\\', '/');
                                quantitation.addRawFileField(ff, "PROJECTFILE_URI", "file:///" + projectPathMoz);
                            }

                        }
                    }
                }

                quantitation.addHeaderFieldValue("PROJECT", manager.IsIndependentMultifile ? manager.Title : sampleName, overrideValues);
                quantitation.addHeaderFieldValue("MASCOTSEARCH_URL", manager.IsIndependentMultifile ? string.Empty : manager.MascotServer.GetResultURL(search), overrideValues);
                quantitation.addHeaderFieldValue("IONSCORECUTOFF", "" + search.SearchDisplaySettings.IgnoreIonsBelow, overrideValues);
                quantitation.addHeaderFieldValue("LOADUNASSIGNED", search.SearchDisplaySettings.IsLoadUnassigned.ToOneOrZero(), overrideValues);
                quantitation.addHeaderFieldValue("SHOWSAMESETS", (search.IsFamilyReport == true ? search.SearchDisplaySettings.IsFamilyShowSamesets : search.SearchDisplaySettings.IsShowSamesets).ToOneOrZero(), overrideValues);
                quantitation.addHeaderFieldValue("SHOWSUBSETS", "" + (search.IsFamilyReport == true ? search.SearchDisplaySettings.IsFamilyShowSubsets.ToOneOrZero().ToDouble(0) : search.SearchDisplaySettings.ShowSubsets), overrideValues);
                quantitation.addHeaderFieldValue("SCORINGTYPE", "" + (int)search.SearchDisplaySettings.ProteinScoring, overrideValues);
                quantitation.addHeaderFieldValue("REQUIREBOLDRED", search.SearchDisplaySettings.IsRequireBoldRed.ToOneOrZero(), overrideValues);
                quantitation.addHeaderFieldValue("SIGTHRESHOLD", "" + search.SearchDisplaySettings.SignificanceThreshold, overrideValues);
                quantitation.addHeaderFieldValue("OPTION_FILE", string.Empty, overrideValues);
                quantitation.addHeaderFieldValue("COM", search.Title, overrideValues);
                quantitation.addHeaderFieldValue("TASKID",search.TaskId, overrideValues);

                var searchParameters = search.Mascotresfile.GetSearchParameters();
                quantitation.addHeaderFieldValue("CLE", getFieldInfoValue(SearchMimeNames_e.CLE, searchParameters), overrideValues);
                quantitation.addHeaderFieldValue("INSTRUMENT", getFieldInfoValue(SearchMimeNames_e.INSTRUMENT, searchParameters), overrideValues);
                quantitation.addHeaderFieldValue("DB", getFieldInfoValue(SearchMimeNames_e.DB, searchParameters), overrideValues);
                quantitation.addHeaderFieldValue("TAXONOMY", getFieldInfoValue(SearchMimeNames_e.TAXONOMY, searchParameters), overrideValues);
                quantitation.addHeaderFieldValue("ITOL", getFieldInfoValue(SearchMimeNames_e.ITOL, searchParameters), overrideValues);
                quantitation.addHeaderFieldValue("ITOLU", getFieldInfoValue(SearchMimeNames_e.ITOLU, searchParameters), overrideValues);
                quantitation.addHeaderFieldValue("TOL", getFieldInfoValue(SearchMimeNames_e.TOL, searchParameters), overrideValues);
                quantitation.addHeaderFieldValue("TOLU", getFieldInfoValue(SearchMimeNames_e.TOLU, searchParameters), overrideValues);
                quantitation.addHeaderFieldValue("PFA", getFieldInfoValue(SearchMimeNames_e.PFA, searchParameters), overrideValues);
                quantitation.addHeaderFieldValue("MODS", getFieldInfoValue(SearchMimeNames_e.MODS, searchParameters), overrideValues);
                quantitation.addHeaderFieldValue("IT_MODS", getFieldInfoValue(SearchMimeNames_e.IT_MODS, searchParameters), overrideValues);
                quantitation.addHeaderFieldValue("USERNAME", getFieldInfoValue(SearchMimeNames_e.USERNAME, searchParameters), overrideValues);
                quantitation.addHeaderFieldValue("USEREMAIL", getFieldInfoValue(SearchMimeNames_e.USEREMAIL, searchParameters), overrideValues);
                quantitation.addHeaderFieldValue("QUANTITATION", getFieldInfoValue(SearchMimeNames_e.QUANTITATION, searchParameters), overrideValues);
                quantitation.addHeaderFieldValue("MASS", getFieldInfoValue(SearchMimeNames_e.MASS, searchParameters), overrideValues);
                quantitation.addHeaderFieldValue("PEP_ISOTOPE_ERROR", getFieldInfoValue(SearchMimeNames_e.PEP_ISOTOPE_ERROR, searchParameters), overrideValues);
                quantitation.addHeaderFieldValue("REPORTTOP", "" + search.SearchDisplaySettings.ReportNumberHits, overrideValues);

                var now = DateTime.Now;
                quantitation.addHeaderFieldValue("TIMESTAMP", string.Format("{0:dddd, MMMM d, yyyy HH:mm:ss}", now), overrideValues); // Wednesday, August 30, 2006 12:12:07
                quantitation.addHeaderFieldValue("DISTILLERVERSION", PurifierApiEnvironment.ApplicationVersionHelper != null ? PurifierApiEnvironment.ApplicationVersionHelper().ToString(4) : PurifierApiEnvironment.Version.ToString(4), overrideValues);
                
            }
        }

        /// <summary>
        /// Sets the header field name/value pair but allows the override method not to alter the field if the overrideValues is supplied and contains the key
        /// </summary>
        /// <param name="quantitation">The quantitation object to set the header field value.</param>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <param name="overrideValues">The override values.</param>
        private static void addHeaderFieldValue(this ms_quantitation quantitation, string key, string value, Dictionary<string, string> overrideValues)
        {
            // An override replaces the computed value, even when the override value is empty.
            if (overrideValues != null && overrideValues.ContainsKey(key))
            {
                value = overrideValues[key];
            }
            quantitation.addHeaderField(key, value);
        }

        /// <summary>
        /// Gets the searchParameters dictionary value or an empty string if the key is not found
        /// </summary>
        /// <param name="field">The msparser search field performed as ms_searchparams._field.</param>
        /// <param name="searchParameters">The search parameters to lookup the key from.</param>
        /// <param name="defaultValue">The default value to return if the field is not found in the dictionary.</param>
        /// <returns>The search parameter defined in the search parameters</returns>
        private static string getFieldInfoValue(SearchMimeNames_e field, Dictionary<string, string> searchParameters, string defaultValue = "")
        {
            if (searchParameters.ContainsKey(field.GetFieldName()))
            {
                return searchParameters[field.GetFieldName()];
            }
            return defaultValue;
        }

        /// <summary>
        /// Saves the current contents of the quantitation object to the CDB and CACHE files defined.
        /// </summary>
        /// <param name="quantitation">The quantitation object to be saved to file.</param>
        /// <param name="cdbFilename">The cdb filename</param>
        /// <param name="cacheFilename">The cache filename</param>
        public static void SaveCDBAndCacheFiles(this ms_ms1quantitation quantitation, string cdbFilename, string cacheFilename, out bool cdbSaved, out bool cacheSaved)
        {
            cdbSaved = false;
            cacheSaved = false;
            if (quantitation != null)
            {
                // A check is done at the end to confirm whether cdb and cache files exist.
                LockableValue<bool> createQuantCompleted = new LockableValue<bool>(false);
                LockableValue<bool> created = new LockableValue<bool>(false);
                Task createQuantTask = Task.Factory.StartNew(() =>
                {
                    created.Value = quantitation.saveCdbFile(cdbFilename, cacheFilename);
                });

                Task progressTask = Task.Factory.StartNew(() =>
                {
                    quantitation.getProgressInfo().MonitorProgressInfo(createQuantCompleted, true, string.Empty, TaskNames.TASK_EXPORT_QUANT_RESULTS.ToResourceMessage());
                }, PurifierProgressPump.GetDefaultProgressPump().CancellationSource.Token);

                createQuantTask.WaitForCompleted();
                createQuantCompleted.Value = true;
                // The wait on the progress task is capped at 2 s, so saving is not held up by a
                // monitor that has stalled.
                progressTask.Wait(2000);
                
                // Success requires both that saveCdbFile reported success and that the file exists
                // afterwards.
                if (created.Value)
                {
                    cdbSaved = File.Exists(cdbFilename); 
                    cacheSaved = File.Exists(cacheFilename);
                }
            }
        }

        /// <summary>
        /// Gets the mz range spanned in a charge state
        /// </summary>
        /// <param name="cs">The charge state</param>
        /// <returns>True if the range could be determined, false otherwise</returns>
        public static bool GetMZRange(this ms_ms1quant_charge_state cs, out double startMzRange, out double endMzRange)
        {
            startMzRange = 0;
            endMzRange = 0;
            if (cs != null)
            {
                var calcMZ = cs.getCalcMz();
                for (int i = 0; i < calcMZ.Count; ++i)
                {
                    var zvalue = calcMZ[i];
                    // 0 marks "unset", so a calculated m/z of exactly 0 would not be recorded. An
                    // empty list returns false.
                    if (startMzRange == 0 || zvalue < startMzRange)
                    {
                        startMzRange = zvalue;
                    }
                    if (endMzRange == 0 || zvalue > endMzRange)
                    {
                        endMzRange = zvalue;
                    }
                }
            }
            return startMzRange != 0 || endMzRange != 0;
        }

        public struct ChargeStateBucket
        {
            public uint ScanId { get; private set; }
            public double Area { get; private set; }

            public ChargeStateBucket(uint scanId, double area) : this()
            {
                ScanId = scanId;
                Area = area;
            }
        }

        /// <summary>
        /// Gets all the causal precursor bucket information references in Mascot quantitation pre-Mascot 2.8.3
        /// (2.5.0 and 2.6.2) - it can return an empty bucket list. The only way to determine its reliability is
        /// to compare against the known state of files processed with reporter ions, and the presence of a 
        /// contiguous but "complementary" set of buckets which are not causal to the peptide sequence (such as 
        /// reporters, and immonium ions
        /// </summary>
        /// <param name="cs">The charge state object</param>
        /// <returns>An enumeration of the bucket scan numbers and their XIC areas</returns>
        public static IEnumerable<ChargeStateBucket> GetBuckets(this ms_ms1quant_charge_state cs, int? fileIndex = null)
        {
            if (cs != null)
            {
                // Bucket numbers are 1-based. Enumeration stops at the first bucket that fails to
                // read, so the result may be short.
                for (int i = fileIndex.HasValue ? cs.getNumberOfBuckets(fileIndex.Value) : cs.getNumberOfBuckets(), j = 1; j <= i; ++j)
                {
                    uint scanId;
                    double area;
                    if (fileIndex.HasValue)
                    {
                        if (!cs.getBucket(fileIndex.Value, j, out scanId, out area))
                        {
                            yield break;
                        }
                    }
                    else
                    {
                        if (!cs.getBucket(j, out scanId, out area))
                        {
                            yield break;
                        }
                    }
                    yield return new ChargeStateBucket(scanId, area);
                }
            }
            yield break;
        }

        /// <summary>
        /// Determines whether the charge state is a replicate from pre Mascot 2.8.2 (2.5.0, 2.6.0 and 2.6.1 inclusively)
        /// </summary>
        /// <param name="cs">The charge state</param>
        /// <param name="srch">The search (needed to determine the presence of replicate methods)</param>
        /// <returns>True if the charge state is from Mascot 2.5.0 - 2.6.1</returns>
        public static bool? IsReplicateFromBefore2Point8Point2(this ms_ms1quant_charge_state cs, Search srch)
        {
            try
            {
                if (cs != null && srch != null && srch.QuantitationMethod.IsReplicate())
                {
                    // Enumerates the buckets; any bucket at all marks old-format replicate data.
                    // Exceptions are logged and give null.
                    return cs.GetBuckets().Count() > 0;
                }
            }
            catch (Exception ex)
            {
                PurifierApiEnvironment.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.PurifierServer, PurifierApiEnvironment.IsLogExceptionStackTrace);
            }
            return null;
        }
        #endregion

        #region matrix
        /// <summary>
        /// Gets the rows in a matrix
        /// As msparser counts rows by counting the number of columns and vice vera
        /// We reverse the logic to return what we would expect
        /// </summary>
        /// <param name="matrix">The matrix instance.</param>
        /// <returns></returns>
        public static uint GetRows(this ms_matrix matrix)
        {
            if (matrix != null)
            {
                // msparser's sizej counts rows and sizei counts columns, so the two are swapped
                // here.
                return matrix.sizej();
            }
            return 0;
        }

        /// <summary>
        /// Gets the columns in a matrix
        /// As msparser counts rows by counting the number of columns and vice vera
        /// We reverse the logic to return what we would expect
        /// </summary>
        /// <param name="matrix">The matrix instance.</param>
        /// <returns></returns>
        public static uint GetColumns(this ms_matrix matrix)
        {
            if (matrix != null)
            {
                return matrix.sizei();
            }
            return 0;
        }

        /// <summary>
        ///  Gets a value in a matrix
        ///  As msparser counts rows by counting the number of columns and vice vera
        ///  We reverse the logic to return what we would expect
        /// </summary>
        /// <param name="matrix">The matrix.</param>
        /// <param name="row">The row.</param>
        /// <param name="column">The column.</param>
        /// <returns></returns>
        public static double Get(this ms_matrix matrix, uint row, uint column)
        {
            // getCR takes the column first, then the row.
            return matrix.getCR(column, row);
        }
        #endregion

        #region MS2 Quant Methods 

        private static bool writeMS2QuantMethod(ms_quant_method method, System.Xml.XmlTextWriter xml)
        {
            bool retval = true;

            try
            {
                // Create new report config file
                xml.WriteStartElement("mqm:method");

                xml.WriteAttributeString("constrain_search", method.isConstrainSearch() ? "true" : "false");
                xml.WriteAttributeString("description", method.getDescription());
                xml.WriteAttributeString("min_num_peptides", "" + method.getMinNumPeptides());
                xml.WriteAttributeString("name", method.getName());
                xml.WriteAttributeString("prot_score_type", method.getProtScoreType().IsNullOrWhiteSpace() ? "mudpit" : method.getProtScoreType());
                xml.WriteAttributeString("protein_ratio_type", method.getProteinRatioType());
                xml.WriteAttributeString("report_detail", method.isReportDetail() ? "true" : "false");
                xml.WriteAttributeString("require_bold_red", method.isRequireBoldRed() ? "true" : "false");
                
                method.getProtocol();

                xml.WriteStartElement("mqm:protocol");
                xml.WriteStartElement("mqm:null");
                xml.WriteEndElement();
                xml.WriteEndElement();

                // write out ratios
                for (int i = 0; i < method.getNumberOfReportRatios() && retval; ++i)
                {
                    ms_quant_ratio ratio = method.getReportRatioByNumber(i);
                    xml.WriteStartElement("mqm:report_ratio");

                    xml.WriteAttributeString("name", ratio.getName());

                    for (int j = 0; j < ratio.getNumberOfNumerators(); ++j)
                    {
                        ms_quant_numerator numerator = ratio.getNumeratorByNumber(j);
                        xml.WriteStartElement("numerator_component");

                        // write ratio component
                        xml.WriteAttributeString("coefficient", numerator.getCoefficient());
                        xml.WriteAttributeString("name", numerator.getName());

                        xml.WriteEndElement(); // write ratio
                    }

                    for (int k = 0; k < ratio.getNumberOfDenominators(); ++k)
                    {
                        ms_quant_numerator numerator = ratio.getDenominatorByNumber(k);
                        xml.WriteStartElement("denominator_component");

                        // write ratio component
                        xml.WriteAttributeString("coefficient", numerator.getCoefficient());
                        xml.WriteAttributeString("name", numerator.getName());

                        xml.WriteEndElement(); // write ratio
                    }

                    xml.WriteEndElement(); // write ratio
                }

                xml.WriteEndElement(); // write quant method
            }
            catch (Exception e)
            {
                retval = false;
                ms_loggingmonitor.getDefaultMonitor().LogException(e, ms_loggingmonitor.Source_e.PurifierServer, PurifierApiEnvironment.IsLogExceptionStackTrace);
            }

            return retval;
        }

        private static bool writeModificationGroup(ms_quant_modgroup group, System.Xml.XmlTextWriter xml)
        {
            bool retval = true;

            try
            {
                // Create new report config file
                xml.WriteStartElement("modifications", "mqm");

                // Name is optional
                if (!group.getName().IsNullOrWhiteSpace())
                {
                    xml.WriteAttributeString("name", group.getName());
                }
                xml.WriteAttributeString("mode", group.getMode());
                xml.WriteAttributeString("required", group.isRequired() ? "true" : "false");
                
                xml.WriteEndElement(); // write modification_group
            }
            catch (Exception e)
            {
                retval = false;
                ms_loggingmonitor.getDefaultMonitor().LogException(e, ms_loggingmonitor.Source_e.PurifierServer, PurifierApiEnvironment.IsLogExceptionStackTrace);
            }

            return retval;
        }
        #endregion

        #region Crosslinking MS_Quant_Method Extensions
        /// <summary>
        /// Determines if monolinking is enabled.
        /// </summary>
        /// <param name="method">The crosslinking method file object.</param>
        /// <returns>True if enabled, false otherwise</returns>
        public static bool IsMonolinkingEnabled(this ms_crosslinking_method method)
        {
            return method.getCrossLinkingScopeParameterValue("IntraLink");
        }

        /// <summary>
        /// Determines if looplinking is enabled.
        /// </summary>
        /// <param name="method">The crosslinking method file object.</param>
        /// <returns>True if enabled, false otherwise</returns>
        public static bool IsLooplinkingEnabled(this ms_crosslinking_method method)
        {
            return method.getCrossLinkingScopeParameterValue("LoopLink");
        }

        /// <summary>
        /// Determines if interlinking is enabled.
        /// </summary>
        /// <param name="method">The crosslinking method file object.</param>
        /// <returns>True if enabled, false otherwise</returns>
        public static bool IsInterLinkingEnabled(this ms_crosslinking_method method)
        {
            return method.getCrossLinkingScopeParameterValue("InterLink");
        }

        /// <summary>
        /// Return whether a specific crosslinking scope is enabled or not.
        /// </summary>
        /// <param name="method">The Crosslinking method file object.</param>
        /// <param name="parameterName">The scope type.</param>
        /// <returns>True if the scope parameter is set to a true value, false otherwise</returns>
        private static bool getCrossLinkingScopeParameterValue(this ms_crosslinking_method method, string parameterName)
        {
            if (method != null && method.haveScope() && !parameterName.IsNullOrWhiteSpace())
            {
                var scopeParameter = method.getScope().getParameterByName(parameterName);
                if (scopeParameter != null)
                {
                    return scopeParameter.getValue().ToBool();
                }
            }
            return false;
        }
        #endregion
        #region Quantitation Methods Extensions
        /// <summary>
        /// Gets the pure element from a correction's element label
        /// </summary>
        public static string GetPureElement(this ms_quant_correction correction)
        {
            if (correction != null && correction.haveElement())
            {
                // Drops digits from the label, e.g. "13C" gives "C".
                var charArray = correction.getElement().Where(c => c < '0' || c > '9');
                return new string(charArray.ToArray());
            }
            return string.Empty;
        }

        /// <summary>
        /// Converts the ms_umod_aminoacid object to a composition string.
        /// </summary>
        /// <param name="aa">The ms_umod_aminoacid object.</param>
        /// <returns>The elems in composition with their number, split by spaces to make an aminoacid composition.</returns>
        public static string ToCompositionString(this ms_umod_aminoacid aa)
        {
            StringBuilder composition = new StringBuilder();
            if (aa != null)
            {
                for (int i = 0; i < aa.getNumberOfElemRefs(); ++i)
                {
                    var aaElem = aa.getElemRef(i);
                    // Counts above 1 are shown in brackets, e.g. "C(2) H(3) N".
                    composition.AppendFormat("{0}{1}{2}", i > 0 ? " " : "", aaElem.getSymbol(), aaElem.getNumber() > 1 ? string.Format("({0})", aaElem.getNumber()) : "");
                }
            }
            return composition.ToString();
        }

        /// <summary>
        /// Gets a valid string from a peptideStatus struct.
        /// </summary>
        /// <param name="status">The peptideStatus struct.</param>
        /// <returns>The peptides resource string</returns>
        public static string ToResourceString(this ms_ms1quant_peptide_status.peptideStatus status)
        {
            // The resource key is "IDS_" plus the enum name; a missing key returns null.
            var str = "IDS_" + status.ToString();
            return PurifierRes.ResourceManager.GetString(str);
        }

        #endregion

        /// <summary>
        /// The peptide selection choices of an average protocol
        /// </summary>
        public enum AveragePeptideSelection_e
        {
            UNIQUE_SEQUENCE = 0,
            UNIQUE_MR = 1,
            UNIQUE_MZ = 2,
        }

    }
}
