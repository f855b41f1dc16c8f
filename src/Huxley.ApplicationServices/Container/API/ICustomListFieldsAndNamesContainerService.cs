/*
 * Uses the process service for the custom list, field and price level container, adding no
 * members.
 */
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ICustomListFieldsAndNamesContainerService : IObjectContainerProcessService<ICustomListFieldsAndNamesContainer>
    {

    }
}
