/*
 * Declares the pay liabilities service: account setup returned through two out values, a reversal
 * loader, processing that reports results and an optional updated id, and a check over employee
 * payment ids.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPayLiabilitiesContainerService : IObjectContainerBusinessService<IPayLiabilitiesContainer>
    {
        void SetupAccountPropertiesById(int accountId, out IAccountBalance accountBalance, out string nextEventId);
        ICompositeObject<IPayLiabilitiesContainer> GetReversalCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id);
        bool ProcessContainer(IPayLiabilitiesContainer container, out IEnumerable<IValidationResult> results, out int? updatedId);
        /// <summary>
        /// Returns an int, not a bool, for the given employee payment ids.
        /// </summary>
        int IsLinesToEventDeleted(IList<int> listOfEmployeePaymentsId);
    }
}
