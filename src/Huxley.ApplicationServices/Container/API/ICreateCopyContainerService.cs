/*
 * Adds two ProcessContainer overloads that report the last saved schedule id through out; the
 * second also returns a bool and validation results.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ICreateCopyContainerService : IObjectContainerBusinessService<ICreateCopyContainer>
    {
        void ProcessContainer(ICreateCopyContainer container, out int lastSavedScheduleId);
        
        bool ProcessContainer(ICreateCopyContainer container, out IEnumerable<IValidationResult> results, out int lastSavedScheduleId);
    }
}
