/*
 * Static file-system helpers that use the Alphaleonis.Win32.Filesystem types aliased below in
 * place of System.IO. They cover access probes that open and at once close a file, conversions
 * between absolute and relative paths, archive detection from leading signature bytes, GZip
 * decompression, directory creation with a full-control rule for everyone, and sweeps that delete
 * cache files not accessed within a configured number of days. The methods share no state. Several
 * rethrow failures through ToPurifierException, while the probes report failure as false.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.AccessControl;
using System.Security.Principal;
using System.IO.Compression;
using System.IO;
using Alphaleonis.Win32.Filesystem;
using File = Alphaleonis.Win32.Filesystem.File;
using Path = Alphaleonis.Win32.Filesystem.Path;
using Directory = Alphaleonis.Win32.Filesystem.Directory;
using DirectoryInfo = Alphaleonis.Win32.Filesystem.DirectoryInfo;
using FileInfo = Alphaleonis.Win32.Filesystem.FileInfo;
using DriveInfo = Alphaleonis.Win32.Filesystem.DriveInfo;

using Alphaleonis.Win32;
using Alphaleonis.Win32.Security;

using quasanix.msparser;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.errors;
using PurifierApiExtensionMethods;

namespace quasanix.purifier_api
{
	public class FileUtils
	{
		public enum ArchiveType_e
		{
		    ZIP,
		    GZIP
        }

		/// <summary>
		/// True only for an existing file that opens for reading; the handle is closed at once, and
		/// an IOException such as a sharing lock yields false.
		/// </summary>
		public static bool CanRead(string filename)
		{
			try
			{
				if (string.IsNullOrWhiteSpace(filename))
				{
					return false;
				}

				if (!File.Exists(filename))
				{
					return false;
				}

				var f = File.Open(filename, System.IO.FileMode.Open, System.IO.FileAccess.Read);
				f.Dispose();

				return true;
			}
			catch (System.IO.IOException)
			{
				return false;
			}
		}

		/// <summary>
		/// FileMode.Open never creates a missing file; a denied write surfaces as
		/// UnauthorizedAccessException and also yields false.
		/// </summary>
		public static bool CanWrite(string filename)
		{
			try
			{
				if (string.IsNullOrWhiteSpace(filename) )
				{
					return false;
				}

				if (!File.Exists(filename))
				{
					return false;
				}

				var f = File.Open(filename, System.IO.FileMode.Open, System.IO.FileAccess.Write);
				f.Dispose();

				return true;
			}
			catch (System.IO.IOException)
			{
				return false;
			}
			catch (UnauthorizedAccessException)
			{
				return false;
			}
		}
		
		public static bool CanReadWrite(string filename)
		{
			try
			{
				if (string.IsNullOrWhiteSpace(filename))
				{
					return false;
				}

				if (!File.Exists(filename))
				{
					return false;
				}

				var f = File.Open(filename, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite);
				f.Dispose();

				return true;
			}
			catch (System.IO.IOException)
			{
				return false;
			}
			catch (UnauthorizedAccessException)
			{
				return false;
			}
		}
		
		/// <summary>
		/// Returns the root joined with a climb-then-descend path, not a bare relative one. Root
		/// components are recorded with 1-based positions, and the target's folders are scanned
		/// from index 1 for the first name also in the root. Example: for root C:\a\b\c and target
		/// C:\a\x\f.txt, 'a' sits at position 2, giving 4-2 = 2 '..' steps, then x\ and f.txt, so
		/// the result is C:\a\b\c\..\..\x\f.txt. With no shared name, the root is returned.
		/// </summary>
		public static string MakeRelativePath(string rootDirectory, string targetFile)
		{
			MultiMap<string, int> multiMap = new MultiMap<string, int>();
			char[] separators = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
			string[] rootDirs = rootDirectory.Split(separators);
			for (int i = 0; i < rootDirs.Count(); i++)
			{
				multiMap.Add(rootDirs[i], i + 1);
			}//for

			string[] targetDirs = Path.GetDirectoryName(targetFile).Split(separators);
			StringBuilder sb = new StringBuilder();
			for (int i = 1; i < targetDirs.Count(); i++)
			{
				if (multiMap.ContainsKey(targetDirs[i]))
				{
					var positions = multiMap[targetDirs[i]];
					// A name that repeats in the root uses the last entry of its position list.
					int lastPosition = positions[positions.Count - 1];
					for (int j = 0; j < rootDirs.Count() - lastPosition; j++)
					{
						sb.AppendFormat("..{0}", Path.DirectorySeparatorChar);
					}//for
					for (int j = i + 1; j < targetDirs.Count(); j++)
					{
						sb.AppendFormat("{0}{1}", targetDirs[j], Path.DirectorySeparatorChar);
					}//for
					sb.Append(Path.GetFileName(targetFile));
					break;
				}//if
			} //for
			return Path.Combine(rootDirectory, sb.ToString());
		}

		/// <summary>
		/// Example: from C:\a\b to C:\a\c\f.txt, MakeRelativeUri gives ../c/f.txt. This is
		/// unescaped, its slashes become separators, and .\ is prefixed, giving .\..\c\f.txt.
		/// </summary>
		public static string GetRelativePath(string fromPath, string toPath)
		{
			if (string.IsNullOrEmpty(fromPath))
			{
				throw new ArgumentNullException("fromPath");
			}

			if (string.IsNullOrEmpty(toPath))
			{
				throw new ArgumentNullException("toPath");
			}

			Uri root = new Uri(AppendDirectorySeparatorChar(fromPath));
			Uri file = new Uri(AppendDirectorySeparatorChar(toPath));

			// Paths with different URI schemes can't be related, so the target comes back
			// unchanged.
			if (root.Scheme != file.Scheme)
			{
				return toPath;
			}

			// Unescaping turns %20 and other escapes back into the path's characters.
			string relativePath = Uri.UnescapeDataString(root.MakeRelativeUri(file).ToString());
			if (String.Equals(file.Scheme, Uri.UriSchemeFile, StringComparison.OrdinalIgnoreCase))
			{
				// Uri's use forward slashes so convert back to backward slashes
				relativePath = relativePath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
			}

			if (!relativePath.StartsWith("." + Path.DirectorySeparatorChar))
			{
				relativePath = string.Format(".{0}{1}", Path.DirectorySeparatorChar, relativePath);
			}

			return relativePath;
			
		}

		/// <summary>
		/// A path without an extension counts as a directory. Without the trailing separator, URI
		/// resolution would treat its last segment as a file and drop it.
		/// </summary>
		private static string AppendDirectorySeparatorChar(string path)
		{
			// Append a slash only if the path is a directory and does not have one.
			if (!Path.HasExtension(path) && !path.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				return path + Path.DirectorySeparatorChar;
			}

			return path;
		} //AppendDirectorySeparatorChar(string path)

		public static string ToXercesSafePath(string path)
		{
			string path1 = path;
			if (path1.Contains(" "))
			{
				path1 = path1.Replace(" ", "%20");
				if (!path1.StartsWith("file:///"))
				{
					path1 = "file:///" + path1;
				}
			}
			return path1;
		}

		/// <summary>
		/// Copies through a 1048576-byte buffer until Read returns 0. File.Create overwrites any
		/// existing output, and any failure is rethrown via ToPurifierException.
		/// </summary>
		public static void DecompressGZipFile(string compressedFile, string decompressedFile)
		{
			try
			{
				byte[] buffer = new byte[1048576];
				using (FileStream inputStream = File.OpenRead(compressedFile))
				{
					using (var defaultStream = new GZipStream(inputStream, CompressionMode.Decompress))
					{
						using (FileStream outputStream = File.Create(decompressedFile))
						{
							int bytesRead = defaultStream.Read(buffer, 0, buffer.Length);
							while (bytesRead != 0)
							{
								outputStream.Write(buffer, 0, bytesRead);
								outputStream.Flush();

								bytesRead = defaultStream.Read(buffer, 0, buffer.Length);
							}

							outputStream.Flush();
						}
					}
				}

			}
			catch (System.Exception exception)
			{
				throw exception.ToPurifierException();
			}

		} //DecompressGZipFile(string compressedFile, string decompressedFile)

		public static bool IsArchiveType(string filepath, ArchiveType_e type)
		{
			if (string.IsNullOrEmpty(filepath))
			{
				throw new ArgumentException("Must specify a filepath");
			}//if filepath
			// Signatures are written in BitConverter.ToString form (uppercase hex pairs joined by
			// dashes) to compare with the bytes read below. Any type other than GZIP uses the
			// four-byte ZIP signature.
			string fileSignature = (type == ArchiveType_e.GZIP) ? "1F-8B" : "50-4B-03-04";

			int headerLength = (type == ArchiveType_e.GZIP) ? 2 : 4;

			using (FileStream fs = File.OpenRead(filepath))
			{
				if (fs.Length < headerLength)
				{
					return false;
				}

				// read file signature
				byte[] fileId = new byte[headerLength];
				int toReadLength = headerLength;
				int startPosition = 0;
				// Read may return fewer bytes than requested, so it repeats until the header
				// buffer is full.
				while (toReadLength > 0)
				{
					int readLength = fs.Read(fileId, startPosition, toReadLength);
					toReadLength -= readLength;
					startPosition += readLength;
				} //while toRead

				string actualFileSignature = BitConverter.ToString(fileId);
				if (actualFileSignature == fileSignature)
				{
					return true;
				}
				else
				{
					return false;
				}
			}//using filestream

		}//static bool IsArchiveType(string filepath, ArchiveType_e type)


		/// <summary>
		/// Matches the signature as a case-insensitive substring of each returned file path,
		/// directory part included. A folder's files are checked before its subfolders are searched
		/// depth-first, and the first hit ends the search. A null or blank signature returns false
		/// without touching the disk.
		/// </summary>
		public static bool DoesDirectoryContainFile(string directory, string fileSignature, bool checkSubDirectories = true)
		{
			if (!fileSignature.IsNullOrWhiteSpace())
			{
				fileSignature = fileSignature.ToLower();

				string[] files = Directory.GetFiles(directory);
				foreach (string file in files)
				{
					if (file.ToLower().Contains(fileSignature))
					{
						return true;
					}
				} //foreach file in directory

				if (checkSubDirectories)
				{
					string[] subDirectories = Directory.GetDirectories(directory);
					foreach (string subDirectory in subDirectories)
					{
						if (DoesDirectoryContainFile(subDirectory, fileSignature, true))
						{
							return true;
						}
					} //foreach subdirectory
				}
			} //if fileSignatue
			return false;
		} //DoesDirectoryContainFile(string directory, string fileSignature, bool checkSubDirectories=true)

		/// <summary>
		/// Resolves the path's root to a drive; only a network drive gives true, and a blank path
		/// gives false.
		/// </summary>
		public static bool IsPathRemote(string path)
		{
		    if (path.IsNullOrWhiteSpace()) return false;

		    DriveInfo root = new Alphaleonis.Win32.Filesystem.DriveInfo(Alphaleonis.Win32.Filesystem.Path.GetPathRoot(path));
		    if (root.DriveType == DriveType.Network)
				return true;

		    return false;
		}

		public static void CreateDirectory(string path)
		{
			try
			{
				// The world SID gets full control, inherited by files and subfolders; a new
				// directory is created with this rule.
				FileSystemAccessRule rule = new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
									  FileSystemRights.FullControl,
									InheritanceFlags.ObjectInherit | InheritanceFlags.ContainerInherit,
									PropagationFlags.None,
									AccessControlType.Allow);

				if (!Directory.Exists(path))
				{
					DirectorySecurity ds = new DirectorySecurity();
					ds.AddAccessRule(rule);

					Directory.CreateDirectory(path, ds);
				}
				else
				{
					if (!HaveWriteAccessToFolder(path))
					{
						DirectoryInfo dInfo = new DirectoryInfo(path);
						DirectorySecurity dSecurity = dInfo.GetAccessControl();
						dSecurity.AddAccessRule(rule);
						SetPermissionsOnFilesInDirectory(path);
					}
				}
			}
			catch (System.Exception ex)
			{
				throw ex.ToPurifierException();
			}
		}

		/// <summary>
		/// Readable access control counts as write access; only UnauthorizedAccessException gives
		/// false, and other exceptions propagate.
		/// </summary>
		public static bool HaveWriteAccessToFolder(string folderPath)
		{
			try
			{
				// Attempt to get a list of security permissions from the folder. 
				// This will raise an exception if the path is read only or do not have access to view the permissions. 
				Directory.GetAccessControl(folderPath);
				return true;
			}
			catch (UnauthorizedAccessException)
			{
				return false;
			}
		}

		/// <summary>
		/// Runs only on Windows NT with readable access control. It first makes the current user
		/// the owner, then applies a second descriptor that grants everyone full control on the
		/// folder itself.
		/// </summary>
		public static void SetPermissionsOnFilesInDirectory(string path)
		{
			// Windows access rules; other systems (Mono) have no Windows identity to own the folder.
			if (HaveWriteAccessToFolder(path) && Environment.OSVersion.Platform == PlatformID.Win32NT)
			{
				using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
				{
					DirectorySecurity accessControl = new DirectorySecurity();
					accessControl.SetOwner(identity.User);
					Directory.SetAccessControl(path, accessControl);

					DirectorySecurity sSecurity = new DirectorySecurity();
					SecurityIdentifier everyone = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
					sSecurity.AddAccessRule(new FileSystemAccessRule(everyone, FileSystemRights.FullControl, AccessControlType.Allow));
					Directory.SetAccessControl(path, sSecurity);
				}//using
			}
		}

		/// <summary>
		/// Deletes cache files at any depth whose last access is older than the threshold in days;
		/// a missing or below-1 setting means 30. With 30, a file read 31 days ago goes, and one
		/// read 29 days ago stays.
		/// </summary>
		public static void CleanPurifierCaches()
		{
		    int expiry;
		    if (!PurifierSettings.GetDefaultSettings().TryGetIntValue(PurifierSettings.SettingsNames_e.CacheCleanThresholdInDays, out expiry))
		        expiry = 30;
		    else if (expiry < 1)
		        expiry = 30;

            foreach (var f in Directory.EnumerateFiles(PurifierApiEnvironment.CacheDirectory, "*.*", SearchOption.AllDirectories).Select(path => new FileInfo(path)).Where(p => p.LastAccessTime < DateTime.Now.Subtract(TimeSpan.FromDays(expiry))))
            {
                // An undeletable file, e.g. one that is locked, is skipped so the sweep continues.
                try
                {
                    f.Delete();
                }
                catch
                {
                    // Ignore any exceptions
                }
            }
            
            // Empty subfolders are removed only after the file sweep; a failure here is logged,
            // not thrown.
            try
            {
                var d = new DirectoryInfo(PurifierApiEnvironment.CacheDirectory);
                d.DeleteEmptySubdirectories();
            }
            catch (Exception ex)
            {
                PurifierApiEnvironment.LoggingMonitor.LogException(ex, ms_loggingmonitor.Source_e.DataIO, PurifierApiEnvironment.IsLogExceptionStackTrace);
            }

        }

	    /// <summary>
	    /// Same expiry rule, limited to files directly in the report cache folder. The list is
	    /// built before deleting, and a failing delete throws and ends the sweep.
	    /// </summary>
	    public static void CleanReportCaches()
	    {
            int cacheExpiry;
            if (!PurifierSettings.GetDefaultSettings().TryGetIntValue(PurifierSettings.SettingsNames_e.CacheCleanThresholdInDays, out cacheExpiry))
                cacheExpiry = 30;
            else if (cacheExpiry < 1)
                cacheExpiry = 30;

            new DirectoryInfo(PurifierApiEnvironment.ReportCacheDirectory).GetFiles().Where(f => f.LastAccessTime < DateTime.Now.Subtract(TimeSpan.FromDays(cacheExpiry))).ToList()
                .ForEach(f => f.Delete());
        }

    }
}
