/*
 * Declares the purchase event service, adding a lookup of pay bill online data by a document id
 * string.
 */
using VALNEVIK.Huxley.API.ApplicationServices.Container;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPurchaseEventContainerService : IObjectContainerBusinessService<IPurchaseEventContainer>
    {
        IPayBillOnlineData GetPayBillOnlineData(string documentId);
    }
}
