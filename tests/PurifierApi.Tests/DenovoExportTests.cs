using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using mdroapi;
using NUnit.Framework;
using quasanix.purifier_api;
using quasanix.purifier_api.config;
using quasanix.purifier_api.denovo;
using quasanix.purifier_api.Utils;

namespace PurifierApi.Tests
{
    // The de novo export: the solutions a project holds, one CSV row each with its peak list's
    // number and title, after a header block of the search parameters.
    [TestFixture]
    public class DenovoExportTests
    {
        // Two MS/MS peak lists, in the form the project's peak-list file holds them.
        private const string PeakListsText =
            "LIST\t2\tScan 12\n" +
            "PRECURSOR\t400.5\t2\n" +
            "PEAK\t175.119\t10\t1\t0\n" +
            "LIST\t2\tScan 20\n" +
            "PRECURSOR\t612.3\t2,3\n" +
            "PEAK\t200.1\t5\t1\t0\n";

        // The de novo results as the project stores them. Each solution's spec lists its residues
        // (S: a step, C: a combination, A: a residue). The first set is for another precursor of
        // peak list 1; the set of peak list 2 names none.
        private const string ResultsXml =
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" +
            "<DenovoResult xmlns=\"{0}\" majorVersion=\"1\" minorVersion=\"2\">" +
            "<DenovoSolutions PeakListID=\"1\" Precursor=\"400.25\">" +
            "<DenovoSolution Charge=\"2\" AllTags=\"\" Score=\"57\" Enzyme=\"1\" fullSeq=\"PEPTIDE\" shortSeq=\"PEPTIDE\" denovoSpec=\"SCAPSCAESCAPSCATSCAISCADSCAE\" NTerm=\"1\" CTerm=\"1\" UseEtag=\"0\" />" +
            "<DenovoSolution Charge=\"2\" AllTags=\"\" Score=\"31\" Enzyme=\"0\" fullSeq=\"PEPTLDE\" shortSeq=\"PEPTLDE\" denovoSpec=\"SCAPSCAESCAPSCATSCALSCADSCAE\" NTerm=\"1\" CTerm=\"1\" UseEtag=\"0\" />" +
            "</DenovoSolutions>" +
            "<DenovoSolutions PeakListID=\"2\">" +
            "<DenovoSolution Charge=\"3\" AllTags=\"\" Score=\"12\" Enzyme=\"0\" fullSeq=\"GAK\" shortSeq=\"GAK\" denovoSpec=\"SCAGSCAASCAK\" NTerm=\"1\" CTerm=\"1\" UseEtag=\"0\" />" +
            "</DenovoSolutions>" +
            "</DenovoResult>";

        private string dir_;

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

        private string write(string name, string content)
        {
            string path = Path.Combine(dir_, name);
            File.WriteAllText(path, content);
            return path;
        }

        [Test]
        public void EachStoredSolutionIsARowOfItsPeakList()
        {
            // The results are read with the schema directory the manager is given.
            write("distiller_denovo_result_1.xsd", "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" />");
            var manager = (ProjectManager)IProjectManagerFactory.CreateNewProjectManager(new NewProjectDefinition { XmlSchemaPath = dir_ });
            // The Mascot configuration files come from a Mascot server, which the tests don't
            // have: empty ones take their place. The default de novo parameters name no
            // modifications, so only the residue letters are needed.
            foreach (string field in new[] { "enzymeFile_", "masses_", "modFile_" })
            {
                FieldInfo f = typeof(MascotConfigFiles).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance);
                f.SetValue(manager.MascotConfigFiles, System.Activator.CreateInstance(f.FieldType));
            }
            // A project whose data source is named but not opened, with its peak lists and its
            // stored de novo results, as a project opened from a file has them.
            var project = new Project(manager, 1, mdroDataSourceFormat_e.mdroDataSourceFormatText, new List<string> { write("run1.txt", "") }, null, false);
            project.PeakLists = new PeakLists(project, null, write("run1.pkl", PeakListsText));
            var search = new DeNovoSearch(project, write("run1.dnv", string.Format(ResultsXml, DistillerNamespaces.DENOVO_XMLNS)));

            string csvFile = Path.Combine(dir_, "denovo.csv");
            using (var csv = new StreamWriter(csvFile))
                Assert.IsTrue(search.ExportToCSV(csv));

            string[] lines = File.ReadAllLines(csvFile);
            CollectionAssert.Contains(lines, "Enzyme,\"Trypsin/P\"");
            var rows = lines.SkipWhile(l => !l.StartsWith("PeakListIndex,")).ToArray();
            CollectionAssert.AreEqual(new[]
            {
                "PeakListIndex,PeakListTitle,Charge,ObsMOverZ,Score,EnzymeSpecific,Sequence,FullSequence",
                "1,\"Scan 12\",2,400.250,57,\"yes\",\"PEPTIDE\",\"PEPTIDE\"",
                "1,\"Scan 12\",2,400.250,31,\"no\",\"PEPTLDE\",\"PEPTLDE\"",
                "2,\"Scan 20\",3,612.300,12,\"no\",\"GAK\",\"GAK\"",
            }, rows);
        }
    }
}
