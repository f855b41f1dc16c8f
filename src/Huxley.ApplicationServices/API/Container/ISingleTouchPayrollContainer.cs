using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    /// <summary>What the single touch payroll readiness check is asked about.</summary>
    public interface ISingleTouchPayrollContainer : IObjectContainer
    {
    }
}
