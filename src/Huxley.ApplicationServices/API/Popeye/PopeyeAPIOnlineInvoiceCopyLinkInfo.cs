/*
 * Serializable request for an online invoice copy link. Unlike the other Popeye requests, its
 * invoice number is an int rather than a string.
 */
using System;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.API.ApplicationServices.Popeye
{
    [Serializable]
    public class PopeyeAPIOnlineInvoiceCopyLinkInfo
    {
        public int InvoiceNumber { get; set; }
        public CompanyDefaultFormType DefaultFormType { get; set; }
        public string FormName { get; set; }
    }
}
