using System.IO;
using NUnit.Framework;

namespace PurifierApi.Tests
{
    // Fixtures whose tests write projects and files get a directory of their own for each test.
    public abstract class TempDirectoryFixture
    {
        protected string dir_;

        [SetUp]
        public void MakeDirectory()
        {
            dir_ = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(dir_);
        }

        [TearDown]
        public void RemoveDirectory()
        {
            Directory.Delete(dir_, true);
        }
    }
}
