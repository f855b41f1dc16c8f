/*
 * Names each field an e-invoice payload can lack. ISendEInvoiceResult collects these in
 * ValidationErrorCodes, so one send can report several missing fields at once.
 */
namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    /// <summary>What an e-invoice payload lacks.</summary>
    public enum EInvoiceValidationErrorCodes
    {
        /// <summary>
        /// No values are given, so members count up from 0 in this order: UidNotPresent is 0 and
        /// InvoiceNumberNotPresent is 1. Inserting or reordering a member shifts the number of
        /// every member after it.
        /// </summary>
        UidNotPresent,
        InvoiceNumberNotPresent,
        PaymentIdNotPresent,
        InvoiceDateNotPresent,
        DueDateNotPresent,
        SellerIdNotPresent,
        SellerBusinessNameNotPresent,
        SellerABNNotPresent,
        SellerNZBNNotPresent,
        SellerAddressCountryNotPresent,
        BuyerUidNotPresent,
        BuyerBusinessNameNotPresent,
        BuyerABNNotPresent,
        BuyerNZBNNotPresent,
        BuyerAddressCountryNotPresent,
        LineTaxCodeBlank,
        AttachmentDocumentNameNotPresent,
        AttachmentMimeTypeNotPresent,
        AttachmentDocumentNotPresent
    }
}
