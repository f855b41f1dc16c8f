/*
 * Builds activity detail containers from object set versions, for an existing activity by id or
 * for a new one, with indexes that pick the current and previous year. ProcessContainer returns a
 * bool and passes out the validation results and the updated id.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IActivityDetailContainerService : IObjectContainerBusinessService<IActivityDetailContainer>
    {
        ICompositeObject<IActivityDetailContainer> GetContainerObject(IEnumerable<IObjectSetVersion> objectSetVersions, int id, int currentYearIndex, int previousYearIndex);

        ICompositeObject<IActivityDetailContainer> GetNewContainerObject(IEnumerable<IObjectSetVersion> objectSetVersions, int currentYearIndex, int previousYearIndex);

        bool ProcessContainer(IActivityDetailContainer container, out IEnumerable<IValidationResult> results, out int updatedId);
    }
}
