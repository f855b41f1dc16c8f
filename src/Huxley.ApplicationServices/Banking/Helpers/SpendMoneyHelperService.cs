using System;using System.Linq;using System.Collections.Generic;using System.Runtime.CompilerServices;using VALNEVIK.Huxley.API.Entities;using VALNEVIK.Huxley.ApplicationServices.Core;using VALNEVIK.Huxley.ServiceModel.Common.ServiceValidation;using VALNEVIK.Huxley.API;using VALNEVIK.Huxley.BusinessLayer.Framework.Core;using VALNEVIK.Huxley.API.Configuration;using VALNEVIK.Huxley.API.Services.Core;using VALNEVIK.Huxley.API.Core.Validation;using VALNEVIK.Huxley.API.Services;using VALNEVIK.Huxley.BusinessServices.Services.Common.Core;using VALNEVIK.Huxley.BusinessServices.Common;using VALNEVIK.Huxley.ValidationFramework;using VALNEVIK.Huxley.BusinessServices.CachedConfiguration.Entities;using VALNEVIK.Huxley.API.Services.Accounting;using VALNEVIK.Huxley.ServiceModel;using VALNEVIK.Huxley.API.Core;using VALNEVIK.Huxley.API.Services.Entities;using VALNEVIK.Huxley.Utilities.Context;using VALNEVIK.Huxley.Presentation.API;using PresentationEntities = VALNEVIK.Huxley.Presentation.API.PresentationEntities;
// ReSharper disable CheckNamespace

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
	/// <summary>
	/// Implementation of the service that provides access and functionality for the spend money helper service and handles all forms of validation against it
	/// </summary>
	/// <example>
	/// SpendMoneyHelperObject spendMoneyHelper = new SpendMoneyHelperObject();
	/// IEnumerable&lt;IValidationResult &gt;results;
	/// spendMoneyHelper.SimpleTransferSingleLineHelper.EventAmount = accountBalance -1;
	/// spendMoneyHelper.SimpleTransferSingleLineHelper.LineAccountId = 100010;
	/// spendMoneyHelper.SimpleTransferSingleLineHelper.LineDescription = "test for create";
	/// spendMoneyHelper.Text01 = "STC";
	/// spendMoneyHelper.SimpleTransferHelper.DateOccurred = DateTime.Parse("11/7/2012");
	/// Prepare Service-&gt; ISpendMoneyHelperService helperService = service.GetService&lt;ISpendMoneyHelperService &gt;("CompanyFile");
	/// helperService.Process(spendMoneyHelper,out results);
	/// </example>
	[EndpointContract(typeof(ISpendMoneyHelperService) )]
	[RegisterProfiledType(typeof(ISpendMoneyHelperService), ProductCode.Valnevik, ComplianceRegion.Nz)]
	public class SpendMoneyHelperService: HelperObjectServiceBase<SpendMoneyHelperObject>, ISpendMoneyHelperService
	{
		/// <summary>
		/// Each pair is {helper property, event property}. Per-property validation maps the helper
		/// name to the event name, and GetHelperObjectProperty maps back. A helper property missing
		/// from this table never gets per-property results or rule descriptors.
		/// </summary>
		private readonly string[][] _cashPaymentEventMap =
		{
			new[] {"DateOccurred", "DateOccurred"},
			new[] {"CardId", "CardId"},
			new[] {"CategoryId", "CategoryId"},
			new[] {"Memo", "Memo"},
			new[] {"EventAccountId", "AccountId"},
			new[] {"Text01", "Text01"},
			new[] {"EventId", "EventId"}
		};

		/// <summary>
		/// The line map is kept apart from the event map because both entities have an AccountId.
		/// LineAccountId goes to the line's AccountId, while EventAccountId goes to the event's
		/// AccountId.
		/// </summary>
		private readonly string[][] _cashPaymentEventLineMap =
		{
			new[] {"LineAccountId", "AccountId"},
			new[] {"EventAmount", "Amount"},
			new[] {"TaxCodeId", "TaxCodeId"},
			new[] {"JobId", "JobId"},
			new[] {"LineDescription", "Description"}
		};


		public SpendMoneyHelperService(ICompanyFile company) : base(company)
		{

		}

		/// <summary>
		/// Any error throws. Warnings alone return false without saving. The item is saved only
		/// when validation returns nothing at all.
		/// </summary>
		public bool Process(ISpendMoneyHelperObject spendMoney, out IEnumerable<IValidationResult> validationResults)
		{
			validationResults = Validate(spendMoney);
			if( validationResults.Any(x => x.Severity == Severity.Error) )
			{
				throw new HuxleyValidationException(validationResults);
			}

			if( validationResults.Any() )
				return false;

			// The single-argument overload saves without validating again.
			Process(spendMoney);
			return true;
		}

		/// <summary>
		/// Processes and saves the specified spend money helper object.
		/// </summary>
		/// <param name="spendMoney">The spend money helper object.</param>
		/// <returns>True for successful save, false otherwise.</returns>
		public bool Process(ISpendMoneyHelperObject spendMoney)
		{
			var service = GetCashPaymentService();
			var cashPaymentEvent = ConvertHelperToEvent(spendMoney);
			service.InsertItem(cashPaymentEvent);
			return true;
		}


		public ISpendMoneyHelperObject GetNewItem()
		{
			return new SpendMoneyHelperObject();
		}



		public IEnumerable<IJournalTransaction> PreviewJournal(ISpendMoneyHelperObject spendMoney)
		{
			var cashPayment = CreateInternalEvent(spendMoney);
			CreateInternalEventLine(spendMoney, cashPayment);
			var service = GetCashPaymentService();

			return service.PreviewEvent(cashPayment);
		}

		/// <summary>
		///	This method wraps the Spend Money event creation with the helper object. This method
		///	can be used for UI and integration purpose.
		/// </summary>
		/// <param name="helper">Spend Money helper containing all the necessary payment details.</param>
		/// <returns>Cash Payment event containg all the details which are required to be saved/printed.</returns>
		public ICashPaymentEvent ConvertHelperToEvent(ISpendMoneyHelperObject helper)
		{
			var cashPayment = CreateInternalEvent(helper);
			CreateInternalEventLine(helper, cashPayment);

		  // ConvertEventToHelper reads this flag to decide whether to add the line's effective tax
		  // back into EventAmount.
		  cashPayment.Properties.Add(EventPropertyKeys.IsTaxInclusiveOnScreen, new PropertyObject(true));

			return cashPayment;
		}

		/// <summary>
		/// Converts an instance of <see cref="ICashPaymentEvent"/> to an instance of <see cref="ISpendMoneyHelperObject"/>
		/// </summary>
		/// <param name="evt">Spend Money event to be converted.</param>
		/// <returns>Spend Money Helper object</returns>
		public ISpendMoneyHelperObject ConvertEventToHelper(ICashPaymentEvent evt)
		{
			var helper = GetNewItem();

			if (evt != null)
			{
				helper.EventAccountId = (int)evt.AccountId;
				helper.EventId = evt.EventId;
				helper.DateOccurred = evt.DateOccurred;
				helper.CardId = evt.CardId;
				helper.CategoryId = evt.CategoryId;
				helper.Memo = evt.Memo;
				helper.Text01 = evt.Text01;
				// The card's bank detail is used only when the event has no Text01 of its own.
				// This mirrors the fallback in CreateInternalEvent, so the two should be changed
				// together.
				if (helper.CardId.HasValue && string.IsNullOrEmpty(evt.Text01))
				{
					var card = GetCardService().GetItemById(helper.CardId.Value);
					if (card != null)
					{
						if (card.Type == CardType.Supplier && !string.IsNullOrEmpty((card as ISupplier).PaymentDetails.BankDetails.Detail1))
						{
							helper.Text01 = (card as ISupplier).PaymentDetails.BankDetails.Detail1;
						}
						if (card.Type == CardType.Employee && (card as IEmployee).PayAllocations.Count > 0 && (card as IEmployee).PayAllocations[1].BankingDetails != null && !string.IsNullOrEmpty((card as IEmployee).PayAllocations[1].BankingDetails.Detail1))
						{
							helper.Text01 = (card as IEmployee).PayAllocations[1].BankingDetails.Detail1;
						}
					}
				}

				// Line fields are copied only for a non-zero amount with a real account. Otherwise
				// the helper keeps its default line values.
				if (evt.Amount.Value != 0 && !evt.Lines[0].AccountId.IsNew())
				{
					GetCashPaymentService().GetNewLine();
					helper.LineAccountId = (int)evt.Lines[0].AccountId;
					helper.EventAmount = evt.Lines[0].Amount.Value;

					var tt = evt.Lines[0].TaxTransaction;
					if (evt.Properties.ContainsKey(EventPropertyKeys.IsTaxInclusiveOnScreen) && evt.Properties[EventPropertyKeys.IsTaxInclusiveOnScreen].ToBool() && tt != null)
					{
						// This turns the stored line amount back into the on-screen figure. For
						// example, a line amount of 100 with an effective tax of 15 gives an
						// EventAmount of 115.
						helper.EventAmount += tt.EffectiveTaxAmount.Value;
					}

					helper.JobId = evt.Lines[0].JobId;
					helper.LineDescription = evt.Lines[0].Description;

					if (tt != null)
						helper.TaxCodeId = tt.TaxCodeId;
				}
			}

			return helper;
		}

		protected ICashPaymentService GetCashPaymentService()
		{
			return CompanyFile.Application.CreateService<ICashPaymentService>(CompanyFile);
		}

		/// <summary>
		/// Builds an unsaved event from the helper. A null helper yields the blank event from the
		/// cash payment service.
		/// </summary>
		private ICashPaymentEvent CreateInternalEvent(ISpendMoneyHelperObject helper)
		{
			//Get a new spend money event from the cash payment service.
			var cashPayment = GetCashPaymentService().GetNewItem();

			//if no helper is specified then just return a empty spend money event
			if (helper == null)
				return cashPayment;

			cashPayment.AccountId = helper.EventAccountId;
			cashPayment.EventId = helper.EventId;

			cashPayment.DateOccurred = helper.DateOccurred;
			cashPayment.CardId = helper.CardId;
			cashPayment.CategoryId = helper.CategoryId;
			cashPayment.Memo = helper.Memo;
			cashPayment.Text01 = helper.Text01;

			// The cheque-printed default comes from the current user's preferences, since the
			// helper has no such field.
			var preferences = CompanyFile.Application.CreateService<IUserPreferencesService>(CompanyFile).GetPreferences(CompanyFile.CurrentUser.Id);
			cashPayment.ChequeAlreadyPrinted = preferences.DefaultChequeAlreadyPrinted;

			if (cashPayment.CardId.HasValue && string.IsNullOrEmpty(helper.Text01))
			{
				var card = GetCardService().GetItemById(cashPayment.CardId.Value);
				if (card != null)
				{
					if (card.Type == CardType.Supplier && !string.IsNullOrEmpty((card as ISupplier).PaymentDetails.BankDetails.Detail1))
					{
						cashPayment.Text01 = (card as ISupplier).PaymentDetails.BankDetails.Detail1;
					}
					if (card.Type == CardType.Employee && (card as IEmployee).PayAllocations.Count > 0 && (card as IEmployee).PayAllocations[1].BankingDetails != null && !string.IsNullOrEmpty((card as IEmployee).PayAllocations[1].BankingDetails.Detail1))
					{
						cashPayment.Text01 = (card as IEmployee).PayAllocations[1].BankingDetails.Detail1;
					}
				}
			}

			// The address is filled only when the event has none. Individuals get "Name2 Name",
			// trimmed so an empty part leaves no stray space. For example, "Jo" and "Smith" give
			// "Jo Smith", then a new line, then the shipping address. Other cards use CompanyName.
			if (cashPayment.CardId.HasValue && string.IsNullOrEmpty(cashPayment.Address))
			{
				var card = GetCardService().GetItemById(cashPayment.CardId.Value);
				if (card != null)
				{
					string name;
					if (card.IsIndividual)
					{
						name = string.Format("{0} {1}", card.Name2, card.Name).Trim();
					}
					else
					{
						name = card.CompanyName;
					}

					cashPayment.Address = name + Environment.NewLine + card.ShippingAddress;
				}
			}

			return cashPayment;
		}

		/// <summary>
		/// Copies the data objects from the helper objects into business objects.
		/// </summary>
		/// <remarks>
		/// This will not copy the data object if it contains default data (e.g. an invoice object with an amount of 0 and a default account number).
		/// </remarks>
		private ICashPaymentEventLine CreateInternalEventLine(ISpendMoneyHelperObject helper, ICashPaymentEvent cashPaymentEvent)
		{
			// Don't create the line if it doesn't exist.
			if (helper.EventAmount == 0 && helper.LineAccountId.IsNew())
			{
				// No line is built only when both the amount is zero and the account is new.
				// Either one set is enough to create a line. The null is passed on to Validate,
				// which treats it as nothing to check.
				return null;
			}

			var service = GetCashPaymentService();
			var cashPaymentLine = service.GetNewLine();
			cashPaymentLine.AccountId = helper.LineAccountId;
			cashPaymentLine.Amount.Value = helper.EventAmount;
			cashPaymentLine.JobId = helper.JobId;
			cashPaymentLine.Description = helper.LineDescription;

			cashPaymentEvent.Lines.Add(cashPaymentLine);

			if (helper.TaxCodeId != null)
			{
				var taxcode = GetTaxCodeService().GetItemById(helper.TaxCodeId.Value);
				// The line's position is taken after Add, because SetTax addresses the line by
				// index.
				var lineNumber = cashPaymentEvent.Lines.IndexOf(cashPaymentLine);

				cashPaymentEvent = service.SetTax(cashPaymentEvent, lineNumber, taxcode, helper.EventAmount);
				// The line is re-read from the event that SetTax returns, so the returned line
				// carries the tax result.
				cashPaymentLine = (ICashPaymentEventLine)cashPaymentEvent.Lines[lineNumber];
			}

			return cashPaymentLine;
		}

		protected ITaxCodeService GetTaxCodeService()
		{
			return CompanyFile.Application.CreateService<ITaxCodeService>(CompanyFile);
		}

		protected ICardService GetCardService()
		{
			return CompanyFile.Application.CreateService<ICardService>(CompanyFile);
		}

		/// <summary>
		/// Validates one helper property by running its mapped event and line properties. A
		/// property that appears in neither map yields no results.
		/// </summary>
		protected override IEnumerable<IValidationResult> OnValidate(IHelperObjectBase helper, string helperPropertyName)
		{
			var spendMoneyHelper = (ISpendMoneyHelperObject)helper;
			var cashPaymentEvent = CreateInternalEvent(spendMoneyHelper);
			var cashPaymentLine = CreateInternalEventLine(spendMoneyHelper, cashPaymentEvent);

			return Validate(cashPaymentEvent, helperPropertyName, _cashPaymentEventMap)
					.Concat(Validate(cashPaymentLine, helperPropertyName, _cashPaymentEventLineMap))
					.ToList();
		}

		private IEnumerable<IValidationResult> Validate(object entity, string helperPropertyName, IEnumerable<string[]> map)
		{
			// A missing line gives no results rather than failing.
			if (entity == null)
			{
				return Enumerable.Empty<IValidationResult>();
			}

			return map.Where(p => p[0] == helperPropertyName)
					.Select(p => p[1])
					.SelectMany(property => Validate(entity, property));
		}

		/// <summary>
		/// Runs full validation on the built event. Each result is then renamed to the matching
		/// helper property and re-pointed at the helper. This lets callers bind the messages to
		/// helper fields.
		/// </summary>
		protected override IEnumerable<IValidationResult> OnValidate(IHelperObjectBase helper)
		{
			var spendMoneyHelper = (ISpendMoneyHelperObject)helper;
			var validationResults = new List<IValidationResult>();
			var cashPaymentEvent = CreateInternalEvent(spendMoneyHelper);
			CreateInternalEventLine(spendMoneyHelper, cashPaymentEvent);

			foreach (var validationResult in Validate(cashPaymentEvent))
			{
				if (validationResult.BusinessObject is ICashPaymentEvent)
				{
					validationResult.PropertyName = GetHelperObjectProperty(_cashPaymentEventMap, validationResult.PropertyName);
				}

				if (validationResult.BusinessObject is ICashPaymentEventLine)
				{
					validationResult.PropertyName = GetHelperObjectProperty(_cashPaymentEventLineMap, validationResult.PropertyName);
				}

				if (validationResult.BusinessObject is ITaxTransaction)
				{
					// Tax transaction results are reported against TaxCodeId, since the helper
					// exposes tax only through that code.
					validationResult.PropertyName = "TaxCodeId";
				}

				validationResult.BusinessObject = helper;

				validationResults.Add(validationResult);
			}

			return validationResults;
		}

		/// <summary>
		/// Only rules on mapped event and line properties are exposed, and each is renamed to its
		/// helper property.
		/// </summary>
		protected override IEnumerable<IBusinessRuleDescriptor> GetInternalValidationRules()
		{
			var descriptors = new List<IBusinessRuleDescriptor>();
			foreach( var brd in GetValidationService().GetValidationRules(typeof(ICashPaymentEvent)).Where(brd => _cashPaymentEventMap.Select(pair => pair[1]).Contains(brd.PropertyName)) )
			{
				descriptors.Add(new BusinessRuleDescriptor(brd, typeof(ISpendMoneyHelperObject), GetHelperObjectProperty(_cashPaymentEventMap, brd.PropertyName)));
			}
			foreach( var brd in GetValidationService().GetValidationRules(typeof(ICashPaymentEventLine)).Where(brd => _cashPaymentEventLineMap.Select(pair => pair[1]).Contains(brd.PropertyName)) )
			{
				descriptors.Add(new BusinessRuleDescriptor(brd, typeof(ISpendMoneyHelperObject), GetHelperObjectProperty(_cashPaymentEventLineMap, brd.PropertyName)));
			}
			return descriptors;
		}

		/// <summary>
		/// Get the print advice summary for SpendMoney.
		/// </summary>
		/// <param name="cardId">filter with card id</param>
		///<param name="chequeFromId">startingNumber for sorting</param>
		/// <param name="chequeToId">endingNumber for sorting</param>
		///<param name="customListValue1">Custom List1 to filter</param>
		/// <param name="customListValue2">Custom List 2 to filter</param>
		/// <param name="customListValue3">Custom List 3 to filter</param>
		///<param name="fromDate">Date for filter</param>
		///<param name="toDate">Date for filter</param>
		///<param name="identifiers">To get only selected items</param>
		/// <param name="selectUnprintedOnly">filter to select Unprinted only </param>
		/// <returns>Listof PrintAdvicesEmailSummaries.</returns>
		public IEnumerable<PresentationEntities.IPrintAdvicesEmailSummary> GetPrintAdviceEmailSummaryForSpendMoney(int? cardId, string chequeFromId, string chequeToId,
																	  int? customListValue1, int? customListValue2, int? customListValue3,
																	  DateTime? fromDate, DateTime? toDate, string identifiers, bool selectUnprintedOnly)
		{
			// Returns null, not an empty list, when the presentation service cannot be created, so
			// callers must check for null.
			var service = Application.CreateService<Presentation.API.IPresentationPrintEmailService>(CompanyFile);

			return service != null
				? service.GetPrintAdviceEmailSummaryForCashPayments(cardId, chequeFromId, chequeToId, customListValue1, customListValue2, customListValue3,
																		  fromDate, toDate, identifiers, selectUnprintedOnly, EventPropertyKeys.CreatedByScreen, "206")
				: null;
		}


		/// <summary>
		/// Get the print advice summary for SpendMoney.
		/// </summary>
		/// <param name="cardId">filter with card id</param>
		///<param name="chequeFromId">startingNumber for sorting</param>
		/// <param name="chequeToId">endingNumber for sorting</param>
		///<param name="customListValue1">Custom List1 to filter</param>
		/// <param name="customListValue2">Custom List 2 to filter</param>
		/// <param name="customListValue3">Custom List 3 to filter</param>
		///<param name="fromDate">Date for filter</param>
		///<param name="toDate">Date for filter</param>
		///<param name="identifiers">To get only selected items</param>
		/// <param name="selectUnprintedOnly">filter to select Unprinted only </param>
		/// <returns>Listof PrintAdvicesSummaries.</returns>
		public IEnumerable<PresentationEntities.IPrintAdvicesSummary> GetPrintAdviceSummaryForSpendMoney(int? cardId, string chequeFromId, string chequeToId,
																	  int? customListValue1, int? customListValue2, int? customListValue3,
																	  DateTime? fromDate, DateTime? toDate, string identifiers, bool selectUnprintedOnly)
		{
			// Returns null, not an empty list, when the presentation service cannot be created, as
			// in GetPrintAdviceEmailSummaryForSpendMoney.
			var service = Application.CreateService<Presentation.API.IPresentationPrintEmailService>(CompanyFile);

			return service != null
				? service.GetPrintAdviceSummaryForCashPayments(cardId, chequeFromId, chequeToId, customListValue1, customListValue2, customListValue3,
																		  fromDate, toDate, identifiers, selectUnprintedOnly, EventPropertyKeys.CreatedByScreen, "206")
				: null;
		}
	}
}
