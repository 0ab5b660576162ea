/*
 * Exception that XmlKeyConversions.LoadLicenseKey throws when a license key document cannot be
 * parsed, wrapping the original failure as inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace Solrovan.Licensing
{
	[Serializable]
	public class LicenseKeyFormatException : Exception
	{
		public LicenseKeyFormatException()
		{
		}

		public LicenseKeyFormatException(string message) : base(message)
		{
		}

		public LicenseKeyFormatException(string message, Exception inner) : 
			base(message, inner)
		{
		}

		/// <summary>
		/// Lets the runtime rebuild the exception from serialized data, as a [Serializable]
		/// exception needs.
		/// </summary>
		protected LicenseKeyFormatException(SerializationInfo info, 
			StreamingContext context) : base(info, context)
		{
		}
	}
}
