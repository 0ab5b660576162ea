using System.IO;
using System.Linq;
using mdroapi;
using NUnit.Framework;
using PurifierApiExtensionMethods;
using quasanix.denovo;
using quasanix.purifier_api;
using quasanix.purifier_api.config;
using quasanix.purifier_api.denovo;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.Utils;

namespace PurifierApi.Tests
{
    // The batch jobs /denovo and /denovoout on a project in the raw-data engine stand-in's format,
    // opened as the command-line program opens it: the peak lists are sequenced de novo, and the
    // solutions the project holds are exported as CSV, one row each with its peak list's number
    // and title, after a header block of the search parameters.
    [TestFixture]
    public class DenovoExportTests : TempDirectoryFixture
    {
        // Two MS/MS peak lists, in the form the stand-in's peak-list file holds them.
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

        // Monoisotopic residue masses.
        private const double S = 87.03203, E = 129.04259, F = 147.06841, W = 186.07931;

        private string write(string name, string content)
        {
            string path = Path.Combine(dir_, name);
            File.WriteAllText(path, content);
            return path;
        }

        // The project opened as the command-line program opens it, with its peak lists.
        private ProjectManager open(string rov, string peakLists)
        {
            // The results are read with the schema directory the manager is given.
            write("distiller_denovo_result_1.xsd", "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" />");
            var manager = (ProjectManager)IProjectManagerFactory.OpenProjectFile(rov, dir_, true);
            Assert.IsTrue(manager.IsValid, manager.getLastErrorString());
            // The default de novo parameters name no modifications, so only the residue letters are needed.
            StandInProject.BlankConfigFiles(manager);
            // The stand-in reads no raw data, so the project names no data file: its peak lists
            // are read from the stand-in's peak-list file, as for a project being made.
            var project = (Project)manager.GetProject(1);
            project.PeakLists = new PeakLists(project, null, write("run1.pkl", peakLists));
            return manager;
        }

        private string[] exportRows(ProjectManager manager)
        {
            string csvFile = Path.Combine(dir_, "denovo.csv");
            Assert.IsTrue(manager.ExportDeNovoCSV(csvFile), manager.getLastErrorString());
            string[] lines = File.ReadAllLines(csvFile);
            CollectionAssert.Contains(lines, "Enzyme,\"Trypsin/P\"");
            return lines.SkipWhile(l => !l.StartsWith("PeakListIndex,")).ToArray();
        }

        /// <summary>Peak list 1: precursor 700, 2+, a noise peak then the S, E, F, W ladder from 300.15.</summary>
        private static readonly string LadderList = "LIST\t2\tScan 7\nPRECURSOR\t700\t2\n" + string.Join("",
            new[] { 250.0, 300.15, 300.15 + S, 300.15 + S + E, 300.15 + S + E + F, 300.15 + S + E + F + W }
                .Select(mz => "PEAK\t" + mz.ToString(System.Globalization.CultureInfo.InvariantCulture) + "\t100\t1\t0\n"));

        /// <summary>Sequences the project's peak list 1 with an engine set to a 0.02 Da ion tolerance.</summary>
        private static void sequenceFirstPeakList(Project project)
        {
            var engine = new DenovoEngine();
            Assert.IsTrue(engine.setSearchParams(0, 1.0, TOL_UNITS.Da, 0.02, TOL_UNITS.Da,
                "", "", "", "", "", ENZYME_APPLY_TYPE.ENZYME_APPLY_NONE, 0), engine.getLastErrorString());
            project.PeakLists.LoadPeaklists();
            var peakList = project.PeakLists[1];
            DenovoQuery query = null;
            peakList.PrepareDenovoQuery(engine, ref query);
            engine.putQuery(query);
            Assert.IsTrue(project.DenovoSearch.AddNewSolutions(engine, query, peakList.Index, query.getMoverZ()));
        }

        [Test]
        public void Denovo_SequencesEachPeakListOfTheProject()
        {
            var manager = open(StandInProject.Make(Path.Combine(dir_, "run.rov")), LadderList);
            var project = (Project)manager.GetProject(1);

            // /denovo checks the search licence, and sets up its engines from the server's
            // configuration after the engine's own licence handshake; both refuse here, so this
            // begins behind them, with an engine set to a 0.02 Da ion tolerance, where the step
            // fills a query from the peak list and keeps the engine's solutions in the project.
            project.DenovoSearch = new DeNovoSearch(project);
            sequenceFirstPeakList(project);

            // The ladder S, E, F, W between peaks 2 and 6 is found; peak 1 is noise.
            Assert.That(exportRows(manager), Has.Member("1,\"Scan 7\",2,700.000,80,\"no\",\"SEFW\",\"SEFW\""));
        }

        [Test]
        public void Denovo_SolutionsForAnotherPrecursorOfAPeakListAreAddedAsTheirOwnSet()
        {
            // Peak list 1 already holds a set for precursor 400.25; the engine now sequences its
            // precursor at 700.
            string rov = StandInProject.Make(Path.Combine(dir_, "run.rov"),
                (mdroProjectStm_e.mdroProjectStmRover, 1, string.Format(ResultsXml, DistillerNamespaces.DENOVO_XMLNS)));
            var manager = open(rov, LadderList +
                "LIST\t2\tScan 20\nPRECURSOR\t612.3\t2,3\nPEAK\t200.1\t5\t1\t0\n");
            var project = (Project)manager.GetProject(1);
            Assert.IsNotNull(project.DenovoSearch.DeNovoResults);
            sequenceFirstPeakList(project);

            string[] rows = exportRows(manager);
            Assert.That(rows, Has.Member("1,\"Scan 7\",2,700.000,80,\"no\",\"SEFW\",\"SEFW\""));
            Assert.That(rows, Has.Member("1,\"Scan 7\",2,400.250,57,\"yes\",\"PEPTIDE\",\"PEPTIDE\""));
        }

        [Test]
        public void Denovo_SettingTheSolutionsOfAPrecursorKeepsAnotherPrecursorsSet()
        {
            // Peak list 1 (precursor 400.5) holds a set for precursor 400.25 only.
            string rov = StandInProject.Make(Path.Combine(dir_, "run.rov"),
                (mdroProjectStm_e.mdroProjectStmRover, 1, string.Format(ResultsXml, DistillerNamespaces.DENOVO_XMLNS)));
            var manager = open(rov, PeakListsText);
            var project = (Project)manager.GetProject(1);
            project.PeakLists.LoadPeaklists();

            project.DenovoSearch.DeNovoResults.SetSolutionsForPeakList(project.PeakLists[1], new[] { new ms_denovo_solutions(1, 400.5) });

            Assert.That(exportRows(manager), Has.Member("1,\"Scan 12\",2,400.250,57,\"yes\",\"PEPTIDE\",\"PEPTIDE\""));
        }

        [Test]
        public void Denovo_TolerancesOfTheProjectsPreferencesReadBack()
        {
            // The project keeps its de novo tolerances in its preferences, as Base64 numbers.
            var saved = new DenovoTagPreferences();
            saved.Parameters.Tol = 0.5;
            saved.Parameters.Itol = 0.02;
            var doc = new System.Xml.XmlDocument();
            saved.ToXML(doc);

            var read = new DenovoTagPreferences();
            read.ParseXML(doc.OuterXml);
            Assert.AreEqual(0.5, read.Parameters.Tol);
            Assert.AreEqual(0.02, read.Parameters.Itol);
        }

        [Test]
        public void DenovoOut_EachStoredSolutionIsARowOfItsPeakList()
        {
            // The project holds its de novo results in the stream the project data names for them.
            string rov = StandInProject.Make(Path.Combine(dir_, "run.rov"),
                (mdroProjectStm_e.mdroProjectStmRover, 1, string.Format(ResultsXml, DistillerNamespaces.DENOVO_XMLNS)));
            var manager = open(rov, PeakListsText);

            CollectionAssert.AreEqual(new[]
            {
                "PeakListIndex,PeakListTitle,Charge,ObsMOverZ,Score,EnzymeSpecific,Sequence,FullSequence",
                "1,\"Scan 12\",2,400.250,57,\"yes\",\"PEPTIDE\",\"PEPTIDE\"",
                "1,\"Scan 12\",2,400.250,31,\"no\",\"PEPTLDE\",\"PEPTLDE\"",
                "2,\"Scan 20\",3,612.300,12,\"no\",\"GAK\",\"GAK\"",
            }, exportRows(manager));
        }
    }
}
