/*
 * Builds the aged transactions composite for a single card. Setup adds the company preferences,
 * and the analysis comes from the card file presentation service.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(IAgedTransactionsAnalysisContainerService), ProductCode.Everything, ComplianceRegion.All)]
    [EndpointContract(typeof(IAgedTransactionsAnalysisContainerService))]
    public class AgedTransactionsAnalysisContainerService : ObjectContainerBusinessServiceBase<AgedTransactionsAnalysisContainer, IAgedTransactionsAnalysisContainer>, IAgedTransactionsAnalysisContainerService
    {
        public AgedTransactionsAnalysisContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        protected override void SetupCompositeObject(CompositeObjectBase<AgedTransactionsAnalysisContainer> composite)
        {
            // Only company preferences are set here, and the base setup is not called first.
            SetCompanyPreferences(composite);
        }

        /// <summary>
        /// A Customer card gets the receivable analysis and a Supplier card gets the payable
        /// analysis. Both use the same card id, as-of date and transaction-terms flag. Any other
        /// card type leaves AgedAnalysis unset.
        /// </summary>
        public ICompositeObject<IAgedTransactionsAnalysisContainer> GetCardAgedTransactionsAnalysis(
            IEnumerable<IObjectSetVersion> objectSetVersions,
            int cardId,
            CardType cardType,
            DateTime asOfDate,
            bool isUseTransactionTerms)
        {
            var composite = GetCompositeObject(objectSetVersions);

            // The card file service is created on each call, not cached.
            var presentationCardFileService = CreateService<IPresentationCardFileService>();
            var container = composite.ObjectContainer;
            if (cardType == CardType.Customer)
            {
                container.AgedAnalysis = presentationCardFileService.GetAgedReceivableAnalysis(cardId, asOfDate, isUseTransactionTerms);
            }
            else if (cardType == CardType.Supplier)
            {
                container.AgedAnalysis = presentationCardFileService.GetAgedPayableAnalysis(cardId, asOfDate, isUseTransactionTerms);
            }

            return composite;
        }
    }
}
