/*
 * Serializable holder for the four lookup lists used by sales and purchases: comments, shipping
 * methods, referral sources and payment methods. Each is a settable sequence that stays null until
 * set; the matching service fills all four with lists sorted by description.
 */
#region using

using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

#endregion

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class SalesAndPurchasesInfoContainer : ISalesAndPurchasesInfoContainer
    {
        #region Implementation of ISalesAndPurchasesInfoContainer

        public IEnumerable<ICommentSummary> Comments
        { get; set; }

        public IEnumerable<IShippingMethodSummary> ShippingMethods
        { get; set; }

        public IEnumerable<IReferralSourceSummary> ReferralSources
        { get; set; }

        public IEnumerable<IPaymentMethodSummary> PaymentMethods
        { get; set; }

        #endregion
    }
}
