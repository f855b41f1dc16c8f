using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ICardContainerService : IObjectContainerBusinessService<ICardContainer>
    {
        ICompositeObject<ICardContainer> GetCompositeObjectNewContainerByType(IEnumerable<IObjectSetVersion> objectSetVersions, CardType cardType);
    }
}
