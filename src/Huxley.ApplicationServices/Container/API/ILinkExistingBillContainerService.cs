/*
 * Adds a purchase event lookup driven by a filter, and a link call that reports success as a bool
 * rather than the validation results the in-tray link returns.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>Links an in-tray document to a bill that is already recorded.</summary>
    public interface ILinkExistingBillContainerService : IObjectContainerBusinessService<ILinkExistingBillContainer>
    {
        ICompositeObject<ILinkExistingBillContainer> GetPurchaseEvents(IEnumerable<IObjectSetVersion> objectSetVersions, IGetPurchaseEventsFilter filter);
        bool LinkDocument(ILinkedDocument document);
    }
}
