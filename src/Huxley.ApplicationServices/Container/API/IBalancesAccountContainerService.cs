/*
 * Builds the account balances container from object set versions and a flag saying whether the
 * conversion month starts the financial year.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IBalancesAccountContainerService : IObjectContainerBusinessService<IBalancesAccountContainer>
    {
        ICompositeObject<IBalancesAccountContainer> GetBalancesAccountContainer(IEnumerable<IObjectSetVersion> objectSetVersions, bool isConversionMonthTheStartMonthOfFinancialYear);
    }
}
