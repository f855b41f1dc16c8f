/*
 * Adds a composite object lookup for identifiers that takes no object set versions.
 */
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IIdentifierContainerService : IObjectContainerBusinessService<IIdentifierContainer>
    {
        ICompositeObject<IIdentifierContainer> GetIdentifierContainerObject();
    }
}
