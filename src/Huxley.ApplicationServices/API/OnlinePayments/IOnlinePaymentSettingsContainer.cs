/*
 * Settable online payment settings. IOnlinePaymentSettingsResult lets four of its settings be
 * null, but every member here always holds a value.
 */
using VALNEVIK.Huxley.API.Enums.OnlinePayments;

namespace VALNEVIK.Huxley.API.ApplicationServices.OnlinePayments
{
    public interface IOnlinePaymentSettingsContainer
    {
        OnlinePaymentsRegistrationStatus OnlinePaymentsRegistrationStatus { get; set; }
        bool OipBpayMerchantDefault { get; set; }
        bool OipMerchantDefault { get; set; }
        CustomerPaymentSurchargingRegistrationStatus OipSurchargeToggle { get; set; }
        T2pApplicationStatusType T2pApplicationStatus { get; set; }
    }
}
