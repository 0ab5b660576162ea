// Stand-in for the AlphaFS library (Alphaleonis.Win32.Filesystem): the members the parts call,
// each handing on to System.IO.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Text;

namespace Alphaleonis.Win32
{
    internal static class Placeholder { }
}

namespace Alphaleonis.Win32.Security
{
    internal static class Placeholder { }
}

namespace Alphaleonis.Win32.Filesystem
{
    [Flags]
    public enum MoveOptions
    {
        None = 0,
        ReplaceExisting = 1,
        CopyAllowed = 2,
        WriteThrough = 8
    }

    public static class File
    {
        public static bool Exists(string path) { return System.IO.File.Exists(path); }
        public static void Delete(string path) { System.IO.File.Delete(path); }
        public static string ReadAllText(string path) { return System.IO.File.ReadAllText(path); }
        public static void WriteAllText(string path, string contents) { System.IO.File.WriteAllText(path, contents); }
        public static void WriteAllText(string path, string contents, Encoding encoding) { System.IO.File.WriteAllText(path, contents, encoding); }
        public static void WriteAllLines(string path, string[] contents) { System.IO.File.WriteAllLines(path, contents); }
        public static IEnumerable<string> ReadLines(string path) { return System.IO.File.ReadLines(path); }
        public static void Move(string sourceFileName, string destFileName) { System.IO.File.Move(sourceFileName, destFileName); }

        /// <summary>Moves the file; with ReplaceExisting a file already at the destination is replaced.</summary>
        public static void Move(string sourceFileName, string destFileName, MoveOptions options)
        {
            if ((options & MoveOptions.ReplaceExisting) != 0 && System.IO.File.Exists(destFileName))
            {
                System.IO.File.Delete(destFileName);
            }
            System.IO.File.Move(sourceFileName, destFileName);
        }
        public static void Copy(string sourceFileName, string destFileName) { System.IO.File.Copy(sourceFileName, destFileName); }
        public static FileStream OpenRead(string path) { return System.IO.File.OpenRead(path); }
        public static FileStream OpenWrite(string path) { return System.IO.File.OpenWrite(path); }
        public static FileStream Create(string path) { return System.IO.File.Create(path); }
        public static FileStream Open(string path, FileMode mode) { return System.IO.File.Open(path, mode); }
        public static FileStream Open(string path, FileMode mode, FileAccess access) { return System.IO.File.Open(path, mode, access); }
        public static FileStream Open(string path, FileMode mode, FileAccess access, FileShare share) { return System.IO.File.Open(path, mode, access, share); }
        public static StreamWriter CreateText(string path) { return System.IO.File.CreateText(path); }
        public static long GetSize(string path) { return new System.IO.FileInfo(path).Length; }
        public static DateTime GetCreationTime(string path) { return System.IO.File.GetCreationTime(path); }
    }

