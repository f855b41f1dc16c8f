// Stand-in for the product's API model (VALNEVIK.Huxley.API.Enums.OnlinePayments).

namespace VALNEVIK.Huxley.API.Enums.OnlinePayments
{
    public enum OnlinePaymentsRegistrationStatus
    {
        NotRegistered,
        Active
    }

    public enum CustomerPaymentSurchargingRegistrationStatus
    {
        NotSet
    }

    public enum T2pApplicationStatusType
    {
    }
}
