/*
 * Serves a find-transaction request by loading the container for the given object set versions and
 * filling its unreconciled journal lines from the presentation service with the supplied filter.
 */
using System.Collections.Generic;
using System.ServiceModel;
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(IBankFeedsFindTransactionContainerService), productCode: ProductCode.VALNEVIKFramework, complianceRegion: ComplianceRegion.AllRegions)]
    [EndpointContract(typeof(IBankFeedsFindTransactionContainerService))]
    public class BankFeedsFindTransactionContainerService : ObjectContainerBusinessServiceBase<BankFeedsFindTransactionContainer, IBankFeedsFindTransactionContainer>, IBankFeedsFindTransactionContainerService
    {
        private IPresentationService _presentationService;

        public BankFeedsFindTransactionContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        public ICompositeObject<IBankFeedsFindTransactionContainer> GetUnreconciledJournalTransactions(
            IEnumerable<IObjectSetVersion> objectSetVersions, IBankFeedsFindTransactionFilter findTransactionFilter)
        {
            var compositeObject = GetCompositeObject(objectSetVersions);
            // Null is returned both when no composite object is found and when its container is
            // not a BankFeedsFindTransactionContainer.
            if (compositeObject == null)
            {
                return null;
            }

            var bankFeedsFindTransactionContainer = compositeObject.ObjectContainer as BankFeedsFindTransactionContainer;

            if (bankFeedsFindTransactionContainer == null)
            {
                return null;
            }

            // The container is updated in place, so the returned composite carries the new list.
            bankFeedsFindTransactionContainer.UnreconciledJournalLinesList =
                PresentationService.GetUnreconciledJournalTransactions(findTransactionFilter);

            return compositeObject;
        }

        private IPresentationService PresentationService
        {
            // Created on first use and reused for the rest of this instance's life.
            get { return _presentationService ?? (_presentationService = CreateService<IPresentationService>()); }
        }
    }
}
