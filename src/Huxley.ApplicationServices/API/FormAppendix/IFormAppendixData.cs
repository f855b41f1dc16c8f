/*
 * Values for an invoice form appendix: eligibility, how-to-pay details for the compliance region,
 * the online invoice link with its QR code bytes, BPay details, and payment schedules with a flag
 * that shows or hides them.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Configuration;

namespace VALNEVIK.Huxley.API.ApplicationServices.FormAppendix
{
    public interface IFormAppendixData
    {
        bool IsEligible { get; set; }
        bool ShowHowToPaySection { get; set; }
        ComplianceRegion ComplianceRegion { get; set; }
        string OnlineInvoiceUrl { get; set; }
        byte[] OnlineInvoiceQRCode { get; set; }
        string InvoiceNumber { get; set; }
        /// <summary>
        /// Nullable, so an invoice may have no due date here.
        /// </summary>
        DateTime? DueDate { get; set; }
        decimal BalanceDue { get; set; }
        string BillerCode { get; set; }
        string CRN { get; set; }
        bool ShowBPayDetails { get; set; }
        bool ShowPaymentSchedules { get; set; }
        IList<IFormAppendixPaymentSchedule> PaymentSchedules { get; set; }
    }
}
