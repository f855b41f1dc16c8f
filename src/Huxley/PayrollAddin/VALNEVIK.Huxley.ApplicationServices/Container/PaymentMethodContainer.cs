/*
 * Serializable holder for a single payment method entity, exposed through a settable property that
 * starts null.
 */
using System;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class PaymentMethodContainer : IPaymentMethodContainer
    {
        #region Implementation of IPaymentMethodContainer

        public IPaymentMethod PaymentMethod { get; set; }

        #endregion
    }
}