    public static class Directory
    {
        public static bool Exists(string path) { return System.IO.Directory.Exists(path); }
        public static DirectoryInfo CreateDirectory(string path) { return new DirectoryInfo(System.IO.Directory.CreateDirectory(path).FullName); }
        /// <summary>
        /// This stub ignores directorySecurity, and the folder gets the default access rules.
        /// AlphaFS, by contrast, creates the folder with the given security.
        /// </summary>
        public static DirectoryInfo CreateDirectory(string path, DirectorySecurity directorySecurity)
        {
            // Access rules are a Windows matter; the folder itself is what callers need.
            return CreateDirectory(path);
        }
        public static void Delete(string path, bool recursive) { System.IO.Directory.Delete(path, recursive); }
        public static DirectoryInfo GetParent(string path)
        {
            var parent = System.IO.Directory.GetParent(path);
            return parent == null ? null : new DirectoryInfo(parent.FullName);
        }
        public static IEnumerable<string> EnumerateFiles(string path) { return System.IO.Directory.EnumerateFiles(path); }
        public static IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption) { return System.IO.Directory.EnumerateFiles(path, searchPattern, searchOption); }
        public static string[] GetFiles(string path) { return System.IO.Directory.GetFiles(path); }
        public static string[] GetFiles(string path, string searchPattern) { return System.IO.Directory.GetFiles(path, searchPattern); }
        public static string[] GetDirectories(string path) { return System.IO.Directory.GetDirectories(path); }
        public static DirectorySecurity GetAccessControl(string path)
        {
            try { return System.IO.Directory.GetAccessControl(path); }
            catch (PlatformNotSupportedException) { return new DirectorySecurity(); }
        }
        public static void SetAccessControl(string path, DirectorySecurity directorySecurity)
        {
            try { System.IO.Directory.SetAccessControl(path, directorySecurity); }
            catch (PlatformNotSupportedException) { }
            catch (NotImplementedException) { }
        }
    }

    public static class Path
    {
        public static readonly char DirectorySeparatorChar = System.IO.Path.DirectorySeparatorChar;
        public static readonly char AltDirectorySeparatorChar = System.IO.Path.AltDirectorySeparatorChar;

        public static string Combine(params string[] paths) { return System.IO.Path.Combine(paths); }
        public static string GetFileName(string path) { return System.IO.Path.GetFileName(path); }
        public static string GetFileNameWithoutExtension(string path) { return System.IO.Path.GetFileNameWithoutExtension(path); }
        public static string GetFullPath(string path) { return System.IO.Path.GetFullPath(path); }
        public static string GetDirectoryName(string path) { return System.IO.Path.GetDirectoryName(path); }
        public static string GetPathRoot(string path) { return System.IO.Path.GetPathRoot(path); }
        public static string GetTempFileName() { return System.IO.Path.GetTempFileName(); }
        public static string GetRandomFileName() { return System.IO.Path.GetRandomFileName(); }
        public static bool HasExtension(string path) { return System.IO.Path.HasExtension(path); }
        public static string ChangeExtension(string path, string extension) { return System.IO.Path.ChangeExtension(path, extension); }

        public static string AddTrailingDirectorySeparator(string path) { return AddTrailingDirectorySeparator(path, false); }

        public static string AddTrailingDirectorySeparator(string path, bool addAlternateSeparator)
        {
            if (path == null)
                return null;
            char separator = addAlternateSeparator ? AltDirectorySeparatorChar : DirectorySeparatorChar;
            if (path.EndsWith(DirectorySeparatorChar.ToString()) || path.EndsWith(AltDirectorySeparatorChar.ToString()))
                return path;
            return path + separator;
        }

    }

    public abstract class FileSystemInfo
    {
        protected abstract System.IO.FileSystemInfo Inner { get; }

        public string FullName { get { return Inner.FullName; } }
        public string Name { get { return Inner.Name; } }
        public virtual bool Exists { get { Inner.Refresh(); return Inner.Exists; } }
        public DateTime LastAccessTime { get { return Inner.LastAccessTime; } set { Inner.LastAccessTime = value; } }
        public abstract void Delete();
        public override string ToString() { return Inner.ToString(); }
    }

    public sealed class FileInfo : FileSystemInfo
    {
        private readonly System.IO.FileInfo inner_;

        public FileInfo(string fileName) { inner_ = new System.IO.FileInfo(fileName); }

        protected override System.IO.FileSystemInfo Inner { get { return inner_; } }

        public DirectoryInfo Directory { get { return inner_.DirectoryName == null ? null : new DirectoryInfo(inner_.DirectoryName); } }
        public override void Delete() { inner_.Delete(); }
    }

    public sealed class DirectoryInfo : FileSystemInfo
    {
        private readonly System.IO.DirectoryInfo inner_;

        public DirectoryInfo(string path) { inner_ = new System.IO.DirectoryInfo(path); }

        protected override System.IO.FileSystemInfo Inner { get { return inner_; } }

        public DirectoryInfo Parent { get { return inner_.Parent == null ? null : new DirectoryInfo(inner_.Parent.FullName); } }
        public void Create() { inner_.Create(); }
        public override void Delete() { inner_.Delete(); }
        public FileInfo[] GetFiles() { return inner_.GetFiles().Select(f => new FileInfo(f.FullName)).ToArray(); }
        /// <summary>Deletes every empty folder below this one (folders left empty by that too).</summary>
        public void DeleteEmptySubdirectories()
        {
            deleteEmpty(inner_, false);
        }

        private static void deleteEmpty(System.IO.DirectoryInfo dir, bool deleteSelf)
        {
            foreach (var sub in dir.GetDirectories())
                deleteEmpty(sub, true);
            if (deleteSelf && !dir.EnumerateFileSystemInfos().Any())
                dir.Delete();
        }

        public DirectorySecurity GetAccessControl() { return Directory.GetAccessControl(inner_.FullName); }
    }

    public sealed class DriveInfo
    {
        private readonly System.IO.DriveInfo inner_;

        public DriveInfo(string driveName)
        {
            inner_ = new System.IO.DriveInfo(string.IsNullOrEmpty(driveName) ? System.IO.Path.GetPathRoot(System.IO.Path.GetTempPath()) : driveName);
        }

        public DriveType DriveType { get { return inner_.DriveType; } }
        public override string ToString() { return inner_.ToString(); }
    }
}
