/*
 * Declares the print purchases service, whose one call builds the container from a print filter
 * and an email filter, both of type IPurchaseSummaryFilter.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPrintPurchasesContainerService : IObjectContainerBusinessService<IPrintPurchasesContainer>
    {
        ICompositeObject<IPrintPurchasesContainer> GetPrintPurchasesContainer(IEnumerable<IObjectSetVersion> objectSetVersions, IPurchaseSummaryFilter printFilter, IPurchaseSummaryFilter emailFilter);
    }
}
