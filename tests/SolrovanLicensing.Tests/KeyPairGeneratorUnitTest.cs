/*
 * Checks KeyCreator and Verifier together. A password-encrypted private key decrypts back with its
 * product name, and a different password raises WrongPasswordException. A license signed with the
 * decrypted private key verifies against the public key from the same KeyCreator but not against
 * one from a second instance. Each test creates fresh key pairs, so none depends on stored keys.
 */
using NUnit.Framework;

namespace Solrovan.Licensing.Test
{
	[TestFixture]
	public class KeyPairGeneratorUnitTest
	{
		private const string ProductName = "Licensing";
		private const string Password = "123456";
		private const string CompanyName = "ACME Corp.";
		private const string FeaturesText = "SuperFramework";

		[Test]
		public void CreateAndLoadEncryptedPrivateKey()
		{
			var keyCreator = new KeyCreator();
			var privateKey = keyCreator.CreateEncryptedPrivateKey(ProductName, 
				Password);
			string decyrptedProductName;
			keyCreator.LoadAndDecryptPrivateKey(privateKey, Password, out 
				decyrptedProductName);
			Assert.That(decyrptedProductName, Is.EqualTo(ProductName));
		}

		[Test]
		public void CreateAndLoadEncryptedPrivateKeyWithWrongPassword()
		{
			var keyCreator = new KeyCreator();
			var privateKey = keyCreator.CreateEncryptedPrivateKey(ProductName, 
				Password);
			string decyrptedProductName;
			// "123" differs from Password, so the derived key does not match the one used for
			// encryption.
			Assert.Throws<WrongPasswordException>(() => keyCreator.LoadAndDecryptPrivateKey(privateKey, "123", out 
				decyrptedProductName));
		}

		[Test]
		public void CreatePrivateKeyPublicLicenseKeysAndVerify()
		{
			var keyCreator = new KeyCreator();
			var privateKey = keyCreator.CreateEncryptedPrivateKey(ProductName, 
				Password);
			var publicKey = keyCreator.CreatePublicKey(ProductName);

			string loadProductName;
			var key = keyCreator.LoadAndDecryptPrivateKey(privateKey, Password,
				out loadProductName);
			Assert.That(loadProductName, Is.EqualTo(ProductName));

			var licenseKey = keyCreator.CreateLicenseKey(key, ProductName, 
				CompanyName, FeaturesText);
			// The public and private keys come from the same keyCreator, so the signature matches.
			Assert.That(Verifier.VerifyLicenseKey(publicKey, licenseKey), 
				Is.True);
		}

		[Test]
		public void CreateSecondPrivateKeyPublicLicenseKeysAndFailVerify()
		{
			var keyCreator = new KeyCreator();
			var privateKey = keyCreator.CreateEncryptedPrivateKey(ProductName, 
				Password);

			// A second instance holds its own key pair, so its public key is expected not to
			// verify the first instance's signature even though the product names match and the
			// product check passes.
			var keyCreator2 = new KeyCreator();
			var publicKey = keyCreator2.CreatePublicKey(ProductName);

			string loadProductName;
			var key = keyCreator.LoadAndDecryptPrivateKey(privateKey, Password,
				out loadProductName);
			Assert.That(loadProductName, Is.EqualTo(ProductName));

			var licenseKey = keyCreator.CreateLicenseKey(key, ProductName, 
				CompanyName, FeaturesText);
			Assert.That(Verifier.VerifyLicenseKey(publicKey, licenseKey), 
				Is.False);
		}
	}
}
