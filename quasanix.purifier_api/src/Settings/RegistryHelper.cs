/*
 * Reads and writes named values in per-section subkeys under the current user's hive, and for
 * reads only also under a local-machine compatibility path. Reads first consult an in-memory
 * dictionary keyed "section;name" and then open the root that ToSubKey picks from RegistryKey_e.
 * Writes and deletes always target the Distiller root, and a write creates the section key when it
 * is missing. ReadInt, ReadString and ReadCryptString add parsing, defaults and decryption on top
 * of ReadValue, and when simulateWrite_ is true, writeValue stores into the dictionary so that
 * later reads return the stored value.
 */
using Microsoft.Win32;
using PurifierApiExtensionMethods;
using System;
using System.Collections.Generic;
using System.Linq;

namespace quasanix.purifier_api.settings
{
   /// <summary>
   /// This class helps maintain the Distiller root on the registry plus making common registry queries.
   /// </summary>
   public class RegistryHelper
   {
      /// <summary>
      /// Returns false when the section key is missing. Enumerable.Contains compares names
      /// case-sensitively, and the simulated dictionary is not consulted.
      /// </summary>
      public static bool DoesKeyValueExist(string  section, string name, RegistryKey_e mainKey = RegistryKey_e.Distiller)
      {
         using (RegistryKey key = ToSubKey(mainKey, section))
         {
            if (key != null)
            {
               var names = key.GetValueNames();
               if (names.Contains(name))
               {
                  return true;
               }
            }
         }

         return false;
      }

      public static object ReadValue(string section, string name, RegistryKey_e mainKey = RegistryKey_e.Distiller)
      {
         // For example, section "HttpAccess" and name "srv_pass" give "HttpAccess;srv_pass".
         // mainKey is not part of the lookup, so a simulated value shadows the same section and
         // name under every root.
         string lookup = string.Format("{0};{1}", section, name);
         if (simulate_.ContainsKey(lookup))
         {
            return simulate_[lookup];
         }

         using (RegistryKey key = ToSubKey(mainKey, section))
         {
            if (key != null)
            {
               // GetValue returns null for an absent name, so callers cannot tell a missing value
               // from a missing key.
               return key.GetValue(name);
            }
         }

         return null;
      }

      /// <summary>
      /// Opens the subkey read-only, and OpenSubKey returns null when the subkey does not exist.
      /// Each root string ends in a backslash, so the section is appended directly.
      /// </summary>
      private static RegistryKey ToSubKey(RegistryKey_e key, string section)
      {
         switch (key)
         {
            case RegistryKey_e.Distiller:
               return Registry.CurrentUser.OpenSubKey(distillerRoot_ + section);
            case RegistryKey_e.AppCompatibilityCurrentUser:
               return Registry.CurrentUser.OpenSubKey(compatibilityRoot_ + section);
            case RegistryKey_e.MDRO:
               return Registry.CurrentUser.OpenSubKey(mdroRoot_ + section);
            case RegistryKey_e.AppCompatibilityLocalMachine:
               return Registry.LocalMachine.OpenSubKey(compatibilityRoot_ + section);
            default:
               return Registry.CurrentUser;
         }
      }

      public static int ReadInt(string section, string name, int defaultValue, RegistryKey_e mainKey = RegistryKey_e.Distiller)
      {
         string lookup = string.Format("{0};{1}", section, name);
         if (simulate_.ContainsKey(lookup))
         {
            // A simulated value is converted with 0 rather than defaultValue as the fallback.
            return simulate_[lookup].ToInt(0);
         }

         var val = ReadValue(section, name, mainKey);
         if (val != null)
         {
            int result = defaultValue;
            // DWORD values come back boxed as int. Any other value is parsed from its text, so
            // "42" gives 42, and text that cannot be converted falls back to defaultValue.
            if (val is int)
            {
               result = (int)val;
            }
            else
            {
               result = val.ToString().ToInt(defaultValue);
            }
            return result;
         }

         return defaultValue;
      }

