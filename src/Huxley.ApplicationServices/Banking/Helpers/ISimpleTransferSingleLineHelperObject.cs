namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
    /// <summary>A one-line transfer of money out of or into an account (spend money, receive money) as a screen edits it.</summary>
    public interface ISimpleTransferSingleLineHelperObject : ISimpleTransferHelperObject
    {
        int LineAccountId { get; set; }
        int? TaxCodeId { get; set; }
        int? JobId { get; set; }
    }
}
