using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.API.Services.Combine;
using VALNEVIK.Huxley.Services.API.Validation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	/// <summary>
	/// Combines two cards described by a CardPair after validating the pair.
	/// </summary>
	[BusinessLayer.Framework.Core.RegisterProfiledType(typeof (ICombinedCardsContainerService), ProductCode.InfoHub, ComplianceRegion.Australia)]
	[ServiceModel.EndpointContract(typeof (ICombinedCardsContainerService))]
	public class CombinedCardsContainerService : ObjectContainerBusinessServiceBase
	        <CombinedCardsContainer, ICombinedCardsContainer>, ICombinedCardsContainerService
	{
		#region Implementation of ICombinedCardsContainerService

		private Services.API.Combine.ISAPICombineCardsService _combinedCardsService;

		public CombinedCardsContainerService(Huxley.API.Core.ICompanyFile cf) : base(cf)
		{
		}

		#endregion

		protected override void SetupCompositeObject(CompositeObjectBase<CombinedCardsContainer> composite)
		{
			base.SetupCompositeObject(composite);
			// Company lookup values are added to the composite returned to the client.
			SetLookupValues(composite, SetType.Company);
		}

		/// <summary>
		/// Setup new card container
		/// </summary>
		/// <param name="container"></param>
		public override void SetupContainerObjectNewContainer(CombinedCardsContainer container)
		{
			base.SetupContainerObjectNewContainer(container);
            container.CardPair = GetCombinedCardsService().GetNewCardPair();
		}

		protected override void PreValidateContainer(ICombinedCardsContainer container)
		{
			if (container.CardPair == null)
			{
				throw new System.ArgumentException("You must provide an card pair to process", "container");
			}
		}

		/// <summary>
		/// Attempts to save the container specified within a transaction.
		/// </summary>
		/// <param name="session">Data to operate on.</param>
		/// <param name="context">Validation context.</param>
		/// <param name="container">The container to process</param>
		/// <param name="ignoreWarnings">True to ignore warnings.</param>
		/// <returns>The result of the save operation</returns>
		protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, ICombinedCardsContainer container, bool ignoreWarnings)
		{
			var validationResult = new List<IValidationResult>();
			var cardPair = container.CardPair;
			// With no card pair, nothing is combined and an empty result list is returned.
			if (cardPair == null) return validationResult;
			// On any validation error this throws HuxleyValidationException rather than returning
			// the errors.
			ValidateCardPair(container, validationResult, session, context);
			// Warnings stop the combine unless ignoreWarnings is true. Otherwise they are returned
			// along with the combine.
			if (!ignoreWarnings && validationResult.Any(x => x.Severity == Severity.Warning)) return validationResult;
			GetCombinedCardsService().CombineCards(session, cardPair);
			return validationResult;
		}

		/// <summary>
		/// Validates the <paramref name="container"/>, adding any results 
		/// to <paramref name="validationResults"/>
		/// </summary>
		/// <param name="container">The container to validate</param>
		/// <param name="validationResults">The list to append validation results to</param>
		/// <param name="session">The current data context</param>
		/// <param name="context">The validation context</param>
		private void ValidateCardPair(ICombinedCardsContainer container, IEnumerable<IValidationResult> validationResults, IDataContext session, IValidationContext context)
		{
			// A null result from ValidateObject is treated as no results.
			var cardPairResults = ValidateObject(container.CardPair, session, context) ?? Enumerable.Empty<IValidationResult>();
			var allResults = validationResults.Concat(cardPairResults).ToList();
			// Results are copied back only when the caller passed a List. With any other sequence
			// the caller sees none of them, but errors still throw.
			var resultList = validationResults as List<IValidationResult>;
			if (resultList != null)
			{
				// allResults already includes the earlier entries, so the list is cleared first to
				// avoid duplicating them.
				resultList.Clear();
				resultList.AddRange(allResults);
			}
			// Check for validation errors, which must be corrected before we can proceed
			if (allResults.Count(x => x.Severity == Severity.Error) > 0)
			{
				throw new HuxleyValidationException(allResults);
			}
		}


		private Services.API.Combine.ISAPICombineCardsService GetCombinedCardsService()
		{
			// The created ICombineCardsService must also implement ISAPICombineCardsService.
			// Otherwise the first call throws InvalidCastException.
			return _combinedCardsService ??
				   (_combinedCardsService = (Services.API.Combine.ISAPICombineCardsService) CreateService<ICombineCardsService>());
		}
	}
	
}
