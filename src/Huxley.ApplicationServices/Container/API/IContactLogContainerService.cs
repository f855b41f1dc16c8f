/*
 * Adds one call that builds a new contact log composite from object set versions and a card id.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IContactLogContainerService : IObjectContainerBusinessService<IContactLogContainer>
    {
        ICompositeObject<IContactLogContainer> GetCompositeObjectNewContainer(IEnumerable<IObjectSetVersion> objectSetVersions, int cardId);
    }
}
