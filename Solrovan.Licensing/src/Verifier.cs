/*
 * Reads license fields and checks license keys against a public key, with all parsing done by
 * XmlKeyConversions. FindLicenseKey picks a key for the public key's product from LicenseKeys.Keys
 * or, when that is null, from the first loaded assembly carrying LicenseKeysAttribute.
 * VerifyLicenseKey compares product names first and only then checks the DSA signature with
 * Signature.Verify.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;

namespace Solrovan.Licensing
{
	public static class Verifier
	{
		/// <summary>
		/// Returns the company name, while product name and feature text come back through out
		/// parameters; malformed input throws LicenseKeyFormatException.
		/// </summary>
		public static string GetLicenseKeyProperties(string licenseKey,
			out string productName, out string featureText)
		{
			string companyName;
			XmlKeyConversions.LoadLicenseKey(licenseKey, out companyName, 
				out productName, out featureText);
			return companyName;
		}

		public static string FindLicenseKey(string publicKey)
		{
			string productName;
			// Only the product name is used and the blob is discarded, but a malformed public key
			// still throws PublicKeyFormatException.
			XmlKeyConversions.LoadPublicKey(publicKey, out productName);

			var keys = LicenseKeys.Keys ?? FindLicenseKeys();

			if (keys == null)
			{
				return null;
			}

			foreach (var key in keys)
			{
				string companyName;
				string loadProductName;
				string featureText;
				// A malformed entry throws LicenseKeyFormatException and ends the search instead
				// of being skipped.
				XmlKeyConversions.LoadLicenseKey(key, out companyName, 
					out loadProductName, out featureText);
				// The first match in array order wins; if nothing matches, the method returns
				// null.
				if (loadProductName == productName)
				{
					return key;
				}
			}

			return null;
		}

		public static bool VerifyLicenseKey(string publicKey, 
			string licenseKey)
		{
			string companyName;
			string productName;
			string featureText;
			var signature = XmlKeyConversions.LoadLicenseKey(licenseKey, out companyName, 
				out productName, out featureText);
			string keyProductName;
			var publicKeyBlob = 
				XmlKeyConversions.LoadPublicKey(publicKey, out keyProductName);

			// A product mismatch returns false without the signature being checked.
			if (productName != keyProductName)
			{
				return false;
			}

			return Signature.Verify(publicKeyBlob, productName, companyName, 
				featureText, signature);
		}

		private static LicenseKeysAttribute FindAttribute()
		{
			var assemblies = AppDomain.CurrentDomain.GetAssemblies();
			foreach (var assembly in assemblies)
			{
				// Assemblies are checked in the order GetAssemblies returns them, and the first
				// one carrying the attribute wins.
				var licenseKeysAttribute = assembly.GetCustomAttributes(typeof
					(LicenseKeysAttribute), false).Cast<LicenseKeysAttribute>
						().FirstOrDefault();
				if (licenseKeysAttribute != null)
				{
					return licenseKeysAttribute;
				}
			}

			return null;
		}

		private static string[] FindLicenseKeys()
		{
			var attribute = FindAttribute();
			if (attribute == null)
			{
				return null;
			}

			return attribute.Keys;
		}
	}
}
