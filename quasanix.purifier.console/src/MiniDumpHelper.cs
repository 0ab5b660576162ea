using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

using quasanix.msparser;
using quasanix.purifier_api.errors;

namespace quasanix.purifier.console
{
    /// <summary>
    /// Writes a minidump of this process for an unhandled exception, as
    /// &lt;process name&gt;_&lt;local time&gt;.dmp in the temp folder, with the system's dump writer
    /// (dbghelp). The name handed back is the dump file's path; where no dump can be written (no
    /// dbghelp, as under Mono off Windows) it is the ERR_DUMPFILE_CREATE_FAILED message, which is
    /// also logged.
    /// </summary>
    internal static class MiniDumpHelper
    {
        private const uint MiniDumpNormal = 0;

        [DllImport("dbghelp.dll", SetLastError = true)]
        private static extern bool MiniDumpWriteDump(IntPtr hProcess, uint processId, SafeHandle hFile, uint dumpType,
            IntPtr exceptionParam, IntPtr userStreamParam, IntPtr callbackParam);

        internal static void CreateMiniDump(ref string dumpName)
        {
            Process process = Process.GetCurrentProcess();
            string path = Path.Combine(Path.GetTempPath(), string.Format("{0}_{1:yyyyMMdd_HHmmss}.dmp", process.ProcessName, DateTime.Now));
            bool written = false;
            try
            {
                using (var stream = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                {
                    written = MiniDumpWriteDump(process.Handle, (uint)process.Id, stream.SafeFileHandle, MiniDumpNormal, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
                }
            }
            catch (Exception)
            {
                written = false;
            }

            if (written)
            {
                dumpName = path;
                return;
            }

            try
            {
                File.Delete(path);
            }
            catch (Exception)
            {
            }

            dumpName = ErrorCodes_e.ERR_DUMPFILE_CREATE_FAILED.GetErrorString(path);
            ms_loggingmonitor.getDefaultMonitor().logMessage(ms_loggingmonitor.Level_e.critical, ms_loggingmonitor.Source_e.purifier_api_libraries, (int)ErrorCodes_e.ERR_DUMPFILE_CREATE_FAILED, dumpName);
        }
    }
}
