using NUnit.Framework;
using quasanix.purifier_api.Utils;

namespace PurifierApi.Tests
{
    // The protein hit ranges chosen for quantitation: typed in as text, kept in the cache as text,
    // compared when a quantitation can be reused.
    [TestFixture]
    public class PurifierNumberRangesTests
    {
        [Test]
        public void TypedRangeIsReadAndWrittenBackInOrder()
        {
            var ranges = new PurifierNumberRanges(1, 20);
            // Spaces are trimmed, and ";" and "," both separate. Output is sorted and
            // comma-joined: " 7-8; 1-3, 5 " gives "1-3,5,7-8".
            Assert.IsTrue(ranges.SetRange(" 7-8; 1-3, 5 "));
            Assert.AreEqual("1-3,5,7-8", ranges.ToRangeString());
            Assert.IsFalse(ranges.IsAll);
            Assert.IsTrue(ranges.InRange(5));
            Assert.IsFalse(ranges.InRange(4));

            // Text written by ToRangeString reads back to an equal object, as the cache needs.
            var reread = new PurifierNumberRanges(1, 20);
            Assert.IsTrue(reread.SetRange(ranges.ToRangeString()));
            Assert.AreEqual(ranges, reread);
        }

        /// <summary>
        /// These are a non-number, a value below 1, a value above 20 and a reversed range.
        /// </summary>
        [TestCase("3-x")]
        [TestCase("0-2")]
        [TestCase("21")]
        [TestCase("5-3")]
        public void BadTextIsRefusedAndKeepsTheSelection(string text)
        {
            var ranges = new PurifierNumberRanges(1, 20);
            Assert.IsTrue(ranges.SetRange("2-4"));
            // A refused text leaves the earlier selection untouched.
            Assert.IsFalse(ranges.SetRange(text));
            Assert.AreEqual("2-4", ranges.ToRangeString());
        }

        [Test]
        public void NothingChosenMeansAllHits()
        {
            // Nothing chosen means all. So does the full span 1-10 or empty text.
            var ranges = new PurifierNumberRanges(1, 10);
            Assert.IsTrue(ranges.IsAll);
            Assert.IsTrue(ranges.InRange(10));
            Assert.IsTrue(ranges.SetRange("1-10"));
            Assert.IsTrue(ranges.IsAll);
            Assert.IsTrue(ranges.SetRange(string.Empty));
            Assert.IsTrue(ranges.IsAll);
        }

        [Test]
        public void AppendedHitsMergeAndASubsetCanReuseResults()
        {
            var quantified = new PurifierNumberRanges(1, 10);
            // Touching ranges merge: 1-2 and 3-5 give 1-5.
            quantified.AppendRange(1, 2);
            quantified.AppendRange(3, 5);
            quantified.AppendRange(9, 9);
            Assert.AreEqual("1-5,9", quantified.ToDelimitedString(","));
            Assert.IsTrue(quantified.AppendRange("7-8"));
            // 12 is past the maximum of 10, so the whole text is refused. 7-8 then joins 9 to give
            // 7-9.
            Assert.IsFalse(quantified.AppendRange("8-12"));
            Assert.AreEqual("1-5,7-9", quantified.ToRangeString());

            var wanted = new PurifierNumberRanges(1, 10);
            Assert.IsTrue(wanted.SetRange("2-4,9"));
            Assert.IsTrue(wanted.IsSameOrSubsetOf(quantified));
            // 6 was never quantified, so 4-6 cannot reuse the results.
            Assert.IsTrue(wanted.SetRange("4-6"));
            Assert.IsFalse(wanted.IsSameOrSubsetOf(quantified));
        }
    }
}
