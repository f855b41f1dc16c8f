/*
 * Holds a success flag and a context string for an e-invoice registration attempt.
 */
using System;
using VALNEVIK.Huxley.API.ApplicationServices.Container;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	[Serializable]
	public class SendEInvoiceRegistrationResult : ISendEInvoiceRegistrationResult
	{
		public string Context { get; set; }
		public bool IsSuccessful { get; set; }
	}
}
