/*
 * Maps each schema kind to its xsd file name and reads a schema's major and minor version from the
 * type and attribute definitions inside the xsd text. It also keeps the local schema directory up
 * to date. CheckInHouseXmlSchemaVersion is the shared parser. GetSchemaVersion and
 * LogSchemaVersions use it to report the versions found in the schema directory. One
 * UpdateSchemaFiles overload compares downloaded server schemas against reference versions, and
 * the other compares against the xsd files in the application directory. Before overwriting an
 * installed file, both overloads copy it to name.xsd.N, using the first free N. The update methods
 * log their failures rather than throw them.
 */
using System;
using System.Linq;
using System.Xml;
using Alphaleonis.Win32.Filesystem;
using System.Collections.Generic;

using quasanix.msparser;
using PurifierApiExtensionMethods;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Settings;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.web;

namespace quasanix.purifier_api.Utils
{
	public static class XmlSchemaUtils
	{
		/// <summary>
		/// Each value maps to one name pattern in GetSchemaFilename, and LogSchemaVersions iterates
		/// every value, so a new value without a case there yields an empty name and is skipped.
		/// </summary>
		public enum Schema_e
		{
			Crosslinking,
			DistillerData,
			DistillerDenovoResult,
			DistillerMassDelta,
			DistillerMasterProject,
			DistillerPreferences,
			DistillerQuantitation,
			DistillerReportDefinition,
			DistillerSequenceTag,
			MdroPklArchive,
			MdroProcOpts,
			MdroProject,
			MdroSearchStatus,
			Quantitation,
			Unimod
		}

		// gives the schema file name, e.g. distiller_data_1.xsd, quantitation_1.xsd, quantitation_2.xsd
		public static string GetSchemaFilename(this Schema_e schema, int majorVersion = 1)
		{
			// Stays empty for a value with no case, which makes the method return an empty string
			// rather than throw.
			string filename = string.Empty;
			switch (schema)
			{
				case Schema_e.Crosslinking:
					filename = "crosslinking_{0}.xsd";
					break;

				case Schema_e.DistillerData:
					filename = "distiller_data_{0}.xsd";
					break;

				case Schema_e.DistillerDenovoResult:
					filename = "distiller_denovo_result_{0}.xsd";
					break;

				case Schema_e.DistillerMassDelta:
					filename = "distiller_massdelta_{0}.xsd";
					break;

				case Schema_e.DistillerMasterProject:
					filename = "distiller_master_project_{0}.xsd";
					break;

				case Schema_e.DistillerPreferences:
					filename = "distiller_preferences_{0}.xsd";
					break;

				case Schema_e.DistillerQuantitation:
					filename = "distiller_quantitation_{0}.xsd";
					break;

				case Schema_e.DistillerReportDefinition:
					filename = "distiller_report_definition_{0}.xsd";
					break;

				case Schema_e.DistillerSequenceTag:
					filename = "distiller_sequencetag_{0}.xsd";
					break;

				case Schema_e.MdroPklArchive:
					filename = "mdro_pkl_archive_{0}.xsd";
					break;

				case Schema_e.MdroProcOpts:
					filename = "mdro_proc_opts_{0}.xsd";
					break;

				case Schema_e.MdroProject:
					filename = "mdro_project_{0}.xsd";
					break;

				case Schema_e.MdroSearchStatus:
					filename = "mdro_search_status_{0}.xsd";
					break;

				case Schema_e.Quantitation:
					filename = "quantitation_{0}.xsd";
					break;

				case Schema_e.Unimod:
					filename = "unimod_{0}.xsd";
					break;
			}

			if (!filename.IsNullOrWhiteSpace())
			{
				// The {0} placeholder takes the major version, e.g. Quantitation with majorVersion
				// 2 gives quantitation_2.xsd.
				return string.Format(filename, majorVersion);
			}

			return string.Empty;
		}

