/*
 * Checks the ErrorCodes_e extension methods and ErrorHandler. GetErrorString builds a code's
 * message with its substitutions, and ToErrorTuple pairs the numeric code with that message.
 * GenerateException and ToPurifierException turn failures into exceptions that carry a code, and
 * GetSeverity reads a code's level. ErrorHandler collects added errors in order, and only some
 * codes clear its validity. Each test makes its own handler, so no error state passes between
 * them.
 */
using System;
using System.Runtime.InteropServices;
using NUnit.Framework;
using quasanix.msparser;
using quasanix.purifier_api.errors;

namespace PurifierApi.Tests
{
    // Every failure the API reports goes through an ErrorCodes_e code: its message comes from
    // the ErrorMessages resource of the same name and its severity from ErrorSeverities_e.
    [TestFixture]
    public class ErrorCodesTests
    {
        [Test]
        public void CodeGivesItsMessageWithTheSubstitutions()
        {
            string message = ErrorCodes_e.ERR_FILE_MISSING.GetErrorString(@"c:\data\run1.raw");
            StringAssert.Contains(@"c:\data\run1.raw", message);
            // The message differs from the code's name, so a resource message was found for this
            // code.
            Assert.AreNotEqual("ERR_FILE_MISSING", message);
            // A code without a message keeps its substitutions after its name.
            Assert.AreEqual("PURIFIERMANAGER_GENERAL_FAILURE disk full, 5", ErrorCodes_e.PURIFIERMANAGER_GENERAL_FAILURE.GetErrorString("disk full", 5));

            // Item1 is the code's integer value; Item2 is its message with both substitutions, 7
            // and 3, in it.
            var tuple = ErrorCodes_e.ERR_INVALID_PEAKLIST_INDEX.ToErrorTuple(7, 3);
            Assert.AreEqual((int)ErrorCodes_e.ERR_INVALID_PEAKLIST_INDEX, tuple.Item1);
            StringAssert.Contains("7", tuple.Item2);
            StringAssert.Contains("3", tuple.Item2);
        }

        [Test]
        public void GeneratedExceptionCarriesTheCode()
        {
            PurifierApiInternalException e = ErrorCodes_e.ERR_MODIFICATION_MISSING.GenerateException("Oxidation (M)");
            Assert.AreEqual(ErrorCodes_e.ERR_MODIFICATION_MISSING, e.ErrorCode);
            StringAssert.Contains("Oxidation (M)", e.Message);

            // An exception that already is a Purifier exception comes back as the same instance
            // rather than being wrapped again.
            Assert.AreSame(e, ((Exception)e).ToPurifierException());
            // The hex literal is above int.MaxValue, so it needs unchecked to wrap into a negative
            // HRESULT for the COMException constructor.
            Assert.AreEqual(ErrorCodes_e.ERR_COM_EXCEPTION, new COMException("engine", unchecked((int)0x80040236)).ToPurifierException().ErrorCode);
            // Any other exception becomes ERR_UNKNOWN, keeping the original message and the type's
            // full name.
            var wrapped = new InvalidOperationException("boom").ToPurifierException();
            Assert.AreEqual(ErrorCodes_e.ERR_UNKNOWN, wrapped.ErrorCode);
            Assert.AreEqual("boom", wrapped.InnerExceptionMessage);
            Assert.AreEqual(typeof(InvalidOperationException).FullName, wrapped.InnerExceptionType);
        }

        [Test]
        public void SeverityComesFromTheSeverityTable()
        {
            // The levels are compared as raw Level_e values: 1 for the licence error, 2 for the
            // missing file and 16 for the log code.
            Assert.AreEqual((ms_loggingmonitor.Level_e)1, ErrorCodes_e.ERR_CORE_NOT_LICENSED.GetSeverity());
            Assert.AreEqual((ms_loggingmonitor.Level_e)2, ErrorCodes_e.ERR_RST_FILE_MISSING.GetSeverity());
            Assert.AreEqual((ms_loggingmonitor.Level_e)16, ErrorCodes_e.LOG_XIC_ONE_SCAN.GetSeverity());
        }

        [Test]
        public void OnlyAFatalErrorMakesTheHandlerInvalid()
        {
            ErrorHandler handler = ErrorHandlerHelper.CreateErrorHandler();
            // A level-2 error is recorded as the last error but leaves the handler valid.
            handler.addError(ErrorCodes_e.ERR_RST_FILE_MISSING);
            Assert.IsTrue(handler.isValid());
            Assert.AreEqual((int)ErrorCodes_e.ERR_RST_FILE_MISSING, handler.getLastError());

            // The level-1 error does make it invalid; getErrorNumber(1) gives the first error
            // added, so numbering starts at 1.
            handler.addError(ErrorCodes_e.ERR_CORE_NOT_LICENSED);
            Assert.IsFalse(handler.isValid());
            Assert.AreEqual(2, handler.getNumberOfErrors());
            Assert.AreEqual((int)ErrorCodes_e.ERR_RST_FILE_MISSING, handler.getErrorNumber(1));
            Assert.AreEqual(ErrorCodes_e.ERR_CORE_NOT_LICENSED.GetErrorString(), handler.getLastErrorString());

            // Clearing restores validity, and an empty handler reports 0 as its last error.
            handler.clearAllErrors();
            Assert.IsTrue(handler.isValid());
            Assert.AreEqual(0, handler.getLastError());
        }

        [Test]
        public void CombineRepeatsKeepsOneOfTheSameMessage()
        {
            ErrorHandler handler = ErrorHandlerHelper.CreateErrorHandler();
            // With repeats combined, the same code with the same substitution counts once, while a
            // different substitution counts as a new error.
            handler.setCombineRepeats(true);
            handler.addError(ErrorCodes_e.ERR_FILE_MISSING, "a.raw");
            handler.addError(ErrorCodes_e.ERR_FILE_MISSING, "a.raw");
            Assert.AreEqual(1, handler.getNumberOfErrors());
            handler.addError(ErrorCodes_e.ERR_FILE_MISSING, "b.raw");
            Assert.AreEqual(2, handler.getNumberOfErrors());

            // Switching combining off lets the repeated "b.raw" be added as a third entry; the
            // earlier entries stay.
            handler.setCombineRepeats(false);
            handler.addError(ErrorCodes_e.ERR_FILE_MISSING, "b.raw");
            Assert.AreEqual(3, handler.getNumberOfErrors());
        }
    }
}
