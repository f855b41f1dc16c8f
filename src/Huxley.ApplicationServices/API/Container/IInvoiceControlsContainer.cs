/*
 * Settable invoice controls state: an optional id, status and status reason, the controls
 * themselves, and a success flag. IInvoiceControlsContainerService returns one of these, and its
 * nullable members may be empty.
 */
using System;
using VALNEVIK.Huxley.API.Entities.MerchantConfig;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    public interface IInvoiceControlsContainer
    {
        Guid? Id { get; set; }
        string FsClientId { get; set; }
        InvoiceControlsStatus? Status { get; set; }
        InvoiceControlsStatusReason? StatusReason { get; set; }
        IInvoiceControls Controls { get; set; }
        bool IsSuccess { get; set; }
    }
}
