namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
    /// <summary>A bank fee paid out of an account, as the bank register records it.</summary>
    public interface IPayBillHelperObject : ISimpleTransferHelperObject
    {
    }
}
