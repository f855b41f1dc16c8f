/*
 * Serializable request for IPopeyeService.GetBPayDetails. Every field is a string, the due date
 * and amount included, so callers must format them before setting them.
 */
using System;

namespace VALNEVIK.Huxley.API.ApplicationServices.Popeye
{
    [Serializable]
    public class PopeyeAPIBPayInfo
    {
        public string InvoiceId { get; set; }
        public string CompanyId { get; set; }
        public string DueDate { get; set; }
        public string InvoiceNumber { get; set; }
        public string Amount { get; set; }
    }
}
