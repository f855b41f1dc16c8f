/*
 * Holds the online payment settings for a company, filled from an IOnlinePaymentSettingsResult
 * whose nullable values are replaced by fixed defaults.
 */
using System;
using VALNEVIK.Huxley.API.ApplicationServices.OnlinePayments;
using VALNEVIK.Huxley.API.Enums.OnlinePayments;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container;

[Serializable]
public class OnlinePaymentSettingsContainer : IOnlinePaymentSettingsContainer
{
    /// <summary>
    /// Leaves every property at its type's default, which for OipMerchantDefault is false rather
    /// than the true used when mapping a result.
    /// </summary>
    public OnlinePaymentSettingsContainer()
    {
    }

    /// <summary>
    /// The argument must not be null, since every property is read from it. Missing values fall
    /// back to NotRegistered, false for OipBpayMerchantDefault, true for OipMerchantDefault and
    /// NotSet for the surcharge toggle. T2pApplicationStatus is copied with no default.
    /// </summary>
    public OnlinePaymentSettingsContainer(IOnlinePaymentSettingsResult onlinePaymentsRegistrationStatus)
    {
        OnlinePaymentsRegistrationStatus = onlinePaymentsRegistrationStatus.OnlinePaymentsRegistrationStatus ?? OnlinePaymentsRegistrationStatus.NotRegistered;
        OipBpayMerchantDefault = onlinePaymentsRegistrationStatus.OipBpayMerchantDefault ?? false;
        OipMerchantDefault = onlinePaymentsRegistrationStatus.OipMerchantDefault ?? true;
        OipSurchargeToggle = onlinePaymentsRegistrationStatus.SurchargeDefault ?? CustomerPaymentSurchargingRegistrationStatus.NotSet;
        T2pApplicationStatus = onlinePaymentsRegistrationStatus.T2pApplicationStatus;
    }

    public OnlinePaymentsRegistrationStatus OnlinePaymentsRegistrationStatus { get; set; }
    public bool OipBpayMerchantDefault { get; set; }
    public bool OipMerchantDefault { get; set; }
    public CustomerPaymentSurchargingRegistrationStatus OipSurchargeToggle { get; set; }
    public T2pApplicationStatusType T2pApplicationStatus { get; set; }
}