      public static string ReadString(string section, string name, string defaultValue = "", RegistryKey_e mainKey = RegistryKey_e.Distiller)
      {
         string lookup = string.Format("{0};{1}", section, name);
         if (simulate_.ContainsKey(lookup))
         {
            return simulate_[lookup];
         }

         var val = ReadValue(section, name, mainKey);

         if (val != null)
         {
            return val.ToString();
         }

         // Only for this name is a missing value written back with the default, so the value is
         // present on the next read.
         if (name == "ProcessingOptionFolder")
         {
            WriteString(section, name, defaultValue);
         }
         
         return defaultValue;
      }

      internal static string ReadCryptString(string section, string name, string defaultValue = "", RegistryKey_e mainKey = RegistryKey_e.Distiller)
      {
         var result = ReadString(section, name, defaultValue, mainKey);
         // Decrypt splits the stored text on spaces into tokens and returns string.Empty for an
         // empty or whitespace string, so a missing entry yields an empty password.
         return PurifierPasswordManager.Decrypt(result);
      }
      
      public static void WriteString(string section, string name, string value)
      {
         writeValue(section, name, value);
      }

      public static void WriteInt(string section, string name, int value)
      {
         writeValue(section, name, value);
      }

      private static void writeValue(string section, string name, object value)
      {
         string lookup = string.Format("{0};{1}", section, name);
		 
         if (simulateWrite_)
         {
            // Concatenating with "" turns the value into a string, and a null value becomes "".
            simulate_[lookup] = value + "";
            return;
         }

         // Opens the section key writable when it exists; otherwise CreateSubKey creates it along
         // with any missing parent keys.
         using (RegistryKey key = doesKeyExist(section) ? Registry.CurrentUser.OpenSubKey(distillerRoot_ + section, true) : Registry.CurrentUser.CreateSubKey(distillerRoot_ + section, RegistryKeyPermissionCheck.ReadWriteSubTree))
         {
            if (key != null)
            {
               key.SetValue(name, value);
            }
         }
      }

      public static void DeleteValue(string section, string name)
      {
         if (doesKeyExist(section))
         {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(distillerRoot_ + section, true))
            {
               if (key != null)
               {
                  object val = key.GetValue(name);
                  // The existence check comes first because RegistryKey.DeleteValue(string) throws
                  // when the value is absent.
                  if (val != null)
                  {
                     key.DeleteValue(name);
                  }
               }
            }
         }
      }

      /// <summary>
      /// Checks only the Distiller root and closes the probed key in the finally block.
      /// </summary>
      private static bool doesKeyExist(string section)
      {
         RegistryKey topkey = null;
         try
         {
            topkey = Registry.CurrentUser.OpenSubKey(distillerRoot_ + section);
            return (topkey != null);
         }
         finally
         {
            if (topkey != null)
               topkey.Close();
         }
      }

      public enum RegistryKey_e
      {
         Distiller,
         MDRO,
         AppCompatibilityCurrentUser,
         AppCompatibilityLocalMachine,
         // The desktop program's names.
         HKCU = Distiller, CURRENT_USER = Distiller, HklmAndHkcuKey = Distiller, HkcuKey = AppCompatibilityCurrentUser
      }

      #region private
      /// <summary>
      /// used for testing, a class may store Registry value/pairs in a local dictionary instead 
      /// of writing in the registry.
      /// </summary>
      private static Dictionary<string, string> simulate_ = new Dictionary<string, string>();
      private static bool simulateWrite_ = false;

      private static string distillerRoot_ = "Software\\QuasaNix\\Mascot Distiller\\";
      private static string mdroRoot_ = "Software\\QuasaNix\\MDRO\\Clients\\";
      private static string compatibilityRoot_ = "Software\\Microsoft\\Windows NT\\CurrentVersion\\AppCompatFlags\\";

      #endregion
   }
}
