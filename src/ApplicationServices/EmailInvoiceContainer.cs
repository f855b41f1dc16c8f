/*
 * Input for emailing invoices: the company name, a free-form property dictionary keyed by string,
 * and a list of per-email details.
 */
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using System;
using System.Collections.Generic;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	public class EmailInvoiceContainer : IEmailInvoiceContainer
	{
		public String CompanyName { get; set; }
		public IDictionary<string, object> EmailProperties { get; set; }
		public IList<IEmailDetails> EmailInvoiceDetails { get; set; }
	}
}
