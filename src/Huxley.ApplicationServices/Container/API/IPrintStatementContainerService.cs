/*
 * Declares the service that loads and updates the print statement container.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPrintStatementContainerService : IObjectContainerBusinessService<IPrintStatementContainer>
    {
        /// <summary>
        /// Takes one filter for the print list and another for the email list, and returns the
        /// container wrapped in a composite object.
        /// </summary>
        ICompositeObject<IPrintStatementContainer> GetPrintEmailStatement(IEnumerable<IObjectSetVersion> objectSetVersions, IStatementSummaryFilter printFilter, IStatementSummaryFilter emailFilter);

        bool UpdateEmailAddressOnCard(string emailAddress, int emailNumber, int cardId);

        void GetCustomList(IPrintStatementContainer container);
    }
}
