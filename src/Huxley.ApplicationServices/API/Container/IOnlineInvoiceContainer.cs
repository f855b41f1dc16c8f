/*
 * Identifies one online invoice by its Guid and nothing else.
 */
using System;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    public interface IOnlineInvoiceContainer
    {
        Guid InvoiceGuid { get; set; }
    }
}
