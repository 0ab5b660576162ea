/*
 * Generates one DSA key pair per instance and hands out its public half as an XML public key and
 * its private half as an XML private key encrypted with a password-derived Rijndael key.
 * LoadAndDecryptPrivateKey reverses that encryption to yield the raw private blob.
 * CreateLicenseKey passes that blob to Signature.Sign and wraps the signature with the license
 * fields via XmlKeyConversions. A public and a private key only match when both come from the same
 * instance, because each constructor call creates its own provider.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Solrovan.Licensing
{
	public class KeyCreator
	{
		private const int AlgorithmTypeDSA = 13;
		private const int KeySize = 1024;
		private readonly CspParameters _cspParameters;
		private readonly DSACryptoServiceProvider _dsa;
		/// <summary>
		/// Fixed 16-byte IV used by both encryption and decryption, matching Rijndael's default
		/// 128-bit block; both sides must use the same bytes or decryption fails.
		/// </summary>
		private readonly byte[] _rijndaelIV;

		public KeyCreator()
		{
			var cspParameters = new CspParameters(AlgorithmTypeDSA);
			cspParameters.KeyNumber = (int) KeyNumber.Signature;
			_cspParameters = cspParameters;
			_dsa = new DSACryptoServiceProvider(KeySize, _cspParameters);
			_rijndaelIV = new byte[]{ 101, 123, 51, 58, 40, 40, 11, 122, 93, 
				210, 100, 0, 130, 117, 87, 192 };
		}

		public string CreateLicenseKey(byte[] privateKey, string productName, 
			string companyName, string featureText)
		{
			var signature = Signature.Sign(privateKey, productName, companyName, 
				featureText);
			return XmlKeyConversions.SaveLicenseKey(productName, companyName, 
				featureText, signature);
		}

		public byte[] LoadAndDecryptPrivateKey(string privateKey, string 
			password, out string productName)
		{
			var encryptedKey = 
				XmlKeyConversions.LoadPrivateKey(privateKey, out productName);

			var rijndael = Rijndael.Create();
			// SHA-256 of the password gives 32 bytes, so Rijndael runs with a 256-bit key;
			// CreateEncryptedPrivateKey derives the key the same way, which makes the two
			// transforms inverse.
			var cryptoTransform = rijndael.CreateDecryptor(
				GetSha256HashForText(password), _rijndaelIV);

			// A wrong key shows up here as a CryptographicException from TransformFinalBlock,
			// which callers see as WrongPasswordException with the original kept as inner
			// exception.
			try
			{
				return cryptoTransform.TransformFinalBlock(encryptedKey, 0, 
					encryptedKey.Length);
			}
			catch (CryptographicException exception)
			{
				throw new WrongPasswordException(
					"Looks like wrong password!", exception);
			}
		}

		public string CreatePublicKey(string productName)
		{
			// false exports only the public parameters, so this blob can verify signatures but not
			// create them.
			var blob = _dsa.ExportCspBlob(false);
			return XmlKeyConversions.SavePublicKey(productName, blob);
		}

		public string CreateEncryptedPrivateKey(string productName, string 
			password)
		{
			var encryptedPrivateKey = CreateEncryptedPrivateKey(password);
			return XmlKeyConversions.SavePrivateKey(productName, 
				encryptedPrivateKey);
		}

		private byte[] CreateEncryptedPrivateKey(string password)
		{
			var privateKey = GeneratePrivateKey();

			var rijndael = Rijndael.Create();
			var cryptoTransform = rijndael.CreateEncryptor(
				GetSha256HashForText(password), _rijndaelIV);

			return cryptoTransform.TransformFinalBlock(privateKey, 0, 
				privateKey.Length);
		}

		private byte[] GeneratePrivateKey()
		{
			// true includes the private parameters, so Signature.Sign can later import this blob
			// and sign with it.
			return _dsa.ExportCspBlob(true);
		}

		private static byte[] GetSha256HashForText(string text)
		{
			var sha256Managed = new SHA256Managed();
			// UTF-16 bytes of the password, so the same text always yields the same key; a null
			// password throws from GetBytes.
			var bytes = Encoding.Unicode.GetBytes(text);
			var hash = sha256Managed.ComputeHash(bytes);
			return hash;
		}
	}
}
