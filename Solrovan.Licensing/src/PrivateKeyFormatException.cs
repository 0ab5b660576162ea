/*
 * Exception that XmlKeyConversions.LoadPrivateKey throws when a private key document cannot be
 * parsed, wrapping the original failure as inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace Solrovan.Licensing
{
	[Serializable]
	public class PrivateKeyFormatException : Exception
	{
		public PrivateKeyFormatException()
		{
		}

		public PrivateKeyFormatException(string message) : base(message)
		{
		}

		public PrivateKeyFormatException(string message, Exception inner) : 
			base(message, inner)
		{
		}

		/// <summary>
		/// Lets the runtime rebuild the exception from serialized data, as a [Serializable]
		/// exception needs.
		/// </summary>
		protected PrivateKeyFormatException(SerializationInfo info, 
			StreamingContext context) : base(info, context)
		{
		}
	}
}
