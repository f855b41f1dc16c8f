/*
 * Holds summary lists of comments, shipping methods, referral sources and payment methods for
 * sales and purchases.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ISalesAndPurchasesInfoContainer : IObjectContainer
    {
        IEnumerable<ICommentSummary> Comments { get; set; }
        IEnumerable<IShippingMethodSummary> ShippingMethods { get; set; }
        IEnumerable<IReferralSourceSummary> ReferralSources { get; set; }
        IEnumerable<IPaymentMethodSummary> PaymentMethods { get; set; }
    }
}
