/*
 * Read-only counterpart of IInvoiceControlsContainer in the online payments area. It has the same
 * members with getters only, so a holder cannot change them.
 */
using System;
using VALNEVIK.Huxley.API.Entities.MerchantConfig;

namespace VALNEVIK.Huxley.API.ApplicationServices.OnlinePayments
{
    public interface IInvoiceControlsResult
    {
        Guid? Id { get; }
        string FsClientId { get; }
        InvoiceControlsStatus? Status { get; }
        InvoiceControlsStatusReason? StatusReason { get; }
        IInvoiceControls Controls { get; }
        bool IsSuccess { get; }
    }
}
