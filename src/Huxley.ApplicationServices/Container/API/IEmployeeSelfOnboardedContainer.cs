/*
 * Names one employee, plus the user token and id, for onboarding lookups.
 */
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IEmployeeSelfOnboardedContainer : IObjectContainer
    {
        int EmployeeId { get; set; }
        string UserToken { get; set; }
        string UserId { get; set; }
    }
}
