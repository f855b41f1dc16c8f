namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
    /// <summary>A one-line bill paid at once, as the bank register enters it.</summary>
    public interface IPurchaseHelperObject : ISimpleTransferWithPaymentHelperObject
    {
        string LineDescription { get; set; }
    }
}
