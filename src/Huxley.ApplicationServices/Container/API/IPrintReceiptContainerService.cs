/*
 * Declares the print receipt service, whose one call builds the IPrintReceiptContainer from a
 * print filter and an email filter, both of type IReceiptSummaryFilter.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPrintReceiptContainerService : IObjectContainerBusinessService<IPrintReceiptContainer>
    {
        ICompositeObject<IPrintReceiptContainer> GetPrintReceiptContainer(IEnumerable<IObjectSetVersion> objectSetVersions, IReceiptSummaryFilter printFilter, IReceiptSummaryFilter emailFilter);
    }
}
