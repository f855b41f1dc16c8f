using System;
using VALNEVIK.Huxley.API.ApplicationServices.Container;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>The single touch payroll screen's container; the readiness check takes it as it is.</summary>
    [Serializable]
    public class SingleTouchPayrollContainer : ISingleTouchPayrollContainer
    {
    }
}
