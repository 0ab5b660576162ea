using NUnit.Framework;
using quasanix.purifier_api;
using quasanix.purifier_api.Digest;
using quasanix.purifier_api.distillerdata;
using quasanix.purifier_api.Protein;
using quasanix.purifier_api.Utils;

namespace PurifierApi.Tests
{
    // A calculator digest is digested with its own charges, not the project's digest preferences.
    [TestFixture]
    public class EnzymeDigestTests
    {
        [Test]
        public void ACalculatorDigestTogglesItsOwnCharges()
        {
            IProjectManager manager = IProjectManagerFactory.CreateNewProjectManager(new NewProjectDefinition());
            manager.DistillerData.DigestPrefs.Charges = "0110";
            var digest = new DigestT("user digest", "1001", new SearchOptions(), new ProteinT("PEPTIDEK"));

            // As the calculator's charge menu does: check charge 2 on the document's digest, then
            // copy the digest's charges back into the DigestT.
            EnzymeDigest enzymeDigest = new EnzymeDigestUser(digest, manager);
            enzymeDigest.DefaultCharge[2] = true;
            digest.Charge = enzymeDigest.ChargeAsString;

            Assert.AreEqual("1011", digest.Charge);
        }
    }
}
