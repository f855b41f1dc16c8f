/*
 * Collects single touch payroll validation errors in three places: a business error group, a
 * payrun error group and a list of employee error groups.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities.PayrollAU;

namespace VALNEVIK.Huxley.ApplicationServices.Container;

[Serializable]
public class SingleTouchPayrollDataValidationResult : ISingleTouchPayrollDataValidationResult
{
    public IPayrunValidationErrorGroup BusinessErrors
    {
        get;
        set;
    }

    public IPayrunValidationErrorGroup PayrunErrors
    {
        get;
        set;
    }

    public IEnumerable<IPayrunValidationErrorGroup> EmployeeErrors
    {
        get;
        set;
    }
}
