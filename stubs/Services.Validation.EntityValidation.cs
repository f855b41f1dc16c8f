// Stand-in for the business layer's entity validation (VALNEVIK.Huxley.Services.Validation.EntityValidation): its rules are not
// rebuilt (as the validation stand-in, they find nothing wrong); the item transaction checks read the item's transactions through
// its repository, which the stand-in does not hand out, so they find none.
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.BusinessLayer.API.Repositories;
using VALNEVIK.Huxley.ValidationFramework;

namespace VALNEVIK.Huxley.Services.Validation.EntityValidation
{
    public static class AccountValidation
    {
        public static bool ValidationOpeningBalance(object businessObject, BusinessRuleArgs e)
        {
            return true;
        }
    }

    public static class ItemValidation
    {
        public static bool HasSalesOrPurchases(IDataSession session, int itemId, IItemRepository repository)
        {
            return false;
        }

        public static bool HasJournalEntries(IDataSession session, int itemId, int inventoriedItemId, IItemRepository repository, IEnumerable<int> excludedEventIds)
        {
            return false;
        }
    }
}
