/*
 * Creates its own directory under the system temp path when constructed, lets a test fill it with
 * input files through chainable writers, and deletes the directory and everything in it on
 * Dispose. Each writer overwrites its file and returns the same instance, so calls can be chained
 * after the constructor.
 */
using System;
using System.IO;
using System.Text;

namespace BellaVia.Tests
{
    /// <summary>
    /// A temporary analysis folder, written in the layout documented in stubs/BellaVia.Reader.
    /// </summary>
    internal sealed class SampleFolder : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each instance gets a folder name
        /// of its own.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "bellavia-" + Guid.NewGuid().ToString("N"));

        public SampleFolder()
        {
            Directory.CreateDirectory(Dir);
        }

        public string UntPath
        {
            get { return Path.Combine(Dir, "run.unt"); }
        }

        /// <summary>Writes run.unt: the version line, then the given lines.</summary>
        public SampleFolder Unt(params string[] lines)
        {
            // Lines end in "\n" on every platform, with one after the last line as well; with no
            // lines the file holds the version line and an empty line.
            File.WriteAllText(UntPath, "Unt 512\n" + string.Join("\n", lines) + "\n");
            return this;
        }

        /// <summary>Writes run.u2: the header lines padded to 7168 bytes, then one spectrum per line.</summary>
        public SampleFolder U2(string[] header, params string[] spectra)
        {
            // The header block is a fixed 7168 bytes, so the spectra always start at that offset,
            // with zero bytes padding the header text; header text longer than the block makes
            // Array.Copy throw.
            byte[] data = new byte[7168];
            byte[] text = Encoding.ASCII.GetBytes(string.Join("\n", header) + "\n");
            Array.Copy(text, data, text.Length);
            using (FileStream stream = File.Create(Path.Combine(Dir, "run.u2")))
            {
                stream.Write(data, 0, data.Length);
                // Spectra are joined with "\n" and get no newline after the last one, unlike the
                // header.
                byte[] body = Encoding.ASCII.GetBytes(string.Join("\n", spectra));
                stream.Write(body, 0, body.Length);
            }
            return this;
        }

        public SampleFolder Write(string name, string content)
        {
            File.WriteAllText(Path.Combine(Dir, name), content);
            return this;
        }

        public SampleFolder Hss(string name, double offsetLc2, double offsetMs)
        {
            // Invariant culture keeps '.' as the decimal mark, so 1.5 is written as "1.5" under
            // any locale.
            return Write(name, string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "<System><SystemTimeInfo><Offset_LC2 Value=\"{0}\"/><Offset_MS Value=\"{1}\"/></SystemTimeInfo></System>",
                offsetLc2, offsetMs));
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }
    }
}
