using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>The balance of the account the bank register records on, and the next spend and receive money numbers on it.</summary>
    public interface IBankRegisterAccountContainer
    {
        IAccountBalance AccountBalance { get; set; }
        string LastEventIdCashPayment { get; set; }
        string LastEventIdCashReceipt { get; set; }
    }
}
