/*
 * Deletes accounts by id, singly or as an array, through overloads that either return nothing or
 * pass back validation results; one overload also takes the header-account register-values flag.
 * It also fetches an account container by id.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IAccountContainerService : IObjectContainerBusinessService<IAccountContainer>
    {
        void DeleteItem(int accountId);

        bool DeleteItem(int accountId, out IEnumerable<IValidationResult> results);

        void DeleteItems(int[] accountIds, out IEnumerable<IValidationResult> results);

        void DeleteItems(int[] accountIds, out IEnumerable<IValidationResult> results, bool ignoreHeaderAccountDeleteRegisterValuesRule);

        IAccountContainer GetAccountContainerWithAccountInfo(int id);
    }
}
