/*
 * Serializable request for IPopeyeService.GetOnlineInvoiceURL, naming the invoice, company, form
 * and source as strings.
 */
using System;

namespace VALNEVIK.Huxley.API.ApplicationServices.Popeye
{
    [Serializable]
    public class PopeyeAPIInvoiceUrlInfo
    {
        public string InvoiceId { get; set; }
        public string CompanyId { get; set; }
        public string FormName { get; set; }
        public string Source { get; set; }
    }
}
