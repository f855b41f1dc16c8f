/*
 * Declares the profit split service. It returns the current fiscal year's split alone or wrapped
 * in a composite object, returns all splits, and deletes a split by id.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.ProfitSplit;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IProfitSplitContainerService : IObjectContainerBusinessService<IProfitSplitContainer>
    {
        ICompositeObject<IProfitSplitContainer> GetCompositeObjectForCurrentFiscalYear(IEnumerable<IObjectSetVersion> objectSetVersions);

        IProfitSplit GetProfitSplitForCurrentFiscalYear();

        IEnumerable<IProfitSplit> GetAllProfitSplits();

        void Delete(int profitSplitId);
    }
}
