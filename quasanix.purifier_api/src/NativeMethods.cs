using System;
using System.Runtime.InteropServices;
using System.Text;

namespace quasanix.purifier_api
{
    /// <summary>
    /// Provides communication with unmanaged code.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Writes a property value to an INI file.
        /// </summary>
        /// <param name="Section">An INI file section to which the property value is written.</param>
        /// <param name="Key">Property key, which will be written in the file. Keys are usually derrived from dictionary typed variables names.</param>
        /// <param name="Value">Property value. For dictionary inwriting values of non-string type are transformed into string using ToString() method.</param>
        /// <param name="FilePath">Path to INI file.</param>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        internal static extern uint WritePrivateProfileString(string Section, string Key, string Value, string FilePath);

        /// <summary>
        /// Retrieves strings from an ini file.
        /// </summary>
        /// <param name="Section">An INI file section from which the property value is read.</param>
        /// <param name="Key">Property key, which will be read from the file. Keys are usually derrived from dictionary typed variables names.</param>
        /// <param name="Default">Default value what will be returned if the specified INI parameter does not exist i.e. file or section or key is absent.</param>
        /// <param name="RetVal">String buffer where the requested value is placed by the function.</param>
        /// <param name="Size">Size of RetVal buffer to store the string returned by the function and default to handle overflows.</param>
        /// <param name="FilePath">Path to INI file.</param>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        internal static extern uint GetPrivateProfileString(string Section, string Key, string Default, StringBuilder RetVal, int Size, string FilePath);

        /// <summary>
        /// Retrieves int values from INI files.
        /// </summary>
        /// <param name="Section">An INI file section from which the property value is read.</param>
        /// <param name="Key">Property key, which will be read from the file. Keys are usually derrived from dictionary typed variables names.</param>
        /// <param name="Default">Default value what will be returned if the specified INI parameter does not exist i.e. file or section or key is absent.</param>
        /// <param name="FilePath">Path to INI file.</param>
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        internal static extern uint GetPrivateProfileInt(string Section, string Key, int Default, string FilePath);
    }
}
