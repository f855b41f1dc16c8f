/*
 * Adds a count over card uids, returned as a string-to-int dictionary.
 */
using System.Collections.Generic;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ICardListContainerService : IObjectContainerService<ICardListContainer>
    {
        Dictionary<string, int> GetCount(List<string> cardUids);
    }
}
