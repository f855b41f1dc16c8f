/*
 * Adds two ProcessContainer overloads that hand back the updated bank feed rule through an out
 * parameter.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IBankFeedsRuleContainerService : IObjectContainerBusinessService<IBankFeedsRuleContainer>
    {
        void ProcessContainer(IBankFeedsRuleContainer container, out IBankFeedRule updatedRule);
        /// <summary>
        /// This overload also returns a bool and the validation results; the other reports neither.
        /// </summary>
        bool ProcessContainer(IBankFeedsRuleContainer container, out IEnumerable<IValidationResult> results, out IBankFeedRule updatedRule);
    }
}
