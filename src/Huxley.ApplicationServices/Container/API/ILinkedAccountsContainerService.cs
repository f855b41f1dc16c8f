/*
 * Adds a linked accounts composite object lookup by object set versions, alongside the inherited
 * GetCompositeObject overloads.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ILinkedAccountsContainerService : IObjectContainerBusinessService<ILinkedAccountsContainer>
    {
        ICompositeObject<ILinkedAccountsContainer> GetLinkedAccountContainerObject(IEnumerable<IObjectSetVersion> objectSetVersions);
    }
}
