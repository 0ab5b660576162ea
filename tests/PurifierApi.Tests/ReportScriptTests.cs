using System.IO;
using System.Linq;
using NUnit.Framework;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Results;

namespace PurifierApi.Tests
{
    // The report list offered to the user: every script in the reports folder that has an XML
    // description, and of those only the reports that support the protocol of the quantitation.
    [TestFixture]
    public class ReportScriptTests
    {
        /// <summary>
        /// {0} is the title, {1} the average flag and {2} the replicate flag.
        /// </summary>
        private const string Description =
            "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
            "<DistillerReport majorVersion=\"2\" minorVersion=\"0\" title=\"{0}\" grouping=\"Ratios\">" +
            "<Description>{0} description</Description>" +
            "<Supports average=\"{1}\" replicate=\"{2}\" reporter=\"0\" precursor=\"1\" multiplex=\"0\" />" +
            "</DistillerReport>";

        private string reportsDir_;
        private string[] created_;

        [SetUp]
        public void CreateReports()
        {
            // These files go into the real reports folder. The _test names keep them apart, and
            // TearDown deletes only these.
            reportsDir_ = PurifierApiEnvironment.ReportsDirectory;
            Directory.CreateDirectory(reportsDir_);
            // The orphan description has no script beside it, so it must not be listed.
            created_ = new[]
            {
                write("ratios_test.py", "print('ratios')"),
                write("ratios_test.py.xml", string.Format(Description, "Ratio table", 1, 0)),
                write("replicates_test.R", "cat('replicates')"),
                write("replicates_test.R.xml", string.Format(Description, "Replicate summary", 0, 1)),
                write("orphan_test.py.xml", string.Format(Description, "No script", 1, 1)),
            };
        }

        [TearDown]
        public void RemoveReports()
        {
            foreach (var f in created_)
                File.Delete(f);
        }

        private string write(string name, string content)
        {
            string path = Path.Combine(reportsDir_, name);
            File.WriteAllText(path, content);
            return path;
        }

        [Test]
        public void ScriptsWithADescriptionAreListed()
        {
            // The folder may hold other reports, so only these three titles are counted. "No
            // script" must be missing.
            var reports = ReportScript.GetAllReportScripts().Where(r => r.Title == "Ratio table" || r.Title == "Replicate summary" || r.Title == "No script").ToList();

            Assert.AreEqual(2, reports.Count);
            var ratios = reports.Single(r => r.Title == "Ratio table");
            // The language follows the script's extension: .py is Python, .R is R.
            Assert.AreEqual(ReportScript.ReportLanguages_e.Python, ratios.Language);
            Assert.AreEqual("Ratios", ratios.Grouping);
            // A script from the reports folder is not a user script.
            Assert.IsFalse(ratios.IsUserScript);
            Assert.AreEqual(ReportScript.ReportLanguages_e.R, reports.Single(r => r.Title == "Replicate summary").Language);
        }

        [Test]
        public void OnlyReportsSupportingTheProtocolAreOffered()
        {
            var reports = ReportScript.GetAllReportScripts();

            // The protocol name matches the attribute whatever the case: "Average" finds
            // average="1".
            var forAverage = reports.Where(r => r.IsProtocolSupported("Average")).Select(r => r.Title).ToList();
            var forReplicate = reports.Where(r => r.IsProtocolSupported("replicate")).Select(r => r.Title).ToList();
            CollectionAssert.Contains(forAverage, "Ratio table");
            CollectionAssert.DoesNotContain(forAverage, "Replicate summary");
            CollectionAssert.Contains(forReplicate, "Replicate summary");
            CollectionAssert.DoesNotContain(forReplicate, "Ratio table");
            // No description has a label-free attribute, so no report offers it.
            Assert.IsFalse(reports.Any(r => r.IsProtocolSupported("label-free")));
        }
    }
}
