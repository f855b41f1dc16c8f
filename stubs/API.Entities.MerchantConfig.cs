// Stand-in for the product's API model (VALNEVIK.Huxley.API.Entities.MerchantConfig): the invoice controls of the online payments merchant.
using System;

namespace VALNEVIK.Huxley.API.Entities.MerchantConfig
{
    public enum InvoiceControlsStatus
    {
    }

    public enum InvoiceControlsStatusReason
    {
    }

    public enum GracePeriodStage
    {
    }

    public enum ControlFlow
    {
    }

    public interface IInvoiceControls
    {
        bool ShareLink { get; set; }
        bool ShareEmail { get; set; }
        bool ExportPdf { get; set; }
        bool ExportDownload { get; set; }
        bool OfflinePayments { get; set; }
        bool AllowUnverifiedBankAccount { get; set; }
        DateTime? GracePeriodEndDate { get; set; }
        int? GracePeriodInitialDuration { get; set; }
        int? GracePeriodSubmissionDuration { get; set; }
        GracePeriodStage? GracePeriodStage { get; set; }
        ControlFlow? ControlFlow { get; set; }
    }
}
