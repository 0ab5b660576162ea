/*
 * Signs and verifies a license by reducing product name, company name and feature text to one
 * 20-byte value, which is then handed to a DSA formatter or deformatter. That value is the XOR of
 * the SHA-1 hashes of each string's UTF-16 bytes. Sign needs a private CSP blob and Verify a
 * public one. Both build the hash through the same method, so any change there must apply to both
 * sides or every existing signature stops verifying.
 */
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Text;

namespace Solrovan.Licensing
{
    public static class Signature
    {
        /// <summary>
        /// The formatter and deformatter expect a hash of this algorithm's 20-byte length, which is
        /// exactly what GetLicenseSha1Hash produces.
        /// </summary>
        private const string HashAlgorithm = "SHA1";

        public static bool Verify(byte[] publicKey, string productName, 
            string companyName, string featureText, byte[] signature)
        {
			var licenseHash = GetLicenseSha1Hash(productName, companyName,
                featureText);

			var dsa = new DSACryptoServiceProvider();
            dsa.ImportCspBlob(publicKey);
            var deformatter = new DSASignatureDeformatter(dsa);
            deformatter.SetHashAlgorithm(HashAlgorithm);
            return deformatter.VerifySignature(licenseHash, signature);
        }

        public static byte[] Sign(byte[] privateKey, string productName, 
            string companyName, string featureText)
        {
			var licenseHash = GetLicenseSha1Hash(productName, companyName,
                featureText);

			var dsa = new DSACryptoServiceProvider();
            dsa.ImportCspBlob(privateKey);
            var formatter = new DSASignatureFormatter(dsa);
            formatter.SetHashAlgorithm(HashAlgorithm);
            return formatter.CreateSignature(licenseHash);
        }

        private static byte[] GetLicenseSha1Hash(string productName, 
            string companyName, string featureText)
        {
            // Example: if the product hash starts with 0x0F and the company hash with 0xF0, the
            // combined first byte is 0xFF, which is then XORed with the first byte of the feature
            // hash.
            var hash = GetSha1HashForText(productName);
            hash = CalculateSha1HashAndXor(hash, companyName);
            hash = CalculateSha1HashAndXor(hash, featureText);
            return hash;
        }

        private static byte[] CalculateSha1HashAndXor(byte[] baseHash, 
            string text)
        {
            // Both arrays hold 20-byte SHA-1 outputs, and Xor requires equal lengths; it changes
            // baseHashBitArray in place and returns it.
            var baseHashBitArray = new BitArray(baseHash);
            var textHashArray = new BitArray(GetSha1HashForText(text));
            var computedHashBitArray = baseHashBitArray.Xor(textHashArray);
            var result = new byte[baseHash.Length];
            computedHashBitArray.CopyTo(result, 0);
            return result;
        }

        private static byte[] GetSha1HashForText(string text)
        {
            var sha1Managed = new SHA1Managed();
            // A null string throws here, so every license field must be non-null.
            var bytes = Encoding.Unicode.GetBytes(text);
            var hash = sha1Managed.ComputeHash(bytes);
            return hash;
        }
    }
}
