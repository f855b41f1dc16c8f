/*
 * Extends the process service for bank register containers with an account setup lookup by id, two
 * template validators that return lists of validation results, and a count query.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.ApplicationServices.Banking.Helpers;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IBankRegisterContainerService : IObjectContainerProcessService<IBankRegisterContainer>
    {
        IBankRegisterAccountContainer SetupAccountContainerById(int accountId);
        IList<IValidationResult> ValidateSpendMoneyTemplate(ISpendMoneyHelperObject spendMoneyHelperObject);
        IList<IValidationResult> ValidateReceiveMoneyTemplate(IReceiveMoneyHelperObject receiveMoneyHelperObject);
        /// <summary>
        /// Takes a list of spend money uids and returns int counts keyed by string.
        /// </summary>
        Dictionary<string, int> GetCount(List<string> spendMoneyUids);
    }
}
