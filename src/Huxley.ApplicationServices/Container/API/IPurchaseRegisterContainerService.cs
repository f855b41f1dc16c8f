/*
 * Declares the register service. It loads summaries filtered by an optional card and an optional
 * date range, and returns attachment counts keyed by purchase uid string.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPurchaseRegisterContainerService : IObjectContainerBusinessService<IPurchaseRegisterContainer>
    {
        ICompositeObject<IPurchaseRegisterContainer> GetAllPurchaseRegisterSummary(IEnumerable<IObjectSetVersion> objectSetVersions, int? cardId, DateTime? from, DateTime? to);
        IDictionary<string, int> GetAttachmentCounts(IEnumerable<string> purchaseUids);
    }
}
