/*
 * Defines a container that carries one IBankDepositAdjustments object, readable and replaceable
 * through a settable property.
 */
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.ApplicationServices.Banking.Helpers;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IBankDepositAdjustmentsContainer : IObjectContainer
    {
        IBankDepositAdjustments BankDepositAdjustment { get; set; }
    }
}
