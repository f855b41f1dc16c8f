/*
 * Fills the sales and purchases container during composite setup. It takes comment, payment
 * method, referral source and shipping method summaries from one presentation service, sorts each
 * by description and stores it on the container. The presentation service is created on first use
 * and cached in a field.
 */
#region using

using System.Linq;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.API.Client;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.ServiceModel;

#endregion

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(ISalesAndPurchasesInfoContainerService), ProductCode.Unknown, ComplianceRegion.Global)]
    [EndpointContract(typeof(ISalesAndPurchasesInfoContainerService))]
    public class SalesAndPurchasesInfoContainerService : ObjectContainerBusinessServiceBase<SalesAndPurchasesInfoContainer, ISalesAndPurchasesInfoContainer>, ISalesAndPurchasesInfoContainerService
    {
        #region Constructors and Destructors

        public SalesAndPurchasesInfoContainerService( ICompanyFile cf )
            : base(cf)
        {
        }

        #endregion

        #region Member Variables

        /// <summary>
        /// Null until GetPresentationService first runs, then reused for every later call.
        /// </summary>
        IPresentationService _presentationService;

        #endregion Variables

        #region Overridden Methods

        /// <summary>
        /// Setups the composite object.
        /// </summary>
        /// <param name="composite">composite.</param>
        protected override void SetupCompositeObject( CompositeObjectBase<SalesAndPurchasesInfoContainer> composite )
        {
            base.SetupCompositeObject( composite );

            var obj = composite.ObjectContainer;
            var service = GetPresentationService();

            // OrderBy is stable, so entries with equal descriptions keep the service's order;
            // "Cash" and "Amex" come out as Amex, Cash. ToList fixes the sorted list once, so
            // reading the property later does not re-query or re-sort.
            obj.Comments = service.GetCommentSummary().OrderBy( a => a.Description).ToList();
            obj.PaymentMethods = service.GetPaymentMethodSummary().OrderBy( a => a.Description).ToList();
            obj.ReferralSources = service.GetReferralSourceSummary().OrderBy( a => a.Description).ToList();
            obj.ShippingMethods = service.GetShippingMethodSummary().OrderBy( a => a.Description).ToList();
        }

        #endregion Overridden

        #region Get Objects

        private IPresentationService GetPresentationService()
        {
            // The ?? assigns the field on the first call only.
            return _presentationService ?? ( _presentationService = CreateService<IPresentationService>() );
        }

        #endregion
    }
}
