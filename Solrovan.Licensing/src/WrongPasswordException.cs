/*
 * Exception that KeyCreator.LoadAndDecryptPrivateKey throws when decryption fails, keeping the
 * CryptographicException as inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace Solrovan.Licensing
{
	[Serializable]
	public class WrongPasswordException : Exception
	{
		public WrongPasswordException()
		{
		}

		public WrongPasswordException(string message) : base(message)
		{
		}

		public WrongPasswordException(string message, Exception inner) : 
			base(message, inner)
		{
		}

		/// <summary>
		/// Lets the runtime rebuild the exception from serialized data, as a [Serializable]
		/// exception needs.
		/// </summary>
		protected WrongPasswordException(SerializationInfo info, 
			StreamingContext context) : base(info, context)
		{
		}
	}
}
