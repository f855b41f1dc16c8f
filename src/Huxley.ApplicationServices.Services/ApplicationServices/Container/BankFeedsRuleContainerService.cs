/*
 * Holds one bank feed rule in a serializable container.
 */
using VALNEVIK.Huxley.API.BankFeeds;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [System.Serializable]
    public class BankFeedsRuleContainer : IBankFeedsRuleContainer
    {
        public IBankFeedRule BankFeedRule { get; set; }
    }
}
