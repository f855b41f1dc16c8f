/*
 * Service contract that takes no arguments and returns the invoice controls container.
 */
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    public interface IInvoiceControlsContainerService : IService
    {
        IInvoiceControlsContainer GetInvoiceControlsContainer();
    }
}
