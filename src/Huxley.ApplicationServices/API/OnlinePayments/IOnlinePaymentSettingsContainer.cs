using VALNEVIK.Huxley.API.Enums.OnlinePayments;

namespace VALNEVIK.Huxley.API.ApplicationServices.OnlinePayments
{
    public interface IOnlinePaymentSettingsContainer
    {
        OnlinePaymentsRegistrationStatus OnlinePaymentsRegistrationStatus { get; set; }
    }
}