		/// <summary>
		/// Returns the version declared inside the schema file, or null after logging when the file
		/// is missing or its version can't be read.
		/// </summary>
		public static Version GetSchemaVersion(Schema_e schema, int majorVersion = 1, string xmlSchemaDirectory = null)
		{
			if (xmlSchemaDirectory == null)
			{
				// Only null falls back to the configured directory; an empty string is combined as
				// given.
				xmlSchemaDirectory = PurifierApiEnvironment.XmlSchemaDirectory;
			}

			string filePath = Path.Combine(xmlSchemaDirectory, schema.GetSchemaFilename(majorVersion));
			Version xsdVersion = null;
			string errorMessage = null;

			int? maxOfMajor = null;
			if (schema == Schema_e.DistillerSequenceTag)
			{
				// The requested major becomes the parser's fallback, used only when the file
				// itself declares no major version.
				maxOfMajor = majorVersion; // deal with old sequence tags
			}

			// File.Exists short-circuits, so ReadAllText is never reached for a missing file.
			if (File.Exists(filePath) && CheckInHouseXmlSchemaVersion(File.ReadAllText(filePath), out errorMessage, out xsdVersion, maxOfMajor))
			{
				return xsdVersion;
			}
			else
			{
				// A missing file has no parser message, so one is built here; otherwise
				// errorMessage already holds the parser's reason.
				if (!File.Exists(filePath))
				{
					errorMessage = ErrorCodes_e.ERR_FILE_MISSING.GetErrorString(filePath);
				}
				PurifierApiEnvironment.LoggingMonitor.logMessage(ms_loggingmonitor.Level_e.FATAL, ms_loggingmonitor.Source_e.QUANTITATION, (int)ErrorCodes_e.ERR_XML_SCHEMA_VALIDATION_FAILED,
					errorMessage);
				return null;
			}
		}

		/// <summary>
		/// Logs the version of each known schema file first, trying majors 1 to 10 for every
		/// Schema_e value, then logs any other .xsd file left in the directory.
		/// </summary>
		public static void LogSchemaVersions(string xmlSchemaDirectory = null)
		{
			if (xmlSchemaDirectory.IsNullOrWhiteSpace())
			{
				xmlSchemaDirectory = PurifierApiEnvironment.XmlSchemaDirectory;
			}

			// The set holds full paths as enumerated and compares them case-sensitively, so a file
			// whose name differs from the generated one only in case is not matched below and is
			// handled by the second loop instead.
			HashSet<string> allXsdFiles = new HashSet<string>(System.IO.Directory.EnumerateFiles(xmlSchemaDirectory)
				.Where(file => file.ToLower().EndsWith(".xsd")));

			foreach (Schema_e schema_ in Enum.GetValues(typeof(Schema_e)))
			{
				// Majors above 10 are never tried; such files fall through to the remaining-files
				// loop.
				for (int major = 1; major <= 10; ++major)
				{
					string schemaFilename = schema_.GetSchemaFilename(major);
					string schemaPath = Path.Combine(xmlSchemaDirectory, schemaFilename);
					if (allXsdFiles.Contains(schemaPath))
					{
						// Removed before parsing, so a known file whose version can't be read is
						// reported by GetSchemaVersion and not parsed again below.
						allXsdFiles.Remove(schemaPath);
						Version xsdVersion = GetSchemaVersion(schema_, major, xmlSchemaDirectory);
						if (xsdVersion != null)
						{
							PurifierApiEnvironment.LoggingMonitor.logMessage(ms_loggingmonitor.Level_e.FATAL, ms_loggingmonitor.Source_e.QUANTITATION,
								(int)ErrorCodes_e.LOG_ENVIRONMENT_SETTING, ErrorCodes_e.LOG_ENVIRONMENT_SETTING.GetErrorString(schemaFilename, xsdVersion.ToString()));
						}
					}
				}
			}

			// log remaining files
			foreach (string file in allXsdFiles)
			{
				string errorMessage;
				Version xsdVersion;
				// No fallback major is given here, and on failure nothing is logged, so a leftover
				// file without a readable version is skipped silently.
				if (CheckInHouseXmlSchemaVersion(File.ReadAllText(file), out errorMessage, out xsdVersion))
				{
					PurifierApiEnvironment.LoggingMonitor.logMessage(ms_loggingmonitor.Level_e.FATAL, ms_loggingmonitor.Source_e.QUANTITATION,
						(int)ErrorCodes_e.LOG_ENVIRONMENT_SETTING, ErrorCodes_e.LOG_ENVIRONMENT_SETTING.GetErrorString(Path.GetFileName(file), xsdVersion.ToString()));
				}
			}
		}

