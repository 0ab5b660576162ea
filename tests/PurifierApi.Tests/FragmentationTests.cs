using System.IO;
using System.Linq;
using NUnit.Framework;
using quasanix.msparser;
using quasanix.purifier_api;
using quasanix.purifier_api.config;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.Fragment;
using quasanix.purifier_api.Utils;

namespace PurifierApi.Tests
{
    // The calculator's Fragment Peptide: a peptide entered in the calculator is fragmented into the
    // ion series it asks for, at the charge chosen for each terminus.
    [TestFixture]
    public class FragmentationTests : TempDirectoryFixture
    {
        [Test]
        public void FragmentPeptideGivesTheBAndYIonsOfThePeptide()
        {
            var manager = (ProjectManager)IProjectManagerFactory.CreateNewProjectManager(new NewProjectDefinition { XmlSchemaPath = dir_ });
            StandInProject.BlankConfigFiles(manager);
            // The calculator's entry as its dialog fills it in: PEPTIDE with the b and y series; the
            // fragmentation table asks for each series singly and doubly charged.
            var entry = new FragmentT { SearchOptions = new SearchOptions(), MMLayout = new MassMarkLayout(), Peptide = new PeptideT(sequence: "PEPTIDE") };
            entry.SearchOptions.IonsSeries.AddRange(new[] { (int)ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_B_SERIES, (int)ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_Y_SERIES });

            using (var fragmentation = new MSMSFragmentation(entry, manager.DistillerData))
            {
                // b(n): the first n residues + a proton; y(n): the last n residues + water + a proton;
                // doubly charged, (M + 2 protons) / 2.
                Assert.That(masses(fragmentation.CalculateOneSeries((int)ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_B_SERIES, 1)),
                    Is.EqualTo(new[] { 98.0600, 227.1026, 324.1554, 425.2031, 538.2871, 653.3141 }).Within(0.0005));
                Assert.That(masses(fragmentation.CalculateOneSeries((int)ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_Y_SERIES, 1)),
                    Is.EqualTo(new[] { 148.0604, 263.0874, 376.1714, 477.2191, 574.2719, 703.3145 }).Within(0.0005));
                Assert.That(masses(fragmentation.CalculateOneSeries((int)ms_fragmentationrules.FRAG_SERIES_TYPE.FRAG_Y_SERIES, 2)),
                    Is.EqualTo(new[] { 74.5339, 132.0473, 188.5894, 239.1132, 287.6396, 352.1609 }).Within(0.0005));
                Assert.That(fragmentation.IsValid, Is.True);
            }
        }

        // The m/z of each fragment, by column (ion number).
        private static double[] masses(ms_fragmentvector fragments)
        {
            return Enumerable.Range(0, fragments.getNumberOfFragments()).Select(i => fragments.getFragmentByNumber((uint)i))
                .OrderBy(f => f.getColumn()).Select(f => f.getMass()).ToArray();
        }
    }
}
