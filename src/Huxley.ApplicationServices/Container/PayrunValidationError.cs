/*
 * One payrun validation error: a code, its text and a Concept value, with no behaviour of its own.
 */
using System;
using VALNEVIK.Huxley.API.Entities.PayrollAU;

namespace VALNEVIK.Huxley.ApplicationServices.Container;

[Serializable]
public class PayrunValidationError : IPayrunValidationError
{
    public string ErrorCode
    {
        get;
        set;
    }

    public string Text
    {
        get;
        set;
    }

    public string Concept
    {
        get;
        set;
    }
}
