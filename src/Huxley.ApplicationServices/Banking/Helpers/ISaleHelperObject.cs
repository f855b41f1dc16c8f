namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
    /// <summary>A sale paid at once (a sale and its payment), as the bank register records it.</summary>
    public interface ISaleHelperObject : ISimpleTransferWithPaymentHelperObject
    {
        string LineDescription { get; set; }
    }
}
