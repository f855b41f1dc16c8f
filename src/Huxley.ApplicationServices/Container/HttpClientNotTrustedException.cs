/*
 * Defines a serializable exception with the usual empty, message, and message-plus-inner
 * constructors.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	[Serializable]
	public class HttpClientNotTrustedException : Exception
	{
		//
		// For guidelines regarding the creation of new exception types, see
		//    http://msdn.microsoft.com/library/default.asp?url=/library/en-us/cpgenref/html/cpconerrorraisinghandlingguidelines.asp
		// and
		//    http://msdn.microsoft.com/library/default.asp?url=/library/en-us/dncscol/html/csharp07192001.asp
		//

		public HttpClientNotTrustedException()
		{
		}

		public HttpClientNotTrustedException(string message) : base(message)
		{
		}

		public HttpClientNotTrustedException(string message, Exception inner) : base(message, inner)
		{
		}

		/// <summary>
		/// Rebuilds the exception from serialized data, which binary serialization of a
		/// Serializable exception requires.
		/// </summary>
		protected HttpClientNotTrustedException(
		  SerializationInfo info,
		  StreamingContext context) : base(info, context)
		{
		}
	}
}
