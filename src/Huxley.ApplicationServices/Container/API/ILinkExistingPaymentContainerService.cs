/*
 * Adds a payment event lookup driven by a filter, and a link call that reports success as a bool
 * rather than the validation results the in-tray link returns.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>Links an in-tray document to a payment that is already recorded.</summary>
    public interface ILinkExistingPaymentContainerService : IObjectContainerBusinessService<ILinkExistingPaymentContainer>
    {
        ICompositeObject<ILinkExistingPaymentContainer> GetPaymentEvents(IEnumerable<IObjectSetVersion> objectSetVersions, IGetPaymentEventsFilter filter);
        bool LinkDocument(ILinkedDocument document);
    }
}
