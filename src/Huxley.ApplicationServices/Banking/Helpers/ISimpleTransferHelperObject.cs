using System;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
    /// <summary>A transfer of money out of or into an account (spend, receive, pay a bill, a cash sale or purchase) as a screen edits it.</summary>
    public interface ISimpleTransferHelperObject : IHelperObjectBase
    {
        int EventAccountId { get; set; }
        string EventId { get; set; }
        DateTime DateOccurred { get; set; }
        int? CardId { get; set; }
        int? CategoryId { get; set; }
        string Memo { get; set; }
        decimal EventAmount { get; set; }
    }
}
