using System;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
    /// <summary>A one-line transfer of money out of or into an account (spend money, receive money) as a screen edits it.</summary>
    public interface ISimpleTransferSingleLineHelperObject : IHelperObjectBase
    {
        int EventAccountId { get; set; }
        string EventId { get; set; }
        DateTime DateOccurred { get; set; }
        int? CardId { get; set; }
        int? CategoryId { get; set; }
        string Memo { get; set; }
        decimal EventAmount { get; set; }
        int LineAccountId { get; set; }
        int? TaxCodeId { get; set; }
        int? JobId { get; set; }
    }
}
