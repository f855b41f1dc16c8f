/*
 * Declares the Single Touch Payroll service. It returns validation results for a container and
 * updates the company property set by isStpRegistered.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ISingleTouchPayrollContainerService : IObjectContainerBusinessService<ISingleTouchPayrollContainer>
    {
        IEnumerable<IValidationResult> GetValidationResults(ISingleTouchPayrollContainer container);
        void UpdateIsStpRegisteredCompanyPropertyService(bool isStpRegistered);
    }
}
