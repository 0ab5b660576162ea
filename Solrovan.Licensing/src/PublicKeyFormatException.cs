/*
 * Exception that XmlKeyConversions.LoadPublicKey throws when a public key document cannot be
 * parsed, wrapping the original failure as inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace Solrovan.Licensing
{
	[Serializable]
	public class PublicKeyFormatException : Exception
	{
		public PublicKeyFormatException()
		{
		}

		public PublicKeyFormatException(string message) : base(message)
		{
		}

		public PublicKeyFormatException(string message, Exception inner) : 
			base(message, inner)
		{
		}

		/// <summary>
		/// Lets the runtime rebuild the exception from serialized data, as a [Serializable]
		/// exception needs.
		/// </summary>
		protected PublicKeyFormatException(SerializationInfo info, 
			StreamingContext context) : base(info, context)
		{
		}
	}
}