		/// <summary>
		/// Scans the xsd text once with a forward-only reader. The major comes from the highest
		/// enumeration in a majorVersion_t simple type or from the fixed value of a majorVersion
		/// attribute. The minor comes from the first maxInclusive after a minorVersion_t type or
		/// minorVersion attribute. The method returns true only when both numbers were found, with
		/// version set and errorMessage empty.
		/// </summary>
		internal static bool CheckInHouseXmlSchemaVersion(string xml, out string errorMessage, out Version version, int? defaultMajorVersionNumber = null)
		{
			errorMessage = string.Empty;
			version = null;
			int? majorVersionNumber = null;
			int? minorVersionNumber = null;

			try
			{
				using (XmlReader xmlReader = XmlReader.Create(new System.IO.StringReader(xml)))
				{
					while (xmlReader.Read())
					{
						// Names are matched with or without a namespace prefix, so xs:simpleType
						// and simpleType both count.
						if (xmlReader.Name == "simpleType" || xmlReader.Name.EndsWith(":simpleType"))
						{
							if (xmlReader.GetAttribute("name") == "minorVersion_t")
							{
								// Reads ahead to the first maxInclusive and leaves the outer loop
								// positioned after it; if none follows, this consumes the rest of
								// the document.
								while (!minorVersionNumber.HasValue && xmlReader.Read())
								{
									if (xmlReader.Name == "maxInclusive" || xmlReader.Name.EndsWith(":maxInclusive"))
									{
										minorVersionNumber = (xmlReader.GetAttribute("value")).ToInt();
									}
								}
							}
							else if (xmlReader.GetAttribute("name") == "majorVersion_t")
							{
								// ReadOuterXml returns the whole simple type as text and moves the
								// reader past it, so its enumerations are scanned by a separate
								// reader.
								string majorType = xmlReader.ReadOuterXml();
								int? majorVersionNumberT = null;
								using (XmlReader majorTypeReader = XmlReader.Create(new System.IO.StringReader(majorType)))
								{
									while (majorTypeReader.Read())
									{
										if (majorTypeReader.Name == "enumeration" || majorTypeReader.Name.EndsWith(":enumeration"))
										{
											int i = (majorTypeReader.GetAttribute("value")).ToInt();
											// Keeps the largest value, e.g. enumerations 1, 2 and
											// 3 give 3.
											if (!majorVersionNumberT.HasValue || majorVersionNumberT.Value < i)
											{
												majorVersionNumberT = i;
											}
										}
									}
								}
								// A type without enumerations leaves any major found earlier
								// unchanged.
								if (majorVersionNumberT.HasValue)
								{
									majorVersionNumber = majorVersionNumberT;
								}
							}
						}
						else if (xmlReader.Name == "attribute" || xmlReader.Name.EndsWith(":attribute"))
						{
							if (xmlReader.GetAttribute("name") == "majorVersion")
							{
								// Overwrites any major found earlier, so the last declaration read
								// before both numbers are known wins.
								majorVersionNumber = (xmlReader.GetAttribute("fixed")).ToInt();
							}
							else if (xmlReader.GetAttribute("name") == "minorVersion")
							{
								while (!minorVersionNumber.HasValue && xmlReader.Read())
								{
									if (xmlReader.Name == "maxInclusive" || xmlReader.Name.EndsWith(":maxInclusive"))
									{
										minorVersionNumber = (xmlReader.GetAttribute("value")).ToInt();
									}
								}
							}
						}

						// Stops as soon as both numbers are known, so later declarations in the
						// file are ignored.
						if (majorVersionNumber.HasValue && minorVersionNumber.HasValue)
						{
							break;
						}
					} // while (xmlReader.Read())
				}

				// The caller's default applies only when the file declared no major; a declared
				// major always wins.
				if (!majorVersionNumber.HasValue && defaultMajorVersionNumber.HasValue)
				{
					majorVersionNumber = defaultMajorVersionNumber;
				}
				if (majorVersionNumber.HasValue && minorVersionNumber.HasValue)
				{
					// e.g. a major of 2 and a minor of 5 give version 2.5.
					version = new System.Version(majorVersionNumber.Value, minorVersionNumber.Value);
				}
				else if (!majorVersionNumber.HasValue)
				{
					// When both numbers are missing, the message names the major, because that
					// case is checked first.
					errorMessage = ErrorCodes_e.ERR_MISSING_XML_ATTRIBUTE.GetErrorString("majorVersion", "attribute");
				}
				else
				{
					errorMessage = ErrorCodes_e.ERR_MISSING_XML_ELEMENT.GetErrorString("minorVersion_t");
				}
			}
			catch (Exception ex)
			{
				// Any reader or parse exception is logged and turned into the error message, so
				// the method returns false instead of throwing.
				PurifierApiEnvironment.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.API, PurifierApiEnvironment.IsLogExceptionStackTrace);
				errorMessage = ex.ToPurifierException().Message;
			}

