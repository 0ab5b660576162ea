/*
 * Reads and writes an INI file through the Win32 private-profile functions, with every call aimed
 * at the one stored path. The constructor makes sure the file exists first, creating its directory
 * if needed. Deleting works by passing null as the value or key to the write function. A key is
 * considered to exist when its read value is non-empty.
 */
using System;
using System.Text;
using System.IO;

using System.Security.AccessControl;
using System.Security.Principal;
using PurifierApiExtensionMethods;

using mdroapi;
using quasanix.msparser;
using Alphaleonis.Win32.Filesystem;
using File = Alphaleonis.Win32.Filesystem.File;
using Directory = Alphaleonis.Win32.Filesystem.Directory;

namespace quasanix.purifier_api
{
    /// <summary>
    /// C#/.NET equivalent to ms_ini_file class in msparser.
    /// </summary>
    public class ms_ini_file
    {

        /// <summary>
        /// The file path passed to every native call.
        /// </summary>
        private string path_;

        /// <summary>
        /// ms_ini_file
        /// </summary>
        /// <param name="iniFile">Path to native ini file to use for settings; the file
        /// is created if it doesn't exist in the specified path.</param>
        /// <param name="createIfMissing">Not used.</param>
        public ms_ini_file(String iniFile, bool createIfMissing = false) {
            // createIfMissing is ignored. A missing file is always created empty, and the handle
            // is disposed immediately so the native calls can open the file.
            if (!File.Exists(iniFile))
            {
                if (Directory.Exists(Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(iniFile)) && FileUtils.HaveWriteAccessToFolder(Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(iniFile)))
                {
                    // Nothing, it exists
                }
                else
                {
                    // Reached when the directory is absent or not writable.
                    FileUtils.CreateDirectory(Alphaleonis.Win32.Filesystem.Path.GetDirectoryName(iniFile));
                }
                File.Create(iniFile).Dispose();
            }
            path_ = iniFile;
        }
      
      /// <summary>
      /// The buffer capacity is maxSize characters, so longer values come back truncated. A missing
      /// key yields defaultVal.
      /// </summary>
      public String ReadKey(String key, String section, int maxSize = 1024, String defaultVal = "")
      {       
        StringBuilder str = new StringBuilder(maxSize);
         
        NativeMethods.GetPrivateProfileString(section, key, defaultVal, str, maxSize, path_);
       
        return str.ToString();

      }

      public int ReadInt(String key, String section, int defaultVal = 0)
      {
        return (int)NativeMethods.GetPrivateProfileInt(section, key, defaultVal, path_);
      }

      public void WriteKey(String key, String value, String section)
      {
        NativeMethods.WritePrivateProfileString(section, key, value, path_);
      }

      public void WriteInt(String key, int value, String section)
      {
        // Concatenating with an empty string writes the value as decimal text, so 42 is written as
        // "42".
        NativeMethods.WritePrivateProfileString(section, key, value + "", path_);
      }

      public void DeleteKey(String key, String section)
      {
        // A null value makes WritePrivateProfileString remove the key.
        WriteKey(key, null, section);
      }

      public void DeleteSection(String section)
      {
        // A null key removes the entire section.
        WriteKey(null, null, section);
      }   

      public bool KeyExists(String key, String section)
      {
        // This relies on the empty default, so a key that is present but has an empty value also
        // reports false.
        return ReadKey(key, section).Length > 0;
      }
    }


  }
