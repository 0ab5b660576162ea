/*
 * Reports the versions of this API's own assembly, the parser and quantitation libraries, the Mdro
 * engine and several XML schemas, and checks that libraries and external interpreters fall in
 * accepted ranges. Library checks go through CheckLibraryVersion, which tests a version against a
 * minimum and a maximum and builds a message naming the bound that was missed. The R and Python
 * checks write a short script to a temporary file and run the given executable on it through
 * checkExecutableVersion. The captured standard output is then handed to a per-language
 * VersionParser delegate. Problems are reported as a false result plus a message in an out
 * parameter.
 */
using quasanix.msparser;
using quasanix.msquantlib;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.resources;
using quasanix.purifier_api.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

using Alphaleonis.Win32.Filesystem;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api.Settings
{
    /// <summary>
    /// Library and tool versions.
    /// </summary>
    public static class Versions
    {
        /// <summary>
        /// The minimum version of Python that will work with Purifier
        /// </summary>
        private static readonly Version minimumPythonVersion_ = new Version(3, 4);

        /// <summary>
        /// The minimum version of R version that will work in Purifier.
        /// </summary>
        private static readonly Version minimumRVersion_ = new Version(3, 0);

        /// <summary>
        /// Gets the minimum version of Python that will work with Purifier
        /// </summary>
        public static Version MinimumPythonVersion
        {
            get
            {
                // Fixed minimum; CheckPythonExecutableVersion compares only its major and minor
                // parts.
                return minimumPythonVersion_;
            }
        }

        /// <summary>
        /// Gets the minimum version of R that will work with Purifier
        /// </summary>
        public static Version MinimumRVersion
        {
            get
            {
                // Fixed minimum; CheckRExecutableVersion compares only its major and minor parts.
                return minimumRVersion_;
            }
        }

        /// <summary>
        /// Returns the version of software: "PurifierApi"
        /// </summary>
        public static Version PurifierApiVersion
        {
            get
            {
                // Read from the assembly that contains PurifierApiEnvironment, so it is that
                // assembly's identity version.
                return GetAssemblyVersion(typeof(PurifierApiEnvironment));
            }
        }

        /// <summary>
        /// Gets the version of the Mdro library.
        /// </summary>
        public static Version MdroVersion
        {
            get
            {
                // Stays at 0.0 when the engine reports its version in any form other than an
                // object array.
                Version ret = new Version();
                // Creates the engine object (no COM activation).
                mdroapi.Distiller mdroAPI = new mdroapi.Distiller();
                // The engine exposes its version as an untyped value, and only an object array is
                // understood below.
                var versionParts = mdroAPI.Version;

                if (versionParts is object[])
                {
                    StringBuilder sb = new StringBuilder();
                    foreach (var x in ((IEnumerable)versionParts))
                    {
                        if (sb.Length > 0)
                        {
                            sb.Append(".");
                        }
                        sb.Append($"{x}");

                    }

                    // The Version string constructor throws on fewer than two parts or on a
                    // non-numeric part; CheckMDROVersion catches that and reports the version as
                    // unknown.
                    ret = new Version(sb.ToString());
                }
                return ret;
            }
        }

        /// <summary>
        /// Gets the MSParser library version.
        /// </summary>
        public static Version ParserVersion
        {
            get
            {
                // Taken from the assembly that defines ms_loggingmonitor.
                return GetAssemblyVersion(typeof(ms_loggingmonitor));
            }
        }

        /// <summary>
        /// Gets the version of MSQuantLib.
        /// </summary>
        public static Version MSQuantLibVersion
        {
            get
            {
                // Taken from the assembly that defines MascotResultOptions.
                return GetAssemblyVersion(typeof(MascotResultOptions));
            }
        }

        /// <summary>
        /// Checks that the version of MDRO is compatible with Purifier.
        /// </summary>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public static bool CheckMDROVersion(out string errorMessage)
        {
            errorMessage = string.Empty;
            // Accepted engine range; a reported version must pass both bound tests in
            // CheckLibraryVersion.
            Version minVersion = new Version(2, 8, 2, 241);
            Version maxVersion = new Version(2, 8, 99);
            Version mdroVersion;
            try
            {
                // Reading the property builds an engine object and parses its version, and either
                // step can throw.
                mdroVersion = MdroVersion;
            }
            catch (Exception)
            {
                // When the version cannot be read at all, the message shows it as unknown and
                // names the minimum.
                errorMessage = string.Format(ErrorCodes_e.ERR_INCORRECT_LIBRARY_VERSION.GetErrorString("MDRO", "unknown",
                    minVersion.ToString()));
                return false;
            }

            return CheckLibraryVersion("MDRO", mdroVersion,
                minVersion, maxVersion, out errorMessage);
        }

        /// <summary>
        /// Checks a low level library version with min and max version ranges.
        /// </summary>
        /// <param name="libraryName"></param>
        /// <param name="libraryVersion"></param>
        /// <param name="minVersion"></param>
        /// <param name="maxVersion"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public static bool CheckLibraryVersion(string libraryName, Version libraryVersion,
            Version minVersion, Version maxVersion,
            out string errorMessage)
        {
            errorMessage = string.Empty;
            try
            {
                // Both tests must give exactly true: the library against the minimum, then the
                // maximum against the library. Only the four numeric components of each version
                // are passed.
                if ((libraryVersion.IsNewerThanOrTheSame(minVersion.Major, minVersion.Minor, minVersion.Build, minVersion.Revision) == true) &&
                    (maxVersion.IsNewerThanOrTheSame(libraryVersion.Major, libraryVersion.Minor, libraryVersion.Build, libraryVersion.Revision) == true))
                {
                    return true;
                }
                else
                {
                    bool isIncorrectMinVersion = maxVersion.IsNewerThanOrTheSame(libraryVersion.Major, libraryVersion.Minor, libraryVersion.Build, libraryVersion.Revision) == false;

                    errorMessage = string.Format(ErrorCodes_e.ERR_INCORRECT_LIBRARY_VERSION.GetErrorString(libraryName, libraryVersion.ToString(),
                        isIncorrectMinVersion ? maxVersion.ToString() : minVersion.ToString()
                        ));
                    return false;
                }

            }
            catch (Exception)
            {
                // Reached, for instance, when a version argument is null; a null library version
                // is shown as unknown and the minimum is cited.
                errorMessage = string.Format(ErrorCodes_e.ERR_INCORRECT_LIBRARY_VERSION.GetErrorString(libraryName, libraryVersion != null ? libraryVersion.ToString() : "unknown",
                    minVersion.ToString()));
                return false;
            }
        }

        /// <summary>
        /// Gets the version of XSD cross linking schema.
        /// </summary>
        public static Version CrossLinking1XSDVersion
        {
            get
            {
                return XmlSchemaUtils.GetSchemaVersion(XmlSchemaUtils.Schema_e.Crosslinking);
            }
        }
        /// <summary>
        /// Gets the version of XSD quantitation-1.0 schema.
        /// </summary>
        public static Version Quantitation1XSDVersion
        {
            get
            {
                return XmlSchemaUtils.GetSchemaVersion(XmlSchemaUtils.Schema_e.Quantitation);
            }
        }
        /// <summary>
        /// Gets the version of XSD quantitation-2.0 schema.
        /// </summary>
        public static Version Quantitation2XSDVersion
        {
            get
            {
                // Same schema kind as Quantitation1XSDVersion, but with 2 passed as the extra
                // argument.
                return XmlSchemaUtils.GetSchemaVersion(XmlSchemaUtils.Schema_e.Quantitation, 2);
            }
        }
        /// <summary>
        /// Gets the version of XSD Unimod-2 schema.
        /// </summary>
        public static Version Unimod2XSDVersion
        {
            get
            {
                return XmlSchemaUtils.GetSchemaVersion(XmlSchemaUtils.Schema_e.Unimod, 2);
            }
        }

        /// <summary>
        /// Gets the version of an assembly that a type is a member of.
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static Version GetAssemblyVersion(this Type type)
        {
            // Resolves the assembly that declares the type, then reads its version through the
            // Assembly overload.
            return GetAssemblyVersion(Assembly.GetAssembly(type));
        }

        /// <summary>
        /// Gets the version of a given assembly.
        /// </summary>
        /// <param name="assembly"></param>
        /// <returns></returns>
        public static Version GetAssemblyVersion(this Assembly assembly)
        {
            // The version comes from the assembly's identity name.
            return assembly.GetName().Version;
        }

        /// <summary>
        /// Checks that the R executable given is of the correct verision.
        /// </summary>
        /// <param name="rPath"></param>
        /// <param name="errorMessage"></param>
        /// <param name="rVersion"></param>
        /// <returns></returns>
        public static bool CheckRExecutableVersion(string rPath, out string errorMessage, out Version rVersion)
        {
            errorMessage = string.Empty;
            bool ret = true;
            StringBuilder sbErrorResponse = new StringBuilder();
            // Stays null unless the run produces output that the parser accepts.
            rVersion = null;

            try
            {
                using (TemporaryFile temp = new TemporaryFile(".R"))
                {
                    // R prints the value of a top-level expression, so a script holding only
                    // version prints R's version list, whose rows include major and minor.
                    File.WriteAllLines(temp.FilePath, new string[] { "version" });

                    VersionParser parser = delegate (List<string> stdOut)
                    {
                        Version localRVersion = null;
                        StringBuilder sb = new StringBuilder();
                        if (stdOut != null)
                        {
                            foreach (string s in stdOut)
                            {
                                // The row name is removed and leading whitespace is trimmed,
                                // leaving the major number.
                                if (s.StartsWith("major"))
                                {
                                    sb.Append(s.Replace("major", "").TrimStart());
                                }
                                else if (s.StartsWith("minor"))
                                {
                                    // The row name becomes a dot, so the minor text is appended to
                                    // the major as its further parts. The loop stops here, so
                                    // later rows are never read.
                                    sb.Append(s.Replace("minor", ".").TrimStart());
                                    break;
                                }
                            }
                            if (sb.Length > 0)
                            {
                                // Text that Version cannot parse, or output with neither row,
                                // yields null, which checkExecutableVersion treats as a failed
                                // run.
                                if (Version.TryParse(sb.ToString(), out localRVersion))
                                {
                                    return localRVersion;
                                }
                            }
                        }
                        return null;
                    };

                    //check for the r version
                    if (checkExecutableVersion(rPath, temp.FilePath, parser, out errorMessage, out rVersion))
                    {
                        // Only major and minor are compared against MinimumRVersion; for example,
                        // R 4.1.2 is checked as 4 and 1 against 3.0.
                        if (rVersion.IsNewerThanOrTheSame(MinimumRVersion.Major, minor: MinimumRVersion.Minor) == true)
                        {
                            ret = true;
                        }
                        else
                        {
                            ret = false;
                            // The message gives the version found and the required minimum.
                            sbErrorResponse.AppendLine(string.Format(ErrorMessages.ERR_INCORRECT_VERSION, "RScript", rVersion.ToString(), MinimumRVersion.ToString()));
                        }
                    }
                    else
                    {
                        PurifierApiEnvironment.LoggingMonitor.logMessage((ms_loggingmonitor.Level_e)1, (ms_loggingmonitor.Source_e)1, 263066, sbErrorResponse.ToString(), 0);
                        ret = false;
                        sbErrorResponse.Clear();
                        // The builder is cleared first, so the message only says that the named
                        // file is not a usable RScript executable. Only the file name is shown,
                        // not the full path.
                        sbErrorResponse.AppendFormat(ErrorMessages.ERR_INCORRECT_EXECUTABLE, Path.GetFileName(rPath), "RScript");
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers failures outside the process run, such as writing the temporary script;
                // the exception text becomes the message.
                PurifierApiEnvironment.LoggingMonitor.LogException(ex, (ms_loggingmonitor.Source_e)6,
                    PurifierApiEnvironment.IsLogExceptionStackTrace);
                sbErrorResponse.AppendLine(ex.ToPurifierException().Message);
                ret = false;
            }

            // errorMessage is set from this method's own builder, which replaces whatever
            // checkExecutableVersion wrote into it.
            errorMessage = sbErrorResponse.ToString();
            return ret;
        }

        /// <summary>
        /// Checks that the Python executable given is of the correct verision.
        /// </summary>
        /// <param name="pythonPath"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        public static bool CheckPythonExecutableVersion(string pythonPath, out string errorMessage, out Version pythonVersion)
        {
            errorMessage = string.Empty;
            bool ret = true;
            StringBuilder sbErrorResponse = new StringBuilder();
            pythonVersion = null;

            try
            {
                using (TemporaryFile temp = new TemporaryFile(".py"))
                {
                    // The script prints one line such as "Version,3.8", built from the first two
                    // fields of sys.version_info.
                    File.WriteAllLines(temp.FilePath, new string[] {
                        "import sys",
                        "print('Version,'+str(sys.version_info[0])+'.'+str(sys.version_info[1]))"
                    }
                    );

                    //parse the python version from the script output
                    VersionParser parser = delegate (List<string> stdOut)
                    {
                        Version localPythonVersion = null;

                        if (stdOut != null)
                        {
                            foreach (string s in stdOut)
                            {
                                if (s.StartsWith("Version,"))
                                {
                                    List<string> vParts = new List<string>();
                                    // The line is split as CSV so that the second field holds the
                                    // version text; "3.8" parses to major 3, minor 8.
                                    vParts.AddRange(s.SplitCSV());
                                    if (vParts.Count > 1)
                                    {
                                        if (Version.TryParse(vParts[1], out localPythonVersion))
                                        {
                                            return localPythonVersion;
                                        }
                                    }
                                }
                            }
                        }
                        // Null when no line starts with the marker or when its version field
                        // cannot be parsed.
                        return null;
                    };

                    //check for the python version
                    if (checkExecutableVersion(pythonPath, temp.FilePath, parser, out errorMessage, out pythonVersion))
                    {
                        // As with R, only major and minor are compared, so 3.4 is the lowest
                        // accepted version.
                        if (pythonVersion.IsNewerThanOrTheSame(MinimumPythonVersion.Major, minor: MinimumPythonVersion.Minor) == true)
                        {
                            ret = true;
                        }
                        else
                        {
                            ret = false;
                            sbErrorResponse.AppendLine(string.Format(ErrorMessages.ERR_INCORRECT_VERSION, "Python", pythonVersion.ToString(), MinimumPythonVersion.ToString()));
                        }
                    }
                    else
                    {
                        PurifierApiEnvironment.LoggingMonitor.logMessage((ms_loggingmonitor.Level_e)1, (ms_loggingmonitor.Source_e)1, 263066, sbErrorResponse.ToString(), 0);
                        ret = false;
                        sbErrorResponse.Clear();
                        // The message names the file by name only and states that it is not a
                        // usable Python executable.
                        sbErrorResponse.AppendFormat(ErrorMessages.ERR_INCORRECT_EXECUTABLE, Path.GetFileName(pythonPath), "Python");
                    }
                }
            }
            catch (Exception ex)
            {
                PurifierApiEnvironment.LoggingMonitor.LogException(ex, (ms_loggingmonitor.Source_e)6,
                    PurifierApiEnvironment.IsLogExceptionStackTrace);
                sbErrorResponse.AppendLine(ex.ToPurifierException().Message);
                ret = false;
            }

            // As in the R check, the method's own builder decides the final message.
            errorMessage = sbErrorResponse.ToString();
            return ret;
        }

        /// <summary>
        /// Delegate for the version parser.
        /// </summary>
        /// <param name="stdOut"></param>
        /// <returns></returns>
        private delegate Version VersionParser(List<string> stdOut);

        /// <summary>
        /// Checks a python or R version executable.
        /// </summary>
        /// <param name="executablePath"></param>
        /// <param name="scriptPath"></param>
        /// <param name="errorMessage">Output version info, empty if no version or error.</param>
        /// <param name="version"></param>
        /// <returns></returns>
        private static bool checkExecutableVersion(string executablePath, string scriptPath, VersionParser parser, out string errorMessage, out Version version)
        {
            errorMessage = string.Empty;
            version = null;
            bool ret = false;
            // Shared by the error-stream handler and both catch blocks; its text becomes
            // errorMessage unless a version is found.
            StringBuilder sbErrorResponse = new StringBuilder();
            try
            {
                //create a new local populated function here that will allow us to capture data in this method.
                List<string> stdOut = new List<string>();
                // The process runs inside a task whose closures fill stdOut and sbErrorResponse.
                // These are read only after the wait below.
                Task task = new Task(() => {
                    try
                    {
                        // Both paths are wrapped in quotes so that spaces inside them do not split
                        // the arguments.
                        ProcessStartInfo startInfo = new ProcessStartInfo($"\"{executablePath}\"", $"\"{scriptPath}\"")
                        {
                            UseShellExecute = false,
                            CreateNoWindow = true,
                            RedirectStandardOutput = true,
                            RedirectStandardError = true
                        };

                        using (Process process = new Process())
                        {
                            process.StartInfo = startInfo;
                            // Only non-blank lines are kept; this handler receives lines as they
                            // arrive after BeginOutputReadLine.
                            process.OutputDataReceived += (s, a) =>
                            {
                                if (!string.IsNullOrWhiteSpace(a.Data))
                                {
                                    stdOut.Add(a.Data);
                                }
                            };

                            process.ErrorDataReceived += (s, a) =>
                            {
                                if (!string.IsNullOrWhiteSpace(a.Data))
                                {
                                    sbErrorResponse.AppendLine(a.Data);
                                }
                            };
                            process.Start();
                            // Both streams are read asynchronously, so a full error pipe cannot
                            // stall the child while it writes its output.
                            process.BeginErrorReadLine();
                            process.BeginOutputReadLine();
                            // The interpreter gets two seconds. If it has not exited by then, it
                            // is killed, and whatever output has already arrived is still parsed.
                            if (!process.WaitForExit(2000))
                            {
                                process.Kill();
                            }
                            else
                            {
                                // The parameterless overload also waits for the asynchronous
                                // readers to reach end of stream, so the last lines are in stdOut
                                // before parsing.
                                process.WaitForExit();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Start failures, such as a missing executable, are logged and added to
                        // the error text. The parser then sees an empty list and returns null.
                        PurifierApiEnvironment.LoggingMonitor.LogException(ex, (ms_loggingmonitor.Source_e)6,
                            PurifierApiEnvironment.IsLogExceptionStackTrace);
                        sbErrorResponse.AppendLine(ex.ToPurifierException().Message);
                        ret = false;
                    }
                });

                //Run and wait for the task to complete, at this point we should have the parsable version string
                task.Start();
                task.WaitForCompleted();

                //Use the provided parser to get the version
                version = parser(stdOut);

                //check the version, if its there we have good output
                if (version != null)
                {
                    // Success depends only on the parser finding a version. Error-stream text is
                    // then discarded, so a run that also printed warnings still succeeds.
                    ret = true;
                    sbErrorResponse.Clear();
                }
            }
            catch (Exception ex)
            {
                PurifierApiEnvironment.LoggingMonitor.LogException(ex, (ms_loggingmonitor.Source_e)6,
                    PurifierApiEnvironment.IsLogExceptionStackTrace);
                sbErrorResponse.AppendLine(ex.ToPurifierException().Message);
                ret = false;
            }

            // On failure this holds the error-stream lines and any exception messages, and it may
            // be empty.
            errorMessage = sbErrorResponse.ToString();
            return ret;
        }
    }
}
