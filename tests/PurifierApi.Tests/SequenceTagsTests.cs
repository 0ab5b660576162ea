using System.IO;
using System.Linq;
using System.Xml;
using PurifierApiExtensionMethods;
using NUnit.Framework;
using quasanix.purifier_api.sequencetags;

namespace PurifierApi.Tests
{
    // Sequence tags are saved into the project as XML and read back when the project opens.
    [TestFixture]
    public class SequenceTagsTests
    {
        // As the project does it: the tags are written to a file, which is read back.
        private static ms_sequencetags saveAndReload(ms_sequencetags tags)
        {
            // GetTempFileName creates the file. The finally block deletes it even when writing or
            // parsing throws.
            string file = Path.GetTempFileName();
            try
            {
                tags.ToXML().SaveXmlFile(file);
                var reread = new ms_sequencetags();
                using (XmlReader reader = XmlReader.Create(file))
                    reread.ParseXML(reader);
                return reread;
            }
            finally
            {
                File.Delete(file);
            }
        }

        private static ms_sequencetag makeTag(int peakList, double precursor)
        {
            // Only the peak list and precursor mass differ between the tags built here.
            var tag = new ms_sequencetag
            {
                PeakListID = peakList,
                StartPeakID = 4,
                PrecursorCharge = 2,
                PrecursorMass = precursor,
                ErrorTag = true,
                MissedPeak = false,
                ShowComp = true,
                Left = new ms_sequencetag_peaklist { PeakListType = ms_sequencetag_peaklist.SequenceTagPeakListType_e.left },
                Right = new ms_sequencetag_peaklist { PeakListType = ms_sequencetag_peaklist.SequenceTagPeakListType_e.right },
            };
            // As the read-back asserts show, the second argument is MoverZ, the third Nodes and
            // the fourth Virt.
            tag.Left.AddPeak(0, 175.118952, 1, 0);
            tag.Left.AddPeak(1, 288.2030161, 2, 0);
            tag.Right.AddPeak(0, 1022.48631, 1, 1);
            return tag;
        }

        [Test]
        public void SavedTagsReadBackTheSame()
        {
            var tags = new ms_sequencetags();
            tags.AddSequenceTag(makeTag(3, 785.842621));
            tags.AddSequenceTag(makeTag(9, 1020.0000001));

            // The saved XML must carry no "vendor" text.
            StringAssert.DoesNotContain("vendor", tags.ToXML().OuterXml);
            var reread = saveAndReload(tags);

            // Masses are compared exactly, so saving must keep every digit, e.g. 1020.0000001.
            Assert.AreEqual(2, reread.Count);
            var first = reread.First(t => t.PeakListID == 3);
            Assert.AreEqual(785.842621, first.PrecursorMass);
            Assert.AreEqual(2, first.PrecursorCharge);
            Assert.AreEqual(4, first.StartPeakID);
            Assert.IsTrue(first.ErrorTag);
            Assert.IsFalse(first.MissedPeak);
            Assert.IsTrue(first.ShowComp);
            CollectionAssert.AreEqual(new[] { 175.118952, 288.2030161 }, first.Left.Select(p => p.MoverZ).ToArray());
            Assert.AreEqual(new[] { 1, 2 }, first.Left.Select(p => p.Nodes).ToArray());
            Assert.AreEqual(1022.48631, first.Right.Single().MoverZ);
            Assert.AreEqual(1, first.Right.Single().Virt);
            Assert.AreEqual(1020.0000001, reread.First(t => t.PeakListID == 9).PrecursorMass);
        }

        [Test]
        public void TagsSavedWithoutIndentingReadBackAll()
        {
            var tags = new ms_sequencetags();
            tags.AddSequenceTag(makeTag(3, 785.842621));
            tags.AddSequenceTag(makeTag(9, 1020.0000001));
            tags.AddSequenceTag(makeTag(12, 640.5));

            // The document's own text, with no whitespace between the elements.
            var reread = new ms_sequencetags();
            // With no whitespace nodes between elements, every tag and its peak lists must still
            // be read, in the order added: 3, 9, 12.
            reread.ParseXML(tags.ToXML().OuterXml);

            CollectionAssert.AreEqual(new[] { 3, 9, 12 }, reread.Select(t => t.PeakListID).ToArray());
            var second = reread.First(t => t.PeakListID == 9);
            CollectionAssert.AreEqual(new[] { 175.118952, 288.2030161 }, second.Left.Select(p => p.MoverZ).ToArray());
            Assert.AreEqual(1022.48631, second.Right.Single().MoverZ);
        }

        [Test]
        public void DeletedTagsAreNotSaved()
        {
            var tags = new ms_sequencetags();
            var kept = makeTag(1, 500.25);
            var dropped = makeTag(2, 600.5);
            // A tag marked IsDelete is left out of the saved XML.
            dropped.IsDelete = true;
            tags.AddSequenceTag(kept);
            tags.AddSequenceTag(dropped);

            var reread = saveAndReload(tags);
            Assert.AreEqual(1, reread.Count);
            Assert.AreEqual(1, reread[0].PeakListID);

            dropped.IsDelete = false;
            // When the whole collection is marked Delete, ToXML gives null even though no tag is
            // marked.
            tags.Delete = true;
            Assert.IsNull(tags.ToXML());
        }
    }
}
