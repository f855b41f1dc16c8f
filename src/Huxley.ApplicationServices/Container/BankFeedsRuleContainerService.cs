/*
 * Loads, edits and saves one bank feed rule through a rule container. Setup runs a fixed series of
 * base setup steps, and loading by id puts the rule, with its accounts, allocations and
 * conditions, into BankFeedRule. Processing saves that rule through the rule service and then
 * hands over to the base processing. The two ProcessContainer overloads also return the
 * container's rule to the caller.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	using VALNEVIK.Huxley.API.BankFeeds;
	using VALNEVIK.Huxley.API.Configuration;
	using VALNEVIK.Huxley.API.Core;
	using VALNEVIK.Huxley.API.Core.Validation;
	using VALNEVIK.Huxley.API.Enums;
	using VALNEVIK.Huxley.API.Services.BankFeeds;
	using VALNEVIK.Huxley.ApplicationServices.Container.API;
	using VALNEVIK.Huxley.ApplicationServices.Core;
	using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
	using VALNEVIK.Huxley.DataAccessLayer.Data;
	using VALNEVIK.Huxley.ServiceModel;
	using VALNEVIK.Huxley.Services.API.Validation;
	using System.Collections.Generic;
	using System.Linq;
	using VALNEVIK.Huxley.DataAccessLayer.ObjectContainer;

	[RegisterProfiledType(typeof(IBankFeedsRuleContainerService), ProductCode.VALNEVIK, ComplianceRegion.AU)]
	[EndpointContract(typeof(IBankFeedsRuleContainerService))]
	public class BankFeedsRuleContainerService :
		ObjectContainerBusinessServiceBase<BankFeedsRuleContainer, IBankFeedsRuleContainer>,
		IBankFeedsRuleContainerService
	{
		public BankFeedsRuleContainerService(ICompanyFile cf)
			: base(cf)
		{
		}

		private IBankFeedRuleService _bankFeedRuleService;

		/// <summary>
		/// Created on first access and cached in the field, so every method on this instance shares
		/// one rule service.
		/// </summary>
		private IBankFeedRuleService BankFeedRuleService => _bankFeedRuleService ?? (_bankFeedRuleService = CreateService<IBankFeedRuleService>());

		protected override void SetupCompositeObject(CompositeObjectBase<BankFeedsRuleContainer> composite)
		{
			base.SetupCompositeObject(composite);
			SetDefaultAccounts(composite);
			SetCompanyPreferences(composite);
			SetLookupValues(composite, SetType.BankFeedLocation);
			SetLookupValues(composite, SetType.BankFeedJob);
			SetLookupValues(composite, SetType.TradingCurrency);
			SetLookupValues(composite, SetType.Location);
			SetLookupValues(composite, SetType.Job);
		}

		protected override void SetupContainerObjectById(BankFeedsRuleContainer container, int id)
		{
			base.SetupContainerObjectById(container, id);
			var bankFeedRules = BankFeedRuleService.GetRuleByIdWithAccountsAllocationsConditions(new[] { id });
			// The service is given a one-element id list; if no rule matches, BankFeedRule becomes
			// null and nothing is thrown here.
			container.BankFeedRule = bankFeedRules.FirstOrDefault();
		}

		protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IBankFeedsRuleContainer container, bool ignoreWarnings)
		{
			// The rule is saved before the base processing runs, so if the save throws, the base
			// step never runs.
			BankFeedRuleService.SaveChanges(container.BankFeedRule);

			return base.PerformProcessing(session, context, container, ignoreWarnings);
		}

		public void ProcessContainer(IBankFeedsRuleContainer container, out IBankFeedRule updatedRule)
		{
			try
			{
				ProcessContainer(container);
			}
			finally
			{
				// Assigned in finally so the out value is set whether ProcessContainer returns or
				// throws; it is the container's own rule object, the same one passed to
				// SaveChanges.
				updatedRule = container.BankFeedRule;
			}
		}

		public bool ProcessContainer(IBankFeedsRuleContainer container, out IEnumerable<IValidationResult> results, out IBankFeedRule updatedRule)
		{
			try
			{
				return base.ProcessContainer(container, out results);
			}
			finally
			{
				// Same pattern as the overload above; the boolean and the validation results come
				// from the base ProcessContainer.
				updatedRule = container.BankFeedRule;
			}
		}
	}
}
