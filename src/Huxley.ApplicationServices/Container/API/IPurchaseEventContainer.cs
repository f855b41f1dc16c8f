/*
 * Declares a purchase container that carries a single purchase event.
 */
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPurchaseEventContainer : IPurchaseContainer
    {
        IPurchaseEvent PurchaseEvent { get; set; }
    }
}
