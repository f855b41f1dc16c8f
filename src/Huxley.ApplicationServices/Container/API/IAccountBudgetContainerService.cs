/*
 * Builds account budget containers for the balance sheet or for profit and loss from the given
 * object set versions, each over a period from a year and month to a year and month.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IAccountBudgetContainerService : IObjectContainerProcessService<IAccountBudgetContainer>
    {
        ICompositeObject<IAccountBudgetContainer> GetBalanceSheetContainer(IEnumerable<IObjectSetVersion> objectSetVersions, int fromYear, int fromMonth, int toYear, int toMonth);

        ICompositeObject<IAccountBudgetContainer> GetProfitAndLossContainer(IEnumerable<IObjectSetVersion> objectSetVersions, int fromYear, int fromMonth, int toYear, int toMonth);
    }
}
