/*
 * Holds what an invoice PDF appendix prints: eligibility, which sections to show, the online
 * invoice link and QR image bytes, BPay biller code and CRN, the balance and due date, and
 * ready-formatted payment schedule rows.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.ApplicationServices.FormAppendix;
using VALNEVIK.Huxley.API.Configuration;

namespace VALNEVIK.Huxley.ApplicationServices.FormAppendix
{
    [Serializable]
    public class FormAppendixData : IFormAppendixData
    {
        public FormAppendixData()
        {
            // The schedule list starts empty rather than null, so rows can be added directly and
            // an appendix with no schedules still has a list to enumerate.
            PaymentSchedules = new List<IFormAppendixPaymentSchedule>();
        }

        public bool IsEligible { get; set; }
        public bool ShowHowToPaySection { get; set; }
        public ComplianceRegion ComplianceRegion { get; set; }
        public string OnlineInvoiceUrl { get; set; }
        public byte[] OnlineInvoiceQRCode { get; set; }
        public string InvoiceNumber { get; set; }
        public DateTime? DueDate { get; set; }
        public decimal BalanceDue { get; set; }
        public string BillerCode { get; set; }
        public string CRN { get; set; }
        public bool ShowBPayDetails { get; set; }
        public bool ShowPaymentSchedules { get; set; }
        public IList<IFormAppendixPaymentSchedule> PaymentSchedules { get; set; }
    }
}
