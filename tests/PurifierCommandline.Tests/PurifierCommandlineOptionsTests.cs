/*
 * NUnit tests that build PurifierCommandlineOptions from literal argument arrays and check the
 * parsed properties, the error code and the list of undocumented requests. Each test builds its
 * own options object and only reads it afterwards, so the tests share no state.
 */
using NUnit.Framework;
using quasanix.purifier.console;
using quasanix.purifier_api.errors;

namespace PurifierCommandline.Tests
{
    [TestFixture]
    public class PurifierCommandlineOptionsTests
    {
        [Test]
        public void RovArgument_InAnyCase_IsTheProject_AndKeepsTheLastSwitch()
        {
            // The .ROV path sits between /logfile and its value, yet "run.log" still lands in
            // LogFile, so the project argument does not take the pending switch's value.
            var options = new PurifierCommandlineOptions(new[] { "/logfile", @"C:\data\Sample.ROV", "run.log" });

            Assert.That(options.ProjectFile, Is.EqualTo(@"C:\data\Sample.ROV"));
            Assert.That(options.LogFile, Is.EqualTo("run.log"));
            Assert.That(options.IsValid, Is.True);
        }

        [TestCase("/batch", true)]
        [TestCase("-batch", true)]
        [TestCase("/BATCH", true)]
        [TestCase("--batch", false)]
        public void SwitchPrefix_IsOneSlashOrDash(string argument, bool isBatch)
        {
            // A slash or single dash in any letter case is expected to set IsBatch, while a
            // doubled dash is not.
            Assert.That(new PurifierCommandlineOptions(new[] { argument }).IsBatch, Is.EqualTo(isBatch));
        }

        [Test]
        public void ValueSwitches_AreCaseSensitive_AndAWrongCaseGoesToTheUndocumentedRequests()
        {
            var options = new PurifierCommandlineOptions(new[] { "/LOGFILE", "run.log", "/loglevel", "3" });

            Assert.That(options.LogFile, Is.Null);
            Assert.That(options.LogLevel, Is.EqualTo(3));
            // The wrong-case switch and its value are both listed without the prefix, while
            // "/loglevel" is listed by name and still applied, with its value 3 left out of the
            // list.
            Assert.That(options.RequestedUndocumentedFeatures, Is.EqualTo(new[] { "LOGFILE", "run.log", "loglevel" }));
        }

        [Test]
        public void ValueWithNoSwitch_IsABadParameterPair_AndStopsParsing()
        {
            var options = new PurifierCommandlineOptions(new[] { "stray", "/batch" });

            Assert.That(options.IsValid, Is.False);
            Assert.That(options.ErrorCode, Is.EqualTo((int)ErrorCodes_e.badParameterPair));
            // Parsing stops at the stray value, so the later /batch is never applied.
            Assert.That(options.IsBatch, Is.False);
        }

        [Test]
        public void InformationSwitch_StopsParsing_SoLaterErrorsAreIgnored()
        {
            var options = new PurifierCommandlineOptions(new[] { "/Help", "/task_id", "x" });

            Assert.That(options.IsShowHelp, Is.True);
            // Help ends parsing first, so the non-numeric task id "x" never makes the options
            // invalid.
            Assert.That(options.IsValid, Is.True);
        }

        [TestCase("/task_id", "12x")]
        [TestCase("/denovo", "everything")]
        [TestCase("/denovo_start_scan", "first")]
        public void BadNumberOrRange_IsAnInvalidParameter(string argument, string value)
        {
            var options = new PurifierCommandlineOptions(new[] { "/batch", argument, value });

            Assert.That(options.ErrorCode, Is.EqualTo((int)ErrorCodes_e.invalidParameter));
        }

        [TestCase("1", PurifierCommandlineOptions.DenovoRange_e.Range)]
        [TestCase("Unassigned", PurifierCommandlineOptions.DenovoRange_e.Unassigned)]
        public void DenovoRange_IsReadByNameOrNumber(string value, PurifierCommandlineOptions.DenovoRange_e range)
        {
            // A value of "1" is expected to map to Range, and a member name is also accepted.
            var options = new PurifierCommandlineOptions(new[] { "/batch", "/denovo", value });

            Assert.That(options.IsDenovo, Is.True);
            Assert.That(options.DenovoRange, Is.EqualTo(range));
        }

        [Test]
        public void UndocumentedSwitches_CollectTheirValues_AndTheReportListWinsOverQuantitation()
        {
            var options = new PurifierCommandlineOptions(new[] { "/quantitate", "/getReportList", "/quantreport", "r.py", "4", "/fdr", "0.01" });

            Assert.That(options.IsGetReportList, Is.True);
            // /quantitate comes first, but the report list request is expected to clear it.
            Assert.That(options.IsQuantitate, Is.False);
            // "r.py" is left out of this list, while the action value 4 and the fdr pair are
            // recorded as well as applied.
            Assert.That(options.RequestedUndocumentedFeatures, Is.EqualTo(new[] { "quantreport", "4", "fdr", "0.01" }));
            Assert.That(options.QuantitationReport, Is.EqualTo("r.py"));
            Assert.That(options.QuantitationReportActionOptions, Is.EqualTo(4u));
        }
    }
}
