using VALNEVIK.Huxley.API.Enums.OnlinePayments;

namespace VALNEVIK.Huxley.API.ApplicationServices.OnlinePayments
{
    /// <summary>
    /// The online payment settings of the company file as the new stack reports them; a value it has not set is null.
    /// </summary>
    public interface IOnlinePaymentSettingsResult
    {
        OnlinePaymentsRegistrationStatus? OnlinePaymentsRegistrationStatus { get; }
        bool? OipBpayMerchantDefault { get; }
        bool? OipMerchantDefault { get; }
        CustomerPaymentSurchargingRegistrationStatus? SurchargeDefault { get; }
        T2pApplicationStatusType T2pApplicationStatus { get; }
    }
}
