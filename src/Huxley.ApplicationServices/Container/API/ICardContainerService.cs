/*
 * Extends the card business service with new-container and by-id lookups keyed by CardType, a
 * payroll details read, two ProcessContainer overloads and a string-keyed count query.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ICardContainerService : IObjectContainerBusinessService<ICardContainer>
    {
        ICompositeObject<ICardContainer> GetCompositeObjectNewContainerByType(IEnumerable<IObjectSetVersion> objectSetVersions, CardType cardType);

        ICompositeObject<ICardContainer> GetContainerObjectByType(IEnumerable<IObjectSetVersion> objectSetVersions, CardType cardType, int id);

        IEmployeePayrollDetails GetEmployeePayrollDetails(int id);

        /// <summary>
        /// Both overloads return a card id through an out parameter; only this one also returns a
        /// bool and validation results.
        /// </summary>
        bool ProcessContainer(ICardContainer container, out IEnumerable<IValidationResult> results, out int cardId);

        void ProcessContainer(ICardContainer container, out int cardId);

        /// <summary>
        /// Counts come back keyed by string for the given relationship key and ids.
        /// </summary>
        Dictionary<string, int> GetCount(string relationshipKey, List<string> relationshipIds);
    }
}