			return errorMessage.IsNullOrWhiteSpace();
		}

		/// <summary>
		/// Downloads a fixed list of schemas from the server. Each one whose version passes
		/// CheckInHouseXmlSchemaVersion is compared with a reference version from Versions. The
		/// method writes it into the schema directory unless checkVersion.IsNewerThanOrTheSame
		/// reports true for the downloaded major and minor.
		/// </summary>
		internal static void UpdateSchemaFiles(MascotServer server)
		{
			// compare in-house xml schema version with that on the server
			try
			{
				// TEMP to resolve Quantitation 2.5.0.0 / Distiller 2.7.1 conflict, check list on if the server is Distiller 2.7.1
				// Don't make any changes to 2.5.0.0 in order to avoid headaches with web site tools
				Schema_e[] schemas = new Schema_e[4] { Schema_e.Quantitation, Schema_e.Quantitation, Schema_e.Crosslinking, Schema_e.Unimod }; // Quantitation 2.5.0
				// Paired by index with schemas, giving quantitation_1, quantitation_2,
				// crosslinking_1 and unimod_2; both arrays must keep the same length.
				int[] majorVersions = new int[4] { 1, 2, 1, 2 };

				// distiller_data_1.xsd will be different that the one included in 2.5.x because of Project.IsDistinctProteinRetained

				for (int i = 0; i < schemas.Length; ++i)
				{
					// Crosslinking is fetched only when server.IsNewerThanOrSame(2, 6, 3) is true;
					// every other entry is always tried.
					if (schemas[i] != Schema_e.Crosslinking || server.IsNewerThanOrSame(2, 6, 3))
					{
						using (TemporaryFile tempFile = new TemporaryFile(".tmp"))
						{
							string xmlString;
							Uri uri = getSchemaUri(server, schemas[i], majorVersions[i]);
							// A failed download skips this schema without logging and moves on to
							// the next one.
							if (UrlHelper.DownloadTextPage(uri, string.Empty, server.Connection.ConnectionSettings,
								out xmlString).isOk())
							{
								Version xsdVersion;
								string errorMessage;
								if (XmlSchemaUtils.CheckInHouseXmlSchemaVersion(xmlString, out errorMessage, out xsdVersion))
								{
									// TEMP to resolve Quantitation 2.5.0.0 / Distiller 2.7.1 conflict, check list on if the server is Distiller 2.7.1
									Version checkVersion = null;
									if (schemas[i] == Schema_e.Quantitation)
									{
										// The reference version depends on the major, because
										// quantitation_1 and quantitation_2 have separate
										// reference versions.
										checkVersion = majorVersions[i] == 1 ? Versions.Quantitation1XSDVersion : Versions.Quantitation2XSDVersion;
									}
									else if (schemas[i] == Schema_e.Crosslinking)
									{
										checkVersion = Versions.CrossLinking1XSDVersion;
									}
									else if (schemas[i] == Schema_e.Unimod)
									{
										checkVersion = Versions.Unimod2XSDVersion;
									}
									// A true result leaves the local file untouched; there is no
									// comparison against the version of the file already
									// installed.
									if (checkVersion != null && checkVersion.IsNewerThanOrTheSame(xsdVersion.Major, xsdVersion.Minor, -1, -1) == true)
									{
										continue; // with for loop
									}

									// rename old version of file
									string newSchemaFilename = XmlSchemaUtils.GetSchemaFilename(schemas[i], majorVersions[i]);
									// Searches for the first unused numbered suffix, e.g. with
									// quantitation_2.xsd.1 present the backup goes to
									// quantitation_2.xsd.2, so earlier backups are never
									// overwritten.
									int index = 1;
									bool nameIsSet = false;
									string oldSchemaFilePattern = Path.Combine(PurifierApiEnvironment.XmlSchemaDirectory, newSchemaFilename + ".{0}");
									string newSchemaFilePath = Path.Combine(PurifierApiEnvironment.XmlSchemaDirectory, newSchemaFilename);
									if (File.Exists(newSchemaFilePath))
									{
										while (!nameIsSet)
										{
											string renamedSchemaFilePath = string.Format(oldSchemaFilePattern, index);
											if (!File.Exists(renamedSchemaFilePath))
											{
												File.Copy(newSchemaFilePath, renamedSchemaFilePath);
												nameIsSet = true;
											}
											else
											{
												index++;
											}
										}
									}

									// Writes the downloaded text exactly as received, creating the
									// file if no earlier copy existed.
									File.WriteAllText(newSchemaFilePath, xmlString);
									ErrorCodes_e.LOG_UPDATED_SCHEMA_FILE.LogMessage(ms_loggingmonitor.Source_e.API, newSchemaFilePath, xsdVersion.ToString());
								}
								else // if (XmlSchemaUtils.CheckInHouseXmlSchemaVersion(xmlString, out errorMessage, out xsdVersion))
								{
									PurifierApiEnvironment.LoggingMonitor.logMessage(ms_loggingmonitor.Level_e.FATAL, ms_loggingmonitor.Source_e.QUANTITATION,
										(int)ErrorCodes_e.ERR_XML_SCHEMA_VALIDATION_FAILED, errorMessage);
								}
							}
						}
					}

				} // for (int i = 0; i < schemas.Length; ++i)
			}
			catch (Exception ex)
			{
				// An exception ends the loop, so the schemas after the failing one are not
				// processed on this call.
				PurifierApiEnvironment.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.API, PurifierApiEnvironment.IsLogExceptionStackTrace);
			}
		}

		/// <summary>
		/// Compares the xsd files shipped in the application directory with those in the schema
		/// directory. It replaces each installed file whose version is older than the shipped one
		/// and copies in shipped files that have no installed counterpart.
		/// </summary>
		internal static void UpdateSchemaFiles()
		{
			// compare in-house xml schema versions with shipped xml schmea version
			try
			{
				string updateDirectory = Path.Combine(PurifierApiEnvironment.ProgramDataDirectory, "schema");
				// When this folder under the program data directory is absent, the whole
				// comparison is skipped and only a log entry is written.
				if (Directory.Exists(updateDirectory))
				{
					FileUtils.SetPermissionsOnFilesInDirectory(updateDirectory);
					Dictionary<string, Version> programSchemaFilesVersionMap = new Dictionary<string, Version>();
					// get version of shipped schema files
					foreach (string file in Directory.EnumerateFiles(PurifierApiEnvironment.ApplicationDirectory)
						.Where(file => file.ToLower().EndsWith(".xsd")))
					{
						if (!file.EndsWith("mdro_types_1.xsd")) // skip different version of this file between distiller and quantitation
						{
							Version xsdVersion;
							string errorMessage;
							int? majorVersionNumber = null;
							if (file.EndsWith("distiller_sequencetag_1.xsd"))
							{
								// This file is parsed with a fallback major of 1, used in case it
								// declares none.
								majorVersionNumber = 1;
							}
							if (CheckInHouseXmlSchemaVersion(File.ReadAllText(file), out errorMessage, out xsdVersion, majorVersionNumber))
							{
								// Keyed by bare file name so it can be matched against the schema
								// directory; shipped files that fail to parse are left out and are
								// never copied.
								programSchemaFilesVersionMap[Path.GetFileName(file)] = xsdVersion;
							}
							else
							{
								ErrorCodes_e.ERR_XML_SCHEMA_VALIDATION_FAILED.LogMessage(ms_loggingmonitor.Source_e.API, errorMessage,
									(int)ErrorCodes_e.ERR_XML_SCHEMA_VALIDATION_FAILED);
							}
						}
					}

					// compare with versions in "Quant2 Files\Xml_Schema"
					foreach (string file in Directory.EnumerateFiles(PurifierApiEnvironment.XmlSchemaDirectory)
						.Where(file => file.ToLower().EndsWith(".xsd")))
					{
						if (!file.EndsWith("mdro_types_1."))
						{
							string filename = Path.GetFileName(file);
							if (programSchemaFilesVersionMap.ContainsKey(filename))
							{
								Version xsdVersion;
								string errorMessage;
								int? majorVersionNumber = null;
								if (file.EndsWith("distiller_sequencetag_1.xsd"))
								{
									majorVersionNumber = 1;
								}
								if (CheckInHouseXmlSchemaVersion(File.ReadAllText(file), out errorMessage, out xsdVersion, majorVersionNumber))
								{
									Version programSchemaFileVersion = programSchemaFilesVersionMap[filename];
									// Replaces the file only when the installed version is older
									// than the shipped one; equal or newer installed versions are
									// kept.
									if (xsdVersion.IsNewerThanOrTheSame(programSchemaFileVersion.Major, programSchemaFileVersion.Minor, -1, -1) == false)
									{
										int index = 1;
										bool nameIsSet = false;
										string oldSchemaFilePattern = Path.Combine(PurifierApiEnvironment.XmlSchemaDirectory, filename + ".{0}");
										string installedSchemaFilePath = Path.Combine(PurifierApiEnvironment.XmlSchemaDirectory, filename);
										string programSchemaFilePath = Path.Combine(PurifierApiEnvironment.ApplicationDirectory, filename);
										if (File.Exists(installedSchemaFilePath))
										{
											while (!nameIsSet)
											{
												string renamedSchemaFilePath = string.Format(oldSchemaFilePattern, index);
												if (!File.Exists(renamedSchemaFilePath))
												{
													File.Copy(installedSchemaFilePath, renamedSchemaFilePath);
													nameIsSet = true;
												}
												else
												{
													index++;
												}
											}
										}
										// Copies the shipped file's text over the installed file
										// after any backup was made.
										File.WriteAllText(installedSchemaFilePath, File.ReadAllText(programSchemaFilePath));
										ErrorCodes_e.LOG_UPDATED_SCHEMA_FILE.LogMessage(ms_loggingmonitor.Source_e.API, installedSchemaFilePath,
											programSchemaFileVersion.ToString());
									}
								}
								else // if (CheckInHouseXmlSchemaVersion(File.ReadAllText(file), out errorMessage, out xsdVersion, majorVersionNumber))
								{
									programSchemaFilesVersionMap.Remove(filename);
									ErrorCodes_e.ERR_XML_SCHEMA_VALIDATION_FAILED.LogMessage(ms_loggingmonitor.Source_e.API, errorMessage,
										(int)ErrorCodes_e.ERR_XML_SCHEMA_VALIDATION_FAILED);
								}
								// Each matched name is removed whatever the outcome, so afterwards
								// the map holds only shipped schemas with no installed file of the
								// same name.
								programSchemaFilesVersionMap.Remove(filename);
							}
						}
					}

					if (programSchemaFilesVersionMap.Count > 0)
					{
						foreach (string newSchema in programSchemaFilesVersionMap.Keys)
						{
							string installedSchemaFilePath = Path.Combine(PurifierApiEnvironment.XmlSchemaDirectory, newSchema);
							string programSchemaFilePath = Path.Combine(PurifierApiEnvironment.ApplicationDirectory, newSchema);
							// These shipped files are copied in without a backup, since no
							// installed file with that name was found.
							File.WriteAllText(installedSchemaFilePath, File.ReadAllText(programSchemaFilePath));
							ErrorCodes_e.LOG_UPDATED_SCHEMA_FILE.LogMessage(ms_loggingmonitor.Source_e.API, installedSchemaFilePath,
								programSchemaFilesVersionMap[newSchema].ToString());
						}
					} // if (programSchemaFilesVersionMap.Count > 0)
				}
				else
				{
					ErrorCodes_e.LOG_API.LogMessage(ms_loggingmonitor.Source_e.API,
						string.Format("Creating schema directory {0}", PurifierApiEnvironment.XmlSchemaDirectory));
				}
			}
			catch (Exception ex)
			{
				PurifierApiEnvironment.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.API, PurifierApiEnvironment.IsLogExceptionStackTrace);
			}
		}

		static Uri getSchemaUri(MascotServer server, Schema_e schema, int majorVersion)
		{
			string schemaFile = schema.GetSchemaFilename(majorVersion);
			return UrlHelper.BuildUri(server.ServerWithoutCGI(), new string[] { "xmlns", "schema", schemaFile.Replace(".xsd", ""), schemaFile }).Uri;
		}
	}
}
