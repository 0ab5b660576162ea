// Stands in for the stream objects of the engine's stream library (namespace stmobjapi: FileIOStream,
// StringVectorIOStream) and for the engine's own reading and writing of whatever stream it is handed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace stmobjapi
{
    /// <summary>A stream over a file. Open flags: 0x01 reads; 0x02 writes (0x08 creates, 0x10 truncates).</summary>
    public class FileIOStream : IByteStreamIO, IByteStreamSignal
    {
        private const int WriteFlag = 0x00000002;
        private FileStream file_;
        private string path_;

        public void Open(string sPath, int lFlags)
        {
            Close();
            path_ = sPath;
            try
            {
                // Only the write bit chooses the mode here: a write open always creates or
                // truncates the file, and any other open reads a file that must exist. The create
                // (0x08) and truncate (0x10) bits that the class summary lists are never read.
                file_ = (lFlags & WriteFlag) != 0
                    ? new FileStream(sPath, FileMode.Create, FileAccess.Write)
                    : new FileStream(sPath, FileMode.Open, FileAccess.Read);
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                throw new COMException(e.Message, (int)mdroapi.MDROObjectError.MDRO_ERR_ENTRY_NOT_FOUND);
            }
        }

        public void Close()
        {
            if (file_ != null)
            {
                file_.Dispose();
                file_ = null;
            }
        }

        public int ReadBytes(ref Array ppsaBytes)
        {
            return checkOpen().Read((byte[])ppsaBytes, 0, ppsaBytes.Length);
        }

        public void WriteBytes(ref Array ppsaBytes)
        {
            checkOpen().Write((byte[])ppsaBytes, 0, ppsaBytes.Length);
        }

        public void BeginStreamOp(int lFlags)
        {
            if (checkOpen().CanSeek)
            {
                file_.Position = 0;
            }
        }

        public void EndStreamOp(bool bCommit)
        {
            if (bCommit && file_ != null && file_.CanWrite)
            {
                file_.Flush();
            }
        }

        private FileStream checkOpen()
        {
            if (file_ == null)
            {
                throw new COMException("The file stream " + path_ + " is not open.", (int)mdroapi.MDROObjectError.MDRO_ERR_STREAM_MODE);
            }
            return file_;
        }
    }

    /// <summary>A stream that collects what is written to it as lines of text (Vector, an object[] of strings).</summary>
    public class StringVectorIOStream : IByteStreamIO, IByteStreamSignal
    {
        private readonly MemoryStream data_ = new MemoryStream();

        public object Vector
        {
            get
            {
                string text = Encoding.UTF8.GetString(data_.ToArray());
                List<object> lines = new List<object>();
                using (StringReader reader = new StringReader(text))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        lines.Add(line);
                    }
                }
                return lines.ToArray();
            }
        }

        public int ReadBytes(ref Array ppsaBytes)
        {
            return data_.Read((byte[])ppsaBytes, 0, ppsaBytes.Length);
        }

        public void WriteBytes(ref Array ppsaBytes)
        {
            data_.Write((byte[])ppsaBytes, 0, ppsaBytes.Length);
        }

        public void BeginStreamOp(int lFlags)
        {
            data_.Position = 0;
        }

        public void EndStreamOp(bool bCommit)
        {
        }
    }
}

namespace mdroapi
{
    /// <summary>How the engine reads and writes the stream objects it is given (project, file or string streams).</summary>
    internal static class EngineStreams
    {
        internal static byte[] ReadAll(object stream)
        {
            stmobjapi.IByteStreamIO io = stream as stmobjapi.IByteStreamIO;
            if (io == null)
            {
                throw EngineErrors.Error(MDROObjectError.MDRO_ERR_STREAM_MODE, "No readable stream was given.");
            }
            (stream as stmobjapi.IByteStreamSignal)?.BeginStreamOp(1);
            using (MemoryStream ms = new MemoryStream())
            {
                Array buffer = new byte[102400];
                int count;
                while ((count = io.ReadBytes(ref buffer)) > 0)
                {
                    ms.Write((byte[])buffer, 0, count);
                }
                (stream as stmobjapi.IByteStreamSignal)?.EndStreamOp(true);
                return ms.ToArray();
            }
        }

        internal static void WriteAll(object stream, byte[] data)
        {
            stmobjapi.IByteStreamIO io = stream as stmobjapi.IByteStreamIO;
            if (io == null)
            {
                throw EngineErrors.Error(MDROObjectError.MDRO_ERR_STREAM_MODE, "No writable stream was given.");
            }
            (stream as stmobjapi.IByteStreamSignal)?.BeginStreamOp(2);
            Array array = data;
            io.WriteBytes(ref array);
            (stream as stmobjapi.IByteStreamSignal)?.EndStreamOp(true);
        }

        internal static string ReadText(object stream)
        {
            return Encoding.UTF8.GetString(ReadAll(stream));
        }

        internal static void WriteText(object stream, string text)
        {
            WriteAll(stream, Encoding.UTF8.GetBytes(text));
        }
    }
}
