/*
 * Declares the bill service, adding an attachment call whose id and both uids are nullable.
 */
using System;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPurchaseBillContainerService : IObjectContainerBusinessService<IPurchaseBillContainer>
    {
        IConveyLinkedDocumentsContainer AddAttachments(int? id, Guid? eventUid, Guid? lifecycleUid);
    }
}
