/*
 * Carries the existing and updated super fund ids, both nullable, with a user token and id.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPayrollSettingsContainer
    {
        int? ExistingSuperFund { get; set; }
        int? UpdatedSuperFund { get; set; }
        string UserToken { get; set; }
        string UserId { get; set; }
    }
}
