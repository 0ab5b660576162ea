using Alphaleonis.Win32.Filesystem;
using quasanix.msparser;
using quasanix.purifier_api.settings;
using PurifierApiExtensionMethods;
using System;


namespace quasanix.purifier_api
{
    /// <summary>
    /// This class will create a randomly named temporary file that will be deleted when this object is disposed.
    /// </summary>
    public class TemporaryFile : IDisposable
    {

        private bool disposed_ = false;

        /// <summary>
        /// Gets the file path of the temporary file.
        /// </summary>
        public string FilePath { get; private set; }

        private TemporaryFile()
        {
        }
        /// <summary>
        /// Creates a temporary file with the specified extension (defaults to ".tmp"). When disposed the file will be deleted
        /// unless registry value "KeepTempFile" is set to 1 in the Distiller settings.
        /// </summary>
        /// <param name="extension">The extension for the file.</param>
        public TemporaryFile(string extension = ".tmp")
        {
            // GetTempFileName already creates an empty .tmp file, so any other extension is
            // applied by moving that file rather than creating a new one.
            FilePath = Alphaleonis.Win32.Filesystem.Path.GetTempFileName();

            // A leading dot is added when missing. For example "csv" becomes ".csv".
            if (!extension.StartsWith("."))
            {
                extension = string.Format(".{0}", extension);
            }

            if (extension != ".tmp")
            {
                File.Move(FilePath, Alphaleonis.Win32.Filesystem.Path.ChangeExtension(FilePath, extension));
                FilePath = Alphaleonis.Win32.Filesystem.Path.ChangeExtension(FilePath, extension);
            }
        }

        /// <summary>
        /// Creates a temporary file with the specified extension (defaults to ".tmp"). When disposed the file will be deleted
        /// unless registry value "KeepTempFile" is set to 1 in the Distiller settings.
        /// </summary>
        /// <param name="manager">The project manager.</param>
        /// <param name="extension">The extension for the file.</param>
        public TemporaryFile(IProjectManager manager, string extension = ".tmp")
        {
            if (!extension.StartsWith("."))
            {
                extension = string.Format(".{0}", extension);
            }

            FilePath = manager.GetTempFileName() + extension;
            // Creates the file empty and closes the handle straight away, so the path exists but
            // nothing is locked.
            File.Create(FilePath).Close();
        }

        /// <summary>
        /// Creates a temporary file with the specified extension (defaults to ".tmp"). When disposed the file will be deleted
        /// unless registry value "KeepTempFile" is set to 1 in the Distiller settings.
        /// </summary>
        /// <param name="project">The project.</param>
        /// <param name="extension">The extension for the file.</param>
        public TemporaryFile(IProject project, string extension = ".tmp")
        {
            if (!extension.StartsWith("."))
            {
                extension = string.Format(".{0}", extension);
            }

            FilePath = project.GetTempFileName() + extension;
            File.Create(FilePath).Close();
        }

        /// <summary>
        /// Adopts an existing path, so disposal will delete that file as well.
        /// </summary>
        internal static TemporaryFile WrapExistingFile(string path)
        {
            return new TemporaryFile() { FilePath = path };
        }

        /// <summary>
        /// Renames the file.
        /// </summary>
        /// <param name="newFileName">New filename(excluding the directory)</param>
        /// <returns>True if file successfully moved</returns>
        public bool Rename(string newFileName)
        {
            string directory = Path.GetDirectoryName(FilePath);
            string candidatePath = Path.Combine(directory, newFileName);
            // Any existing file with the target name is replaced. If it cannot be deleted the
            // method returns false, while a failing File.Move throws instead.
            if (File.Exists(candidatePath))
            {
                try
                {
                    File.Delete(candidatePath);
                }
                catch
                {
                    return false;
                }
            }
            File.Move(FilePath, candidatePath);
            bool result = File.Exists(candidatePath);

            if (result)
            {
                FilePath = candidatePath;
            }
            return result;
        }

        /// <summary>
        /// Dispose the the specified disposing.
        /// </summary>
        /// <param name="disposing">If set to <c>true</c> call Dispose on any contained object.</param>
        protected virtual void Dispose(bool disposing)
        {
            // Deletion happens only through an explicit Dispose. There is no finalizer, so an
            // object that is never disposed leaves its file behind.
            if (disposing && !disposed_)
            {
                // A registry value of 1 keeps the files for inspection. Delete failures are
                // logged, not thrown.
                if (RegistryHelper.ReadInt("Settings", "KeepTempFile", 0, RegistryHelper.RegistryKey_e.Distiller) == 1)
                {
                    //Keep the files
                }
                else
                {
                    if (!FilePath.IsNullOrWhiteSpace() && File.Exists(FilePath))
                    {
                        try
                        {
                            File.Delete(FilePath);
                        }
                        catch (Exception e)
                        {
                            ms_loggingmonitor.getDefaultMonitor().LogException(e, ms_loggingmonitor.Source_e.EXTERNAL, false);
                        }
                    }
                }
                disposed_ = true;
            }
        }

        /// <summary>
        /// Releases all resources used by this class.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }


    }
}
