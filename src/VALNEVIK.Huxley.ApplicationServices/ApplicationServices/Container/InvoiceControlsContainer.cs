/*
 * Holds invoice control settings, either taken from an invoice controls result or set to
 * permissive defaults. Both constructors fill every property, so callers never see a null Controls
 * unless the result supplies one.
 */
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.ApplicationServices.OnlinePayments;
using VALNEVIK.Huxley.API.Entities.MerchantConfig;
using VALNEVIK.Huxley.API.Enums;
using System;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    public class InvoiceControlsContainer : IInvoiceControlsContainer
    {
        /// <summary>
        /// Copies each field from the result, including Controls and the IsSuccess flag.
        /// </summary>
        public InvoiceControlsContainer(IInvoiceControlsResult result)
        {
            Id = result.Id;
            FsClientId = result.FsClientId;
            Status = result.Status;
            StatusReason = result.StatusReason;
            Controls = result.Controls;
            IsSuccess = result.IsSuccess;
        }

        /// <summary>
        /// Builds the default state: all six sharing, export and payment flags true, and
        /// grace-period fields and control flow null. IsSuccess stays false, which tells these
        /// defaults apart from a successful result.
        /// </summary>
        public InvoiceControlsContainer()
        {
            Id = null;
            FsClientId = null;
            Status = null;
            StatusReason = null;
            Controls = new InvoiceControls();
            Controls.ShareLink = true;
            Controls.ShareEmail = true;
            Controls.ExportPdf = true;
            Controls.ExportDownload = true;
            Controls.OfflinePayments = true;
            Controls.AllowUnverifiedBankAccount = true;
            Controls.GracePeriodInitialDuration = null;
            Controls.GracePeriodSubmissionDuration = null;
            Controls.GracePeriodStage = null;
            Controls.GracePeriodEndDate = null;
            Controls.ControlFlow = null;
            IsSuccess = false;
        }

        public Guid? Id { get; set; }
        public string FsClientId { get; set; }
        public InvoiceControlsStatus? Status { get; set; }
        public InvoiceControlsStatusReason? StatusReason { get; set; }
        public IInvoiceControls Controls { get; set; }
        public bool IsSuccess { get; set; }
    }

    /// <summary>
    /// Settings object for the container. Its nullable grace-period and control-flow values are
    /// null in the container's defaults.
    /// </summary>
    public class InvoiceControls : IInvoiceControls
    {
        public bool ShareLink { get; set; }
        public bool ShareEmail { get; set; }
        public bool ExportPdf { get; set; }
        public bool ExportDownload { get; set; }
        public bool OfflinePayments { get; set; }
        public bool AllowUnverifiedBankAccount { get; set; }
        public DateTime? GracePeriodEndDate { get; set; }
        public int? GracePeriodInitialDuration { get; set; }
        public int? GracePeriodSubmissionDuration { get; set; }
        public GracePeriodStage? GracePeriodStage { get; set; }
        public ControlFlow? ControlFlow { get; set; }
    }
}
