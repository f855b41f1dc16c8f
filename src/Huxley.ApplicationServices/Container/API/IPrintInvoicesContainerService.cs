/*
 * Declares the print invoices service, whose one call builds the container from a print filter and
 * an email filter, both of type IInvoiceSummaryFilter.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPrintInvoicesContainerService : IObjectContainerBusinessService<IPrintInvoicesContainer>
    {
        ICompositeObject<IPrintInvoicesContainer> GetPrintInvoicesBothContainer(IEnumerable<IObjectSetVersion> objectSetVersions, IInvoiceSummaryFilter printFilter, IInvoiceSummaryFilter emailFilter);
    }
}
