/*
 * Declares the sales register service. It returns summaries of all sales for an optional card and
 * date range, sale return summaries for an optional card, and attachment counts for each sale uid.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ISalesRegisterContainerService : IObjectContainerBusinessService<ISalesRegisterContainer>
    {
        ICompositeObject<ISalesRegisterContainer> GetSaleReturnsSummary(int? cardId);

        IDictionary<string, int> GetAttachmentCounts(string relationshipKey, IEnumerable<string> saleUids);

        ICompositeObject<ISalesRegisterContainer> GetAllSaleRegisterSummary(IEnumerable<IObjectSetVersion> objectSetVersions, int? cardId, DateTime? from, DateTime? to);
    }
}
