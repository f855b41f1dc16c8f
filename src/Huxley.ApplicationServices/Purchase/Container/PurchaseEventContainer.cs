/*
 * Adds a settable purchase event to everything PurchaseContainer already carries.
 */
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container;

public class PurchaseEventContainer : PurchaseContainer, IPurchaseEventContainer
{
    public IPurchaseEvent PurchaseEvent
    {
        get;
        set;
    }
}
