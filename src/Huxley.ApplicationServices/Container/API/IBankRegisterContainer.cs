/*
 * Each of the four new-helper properties is mirrored by a property holding that helper's business
 * rule descriptors. Account balance and last event ids live in a separate nested container reached
 * through AccountContainer.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Banking.Helpers;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>The bank register: new spend money, receive money, sale and purchase helpers and their rules, and the one to save on the account.</summary>
    public interface IBankRegisterContainer : IObjectContainer
    {
        ISpendMoneyHelperObject NewSpendMoneyHelperObject { get; set; }
        IReceiveMoneyHelperObject NewReceiveMoneyHelperObject { get; set; }
        ISaleHelperObject NewSaleHelperObject { get; set; }
        IPurchaseHelperObject NewPurchaseHelperObject { get; set; }
        IEnumerable<IBusinessRuleDescriptor> SpendMoneyHelperRules { get; set; }
        IEnumerable<IBusinessRuleDescriptor> ReceiveMoneyHelperRules { get; set; }
        IEnumerable<IBusinessRuleDescriptor> SaleHelperRules { get; set; }
        IEnumerable<IBusinessRuleDescriptor> PurchaseHelperRules { get; set; }
        /// <summary>
        /// Typed as ISimpleTransferHelperObject rather than as any one of the four helper
        /// interfaces above.
        /// </summary>
        ISimpleTransferHelperObject HelperObjectToSave { get; set; }
        /// <summary>
        /// Has only a getter, so callers cannot replace the list itself; any change goes through
        /// the returned IList.
        /// </summary>
        IList<IAccount> CheckingAccountList { get; }
        int EventAccountId { get; set; }
        string CardName { get; set; }
        string LastEventIdRead { get; set; }
        string SalesLineDescription { get; set; }
        string StatementText { get; set; }
        /// <summary>
        /// Balance and the last cash payment and receipt ids are read from this nested container
        /// rather than from properties here.
        /// </summary>
        IBankRegisterAccountContainer AccountContainer { get; set; }
    }
}
