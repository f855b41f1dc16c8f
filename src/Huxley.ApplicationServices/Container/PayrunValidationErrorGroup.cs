/*
 * Groups payrun validation errors under an Id and Name. SingleTouchPayrollDataValidationResult
 * uses this type for its business, payrun and employee error groups.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities.PayrollAU;

namespace VALNEVIK.Huxley.ApplicationServices.Container;

[Serializable]
public class PayrunValidationErrorGroup : IPayrunValidationErrorGroup
{
    public string Id
    {
        get;
        set;
    }

    public string Name
    {
        get;
        set;
    }

    public IEnumerable<IPayrunValidationError> Errors
    {
        get;
        set;
    }
}
