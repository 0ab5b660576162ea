// Stands in for the raw-data engine's session agent (AgentMgr) and its project store (MDROProjectManager,
// MDROProject and the project's I/O streams).
// The agent's Register is the engine's licence handshake: the stand-in always refuses it.
// A project is kept as a zip archive holding the project's data-source list and its streams; the stand-in opens
// only projects it wrote itself and reports any other file as one it cannot read.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace mdroapi
{
    internal static class EngineErrors
    {
        internal static COMException Error(MDROObjectError code, string format, params object[] args)
        {
            return new COMException(string.Format(format, args), (int)code);
        }
    }

    public class AgentMgr
    {
        private readonly string context_ = Guid.NewGuid().ToString("N");

        /// <summary>The software context the licensing library answers in the handshake.</summary>
        public string Context { get { return context_; } }

        /// <summary>The licence handshake. The stand-in accepts no response.</summary>
        public void Register(string cimResponse)
        {
            throw EngineErrors.Error(MDROObjectError.MDRO_ERR_NOT_LICENSED, "The raw-data engine is not available: the licence handshake was refused.");
        }

        public void Probe(int lFlags)
        {
            throw EngineErrors.Error(MDROObjectError.MDRO_ERR_NOT_LICENSED, "The raw-data engine is not available: the session is not registered.");
        }
    }

    public class MDROProjectManager : IMDROProjectManager
    {
        public AgentMgr Session { get; set; }

        public MDROProject Open(string sPath, int lFlags = 0, object reserved = null)
        {
            return MDROProject.Load(sPath, (lFlags & (int)MDROProjectFlags.MDROPROJECT_FLAG_OPEN_READ_ONLY) != 0);
        }

        public MDROProject Create(string sPath, int lFlags, DataSourceCollection dataSources, object monitor = null)
        {
            if (File.Exists(sPath) && (lFlags & (int)mdroProjectCreate_e.mdroProjectOverwriteExisting) == 0)
            {
                throw EngineErrors.Error(MDROObjectError.MDRO_ERR_PROJECT_OPEN, "The project file {0} already exists.", sPath);
            }
            MonitorRouting.Progress(monitor, 0, false, sPath);
            MDROProject project = new MDROProject(sPath, false);
            if (dataSources != null)
            {
                project.UpdateDataSourceSpecColln(dataSources);
            }
            project.Save();
            MonitorRouting.Progress(monitor, 100, true, sPath);
            return project;
        }
    }

    public class MDROProject : IMDROProject
    {
        private const string MarkerEntry = "mdroproject";
        private const string SourcesEntry = "datasources";
        private const string StreamPrefix = "streams/";

        private readonly Dictionary<string, byte[]> streams_ = new Dictionary<string, byte[]>();
        private readonly DataSourceSpecCollection specs_ = new DataSourceSpecCollection();
        private readonly bool readOnly_;
        private readonly object lock_ = new object();

        internal MDROProject(string path, bool readOnly)
        {
            Path = path;
            readOnly_ = readOnly;
            IsOpen = true;
        }

        internal static MDROProject Load(string path, bool readOnly)
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                throw EngineErrors.Error(MDROObjectError.MDRO_ERR_PROJECT_OPEN, "The project file {0} cannot be opened.", path);
            }
            MDROProject project = new MDROProject(path, readOnly);
            try
            {
                using (ZipArchive zip = ZipFile.OpenRead(path))
                {
                    if (zip.GetEntry(MarkerEntry) == null)
                    {
                        throw new InvalidDataException();
                    }
                    foreach (ZipArchiveEntry entry in zip.Entries)
                    {
                        if (entry.FullName == SourcesEntry)
                        {
                            project.specs_.ReadFrom(Encoding.UTF8.GetString(readEntry(entry)));
                        }
                        else if (entry.FullName.StartsWith(StreamPrefix, StringComparison.Ordinal))
                        {
                            project.streams_[entry.FullName.Substring(StreamPrefix.Length)] = readEntry(entry);
                        }
                    }
                }
            }
            catch (InvalidDataException)
            {
                throw EngineErrors.Error(MDROObjectError.MDRO_ERR_FORMAT_NOT_SUPPORTED, "The file {0} is not a project the raw-data engine stand-in can read.", path);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                throw EngineErrors.Error(MDROObjectError.MDRO_ERR_PROJECT_OPEN, "The project file {0} cannot be opened: {1}", path, e.Message);
            }
            return project;
        }

        public string Path { get; private set; }

        public bool IsOpen { get; private set; }

        public mdroProjectCtlrId_e ControllerId { get; private set; }

        public DataSourceSpecCollection DataSourceSpecColln { get { return specs_; } }

        /// <summary>Called by name (reflection) when a program takes control of the project.</summary>
        public void AcquireControl()
        {
            ControllerId = mdroProjectCtlrId_e.mdroProjectCtlrIdRover;
        }

        public void ReleaseControl()
        {
            ControllerId = mdroProjectCtlrId_e.mdroProjectCtlrIdNone;
        }

        public IMDROProjectIOStream OpenStream(int lMode, mdroProjectStm_e eStream, object segment = null)
        {
            checkOpen();
            string key = streamKey(eStream, segment);
            if ((lMode & (int)mdroOpenFileFlag_e.mdroOpenFileFlag_Write) != 0)
            {
                if (readOnly_)
                {
                    throw EngineErrors.Error(MDROObjectError.MDRO_ERR_STREAM_MODE, "The project {0} is open read-only.", Path);
                }
                return new MDROProjectIOStream(this, key, null);
            }
            byte[] data;
            lock (lock_)
            {
                if (!streams_.TryGetValue(key, out data))
                {
                    throw EngineErrors.Error(MDROObjectError.MDRO_ERR_ENTRY_NOT_FOUND, "The project {0} has no stream {1}.", Path, key);
                }
            }
            return new MDROProjectIOStream(this, key, data);
        }

        public IMDROProjectIOStream OpenStream(mdroProjectMode_e eMode, mdroProjectStm_e eStream, object segment = null)
        {
            return OpenStream((int)eMode, eStream, segment);
        }

        public void DeleteStream(mdroProjectStm_e eStream, object segment = null)
        {
            checkOpen();
            string key = streamKey(eStream, segment);
            lock (lock_)
            {
                if (!streams_.Remove(key))
                {
                    throw EngineErrors.Error(MDROObjectError.MDRO_ERR_ENTRY_NOT_FOUND, "The project {0} has no stream {1}.", Path, key);
                }
            }
            Save();
        }

        public void UpdateDataSourceSpecColln(DataSourceCollection dataSources)
        {
            checkOpen();
            specs_.Clear();
            foreach (DataSourceSpec spec in dataSources.OpenedSpecs)
            {
                specs_.Add(spec);
            }
        }

        public void Save()
        {
            checkOpen();
            if (readOnly_)
            {
                throw EngineErrors.Error(MDROObjectError.MDRO_ERR_STREAM_MODE, "The project {0} is open read-only.", Path);
            }
            lock (lock_)
            {
                string temp = Path + ".tmp";
                try
                {
                    using (ZipArchive zip = ZipFile.Open(temp, ZipArchiveMode.Create))
                    {
                        writeEntry(zip, MarkerEntry, Encoding.UTF8.GetBytes("1"));
                        writeEntry(zip, SourcesEntry, Encoding.UTF8.GetBytes(specs_.WriteTo()));
                        foreach (KeyValuePair<string, byte[]> stream in streams_)
                        {
                            writeEntry(zip, StreamPrefix + stream.Key, stream.Value);
                        }
                    }
                    if (File.Exists(Path))
                    {
                        File.Delete(Path);
                    }
                    File.Move(temp, Path);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    throw new COMException(e.Message, e.HResult);
                }
            }
        }

        public void Close()
        {
            IsOpen = false;
            ControllerId = mdroProjectCtlrId_e.mdroProjectCtlrIdNone;
        }

        internal void Commit(string key, byte[] data)
        {
            lock (lock_)
            {
                streams_[key] = data;
            }
            Save();
        }

        private void checkOpen()
        {
            if (!IsOpen)
            {
                throw EngineErrors.Error(MDROObjectError.MDRO_ERR_PROJECT_OPEN, "The project {0} is closed.", Path);
            }
        }

        private static string streamKey(mdroProjectStm_e stream, object segment)
        {
            long seg = (segment == null || segment == Type.Missing) ? 0 : Convert.ToInt64(segment);
            return string.Format("{0}_{1}", (int)stream, seg);
        }

        private static byte[] readEntry(ZipArchiveEntry entry)
        {
            using (Stream s = entry.Open())
            using (MemoryStream ms = new MemoryStream())
            {
                s.CopyTo(ms);
                return ms.ToArray();
            }
        }

        private static void writeEntry(ZipArchive zip, string name, byte[] data)
        {
            using (Stream s = zip.CreateEntry(name).Open())
            {
                s.Write(data, 0, data.Length);
            }
        }
    }

    /// <summary>
    /// One stream of a project: read from a copy of its bytes, or written into a buffer that replaces the stream
    /// in the project when the write is committed (EndStreamOp(true) or Close).
    /// </summary>
    public class MDROProjectIOStream : IMDROProjectIOStream, stmobjapi.IByteStreamIO, stmobjapi.IByteStreamSignal
    {
        private readonly MDROProject project_;
        private readonly string key_;
        private readonly bool writing_;
        private MemoryStream data_;
        private bool dirty_;

        internal MDROProjectIOStream(MDROProject project, string key, byte[] data)
        {
            project_ = project;
            key_ = key;
            writing_ = data == null;
            data_ = writing_ ? new MemoryStream() : new MemoryStream(data, false);
        }

        public int ReadBytes(ref Array ppsaBytes)
        {
            if (writing_)
            {
                throw EngineErrors.Error(MDROObjectError.MDRO_ERR_STREAM_MODE, "The stream {0} is open for writing.", key_);
            }
            return data_.Read((byte[])ppsaBytes, 0, ppsaBytes.Length);
        }

        public void WriteBytes(ref Array ppsaBytes)
        {
            if (!writing_)
            {
                throw EngineErrors.Error(MDROObjectError.MDRO_ERR_STREAM_MODE, "The stream {0} is open for reading.", key_);
            }
            data_.Write((byte[])ppsaBytes, 0, ppsaBytes.Length);
            dirty_ = true;
        }

        public void BeginStreamOp(int lFlags)
        {
            data_.Position = 0;
            if (writing_)
            {
                data_.SetLength(0);
            }
        }

        public void EndStreamOp(bool bCommit)
        {
            if (writing_ && bCommit)
            {
                project_.Commit(key_, data_.ToArray());
                dirty_ = false;
            }
        }

        public void Close()
        {
            if (writing_ && dirty_)
            {
                EndStreamOp(true);
            }
        }
    }
}
