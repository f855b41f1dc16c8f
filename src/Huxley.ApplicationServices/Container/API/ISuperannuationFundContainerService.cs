/*
 * Loads a superannuation fund container against the given object set versions, either for an
 * existing fund by id or for a new fund. In both cases loadSuperProducts chooses whether the
 * fund's products are loaded too.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ISuperannuationFundContainerService : IObjectContainerBusinessService<ISuperannuationFundContainer>
    {
        ICompositeObject<ISuperannuationFundContainer> GetCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id, bool loadSuperProducts);

        ICompositeObject<ISuperannuationFundContainer> GetCompositeObjectNewContainer(IEnumerable<IObjectSetVersion> objectSetVersions, bool loadSuperProducts);
    }
}
