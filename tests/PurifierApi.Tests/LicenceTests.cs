/*
 * Checks behaviour when no licence is granted. Every toolbox flag is false and viewer mode is on.
 * CheckLicence returns false, reports viewer mode without an invalid combination, and gives a
 * message naming both resource strings. SaveAs fails with ERR_CORE_NOT_LICENSED before any file is
 * written.
 */
using System.IO;
using NUnit.Framework;
using quasanix.purifier_api;
using quasanix.purifier_api.errors;
using quasanix.purifier_api.internalclasses;
using quasanix.purifier_api.Utils;

namespace PurifierApi.Tests
{
    // The licence flags gate what the program may do. With no licence (the stand-in licence
    // always refuses) the program runs as a viewer: no licensed feature and no saving.
    [TestFixture]
    public class LicenceTests
    {
        [Test]
        public void NoLicenceMeansViewerModeWithoutFeatures()
        {
            Assert.IsFalse(PurifierApiEnvironment.IsCoreGUI);
            Assert.IsFalse(PurifierApiEnvironment.IsSearchToolbox);
            Assert.IsFalse(PurifierApiEnvironment.IsQuantitationToolbox);
            Assert.IsFalse(PurifierApiEnvironment.IsDaemonToolbox);
            Assert.IsTrue(PurifierApiEnvironment.IsViewerMode);

            string message;
            bool viewer, invalidCombination;
            // The result comes back as false, with the details in the out parameters.
            Assert.IsFalse(PurifierApiEnvironment.CheckLicence(out message, out viewer, out invalidCombination));
            Assert.IsTrue(viewer);
            Assert.IsFalse(invalidCombination);
            StringAssert.Contains(quasanix.purifier_api.resources.PurifierRes.IDS_LICENCE_VIEWER_MODE, message);
            StringAssert.Contains(quasanix.purifier_api.resources.PurifierRes.IDS_MUSTBEREGISTERED, message);
        }

        [Test]
        public void SavingIsRefusedWithTheCoreNotLicensedError()
        {
            IProjectManager manager = IProjectManagerFactory.CreateNewProjectManager(new NewProjectDefinition());
            // A random name under the temp path means no file can already be there, so the later
            // File.Exists check only tests this save.
            string target = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".rov");

            Assert.IsFalse(manager.SaveAs(target));
            // The manager is cast to ErrorHandler to read the numeric last error.
            Assert.AreEqual((int)ErrorCodes_e.ERR_CORE_NOT_LICENSED, ((ErrorHandler)manager).getLastError());
            Assert.IsFalse(File.Exists(target));
        }
    }
}
