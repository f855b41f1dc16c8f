/*
 * Fills a rule-list container with the bank feed rules, and their accounts, that the rule service
 * returns. Only the setup step is added; processing is left to the base container service.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	using VALNEVIK.Huxley.API.Configuration;
	using VALNEVIK.Huxley.API.Core;
	using VALNEVIK.Huxley.API.Services.BankFeeds;
	using VALNEVIK.Huxley.ApplicationServices.Container.API;
	using VALNEVIK.Huxley.ApplicationServices.Core;
	using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
	using VALNEVIK.Huxley.ServiceModel;
	using VALNEVIK.Huxley.DataAccessLayer.ObjectContainer;

	[RegisterProfiledType(typeof(IBankFeedsRuleListContainerService), ProductCode.VALNEVIK, ComplianceRegion.AU)]
	[EndpointContract(typeof(IBankFeedsRuleListContainerService))]
	public class BankFeedsRuleListContainerService :
		ObjectContainerBusinessServiceBase<BankFeedsRuleListContainer, IBankFeedsRuleListContainer>,
		IBankFeedsRuleListContainerService
	{
		public BankFeedsRuleListContainerService(ICompanyFile cf)
			: base(cf)
		{
		}

		private IBankFeedRuleService _bankFeedRuleService;

		private IBankFeedRuleService BankFeedRuleService => _bankFeedRuleService ?? (_bankFeedRuleService = CreateService<IBankFeedRuleService>());

		protected override void SetupCompositeObject(CompositeObjectBase<BankFeedsRuleListContainer> composite)
		{
			base.SetupCompositeObject(composite);
			// Runs after the base setup, so this assignment is the last word on BankFeedRules; the
			// rule service is created here on first use and reused afterwards by this instance.
			composite.ObjectContainer.BankFeedRules = BankFeedRuleService.GetAllRulesWithAccounts();
		}
	}
}
