/*
 * Converts keys and licenses to and from small indented XML documents. Public and private keys
 * share one layout, a root element holding product_name and key_data, which SaveKey writes and
 * LoadKey reads. Licenses use a license_key root with company_name, product_name, features and
 * key_data. Binary data is stored as Base64 split into indented lines, which
 * Convert.FromBase64String accepts on reading because it ignores whitespace. Each public Load
 * method wraps any failure in its own format exception.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Solrovan.Licensing
{
	public static class XmlKeyConversions
	{
		private const string CompanyNameElement = "company_name";
		private const string CrLf = "\r\n";
		private const string FeaturesElement = "features";
		private const string KeyDataElement = "key_data";
		private const string LicenseKeyElement = "license_key";
		private const string PrivateKeyElement = "private_key";
		private const string ProductNameElement = "product_name";
		private const string PublicKeyElement = "public_key";
		private const string Slash = "/";
		/// <summary>
		/// Spaces per nesting level: key_data lines get twice this many, and the closing key_data
		/// tag gets it once, matching the writer's indentation of depth-one elements.
		/// </summary>
		private const int XmlIndentation = 4;

		public static byte[] LoadPublicKey(string publicKey, out string 
			productName)
		{
			try
			{
				// Any failure, such as invalid XML, a missing element whose null node makes
				// InnerText throw, or bad Base64, becomes PublicKeyFormatException.
				return LoadKey(publicKey, PublicKeyElement, out productName);
			}
			catch (Exception exception)
			{
				throw new PublicKeyFormatException(
					"Public key can't be parsed!", exception);
			}
		}
		
		public static string SavePublicKey(string productName, byte[] key)
		{
			return SaveKey(PublicKeyElement, productName, key);
		}

		public static byte[] LoadPrivateKey(string privateKey, out string 
			productName)
		{
			try
			{
				return LoadKey(privateKey, PrivateKeyElement, out productName);
			}
			catch (Exception exception)
			{
				throw new PrivateKeyFormatException(
					"Private key can't be parsed!", exception);
			}
		}

		public static string SavePrivateKey(string productName, byte[] key)
		{
			return SaveKey(PrivateKeyElement, productName, key);
		}

		public static byte[] LoadLicenseKey(string licenseKey, out string 
			companyName, out string productName, out string features)
		{
			try
			{
				var xmlDocument = LoadXmlDocumentForString(licenseKey);

				// Each SelectSingleNode result is dereferenced directly, so a missing element
				// throws NullReferenceException, which the catch below turns into
				// LicenseKeyFormatException.
				companyName = xmlDocument.SelectSingleNode(Slash + 
					LicenseKeyElement + Slash + CompanyNameElement).InnerText;
				productName = xmlDocument.SelectSingleNode(Slash + 
					LicenseKeyElement + Slash + ProductNameElement).InnerText;
				features = xmlDocument.SelectSingleNode(Slash + 
					LicenseKeyElement + Slash + FeaturesElement).InnerText;
				var rawData = xmlDocument.SelectSingleNode(Slash + 
					LicenseKeyElement + Slash + KeyDataElement).InnerText;
				// For a license, key_data holds the DSA signature rather than a key.
				return Convert.FromBase64String(rawData);
			}
			catch (Exception exception)
			{
				throw new LicenseKeyFormatException(
					"License key can't be parsed!", exception);
			}
		}

		public static string SaveLicenseKey(string productName, string 
			companyName, string featureText, byte[] signature)
		{
			using (var memoryStream = new MemoryStream())
			{
				using (var xmlTextWriter = new XmlTextWriter(memoryStream, 
					Encoding.UTF8))
				{
					xmlTextWriter.Formatting = Formatting.Indented;
					xmlTextWriter.Indentation = XmlIndentation;

					// Emits the XML declaration carrying the writer's encoding.
					xmlTextWriter.WriteStartDocument();
					{
						xmlTextWriter.WriteStartElement(LicenseKeyElement);
						{
							xmlTextWriter.WriteStartElement(CompanyNameElement);
							// WriteString escapes markup characters such as < and &, so any text
							// round-trips through the InnerText reads in LoadLicenseKey.
							xmlTextWriter.WriteString(companyName);
							xmlTextWriter.WriteEndElement();

							xmlTextWriter.WriteStartElement(ProductNameElement);
							xmlTextWriter.WriteString(productName);
							xmlTextWriter.WriteEndElement();

							xmlTextWriter.WriteStartElement(FeaturesElement);
							xmlTextWriter.WriteString(featureText);
							xmlTextWriter.WriteEndElement();

							xmlTextWriter.WriteStartElement(KeyDataElement);
							// WriteRaw skips escaping, which Base64 text does not need. The
							// leading CRLF starts the data on its own line, and InsertLineBreaks
							// keeps each line to 76 characters, each then indented by eight
							// spaces.
							xmlTextWriter.WriteRaw(CrLf + IndentText(
								Convert.ToBase64String(signature, 0, 
								signature.Length, Base64FormattingOptions
								.InsertLineBreaks), XmlIndentation * 2));
							// IndentText ends with a newline, so these four spaces put the closing
							// tag at the depth of its opening tag. Example: a 40-byte value gives
							// one 56-character Base64 line between the CRLF and these spaces.
							xmlTextWriter.WriteWhitespace(string.Empty
								.PadLeft(XmlIndentation));					
							xmlTextWriter.WriteEndElement();
						}
						xmlTextWriter.WriteEndElement();
					}
					xmlTextWriter.WriteEndDocument();
				}

				// The writer's using block has closed, so its buffered output is flushed to the
				// stream before ToArray reads it; the string includes the declaration and can go
				// straight back into LoadXmlDocumentForString.
				return Encoding.UTF8.GetString(memoryStream.ToArray());
			}
		}

		private static byte[] LoadKey(string key, string rootElement, 
			out string productName)
		{
			var xmlDocument = LoadXmlDocumentForString(key);

			// rootElement makes the path /public_key/... or /private_key/..., so a document of the
			// other kind gives a null node and throws.
			productName = xmlDocument.SelectSingleNode(Slash + rootElement + 
				Slash + ProductNameElement).InnerText;
			var rawData = xmlDocument.SelectSingleNode(Slash + rootElement + 
				Slash + KeyDataElement).InnerText;
			return Convert.FromBase64String(rawData);
		}

		private static string SaveKey(string rootElement, string productName, 
			byte[] key)
		{
			using (var memoryStream = new MemoryStream())
			{
				using (var xmlTextWriter = new XmlTextWriter(memoryStream, 
					Encoding.UTF8))
				{
					xmlTextWriter.Formatting = Formatting.Indented;
					xmlTextWriter.Indentation = XmlIndentation;

					xmlTextWriter.WriteStartDocument();
					{
						xmlTextWriter.WriteStartElement(rootElement);
						{
							xmlTextWriter.WriteStartElement(ProductNameElement);
							xmlTextWriter.WriteString(productName);
							xmlTextWriter.WriteEndElement();

							xmlTextWriter.WriteStartElement(KeyDataElement);
							xmlTextWriter.WriteRaw(CrLf + IndentText(
								Convert.ToBase64String(key, 0, key.Length, 
								Base64FormattingOptions.InsertLineBreaks), 
								XmlIndentation * 2));
							xmlTextWriter.WriteWhitespace(string.Empty
								.PadLeft(XmlIndentation));					
							xmlTextWriter.WriteEndElement();
						}
						xmlTextWriter.WriteEndElement();
					}
					xmlTextWriter.WriteEndDocument();
				}

				return Encoding.UTF8.GetString(memoryStream.ToArray());
			}
		}

		private static XmlDocument LoadXmlDocumentForString(string text)
		{
			var xmlDocument = new XmlDocument();
			// The text is encoded as UTF-8 bytes, the same encoding the Save methods use to
			// produce their strings.
			using (var memoryStream = new MemoryStream(
				Encoding.UTF8.GetBytes(text)))
			{
				xmlDocument.Load(memoryStream);
			}
			return xmlDocument;
		}

		private static string IndentText(string text, int count)
		{
			var stringBuilder = new StringBuilder();
			using (var stringReader = new StringReader(text))
			{
				string line;
				while ((line = stringReader.ReadLine()) != null)
				{
					// PadLeft to Length + count adds exactly count leading spaces, and AppendLine
					// ends every line, the last one included, with Environment.NewLine; empty text
					// yields an empty string.
					stringBuilder.AppendLine(line.PadLeft(line.Length + count));
				}
			}
			return stringBuilder.ToString();
		}
	}
}
