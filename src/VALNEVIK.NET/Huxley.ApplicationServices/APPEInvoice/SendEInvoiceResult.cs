/*
 * Holds a result code, a context string and validation error codes for a sent e-invoice.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.ApplicationServices.Container;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	[Serializable]
	public class SendEInvoiceResult : ISendEInvoiceResult
	{
		public SendEInvoiceResultCodes ResultCode { get; set; }
		public string Context { get; set; }
		public List<EInvoiceValidationErrorCodes> ValidationErrorCodes { get; private set; }

		/// <summary>
		/// The list is created here and its setter is private, so it is never null and callers add
		/// to it rather than replace it.
		/// </summary>
		public SendEInvoiceResult()
		{
			ValidationErrorCodes = new List<EInvoiceValidationErrorCodes>();
		}
	}
}
