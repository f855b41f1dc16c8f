/*
 * Builds and checks outgoing electronic payments for a cash payment event whose lines each link to
 * an earlier spend money, pay bill, employee pay or pay liability event. Validate resolves every
 * linked event, reads its paid amount from the journal, turns it into bank payment lines and runs
 * them through a region-specific file format writer. ProcessPayment and OnlineProcess insert the
 * event inside a transaction, then either write a bank file into a byte buffer or post a batch to
 * the online payment API, choosing an auth flow from the session token's issuer. RecreateBankFile
 * rebuilds the file without inserting anything. Entity services and auth clients are created
 * lazily and cached on the instance.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Net;

using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.Entities;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.Journal;
using VALNEVIK.Huxley.Services.API.Payables;
using VALNEVIK.Huxley.Services.API.Payroll;
using VALNEVIK.Huxley.ApplicationServices.Banking.Payments.FileFormats;
using VALNEVIK.Huxley.BusinessLayer.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Payments;
using VALNEVIK.Huxley.BusinessLayer.Framework.Utilities;
using VALNEVIK.Huxley.PresentationDomain;
using VALNEVIK.Huxley.ServiceModel.Transport;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.Utilities.RestClient;
using VALNEVIK.Huxley.ValidationFramework;
using VALNEVIK.Huxley.Services.API.PayrollAU.Services;
using VALNEVIK.Huxley.Services.Core;

using Auth0.AuthenticationApi;

using Newtonsoft.Json;
using Valnevik.IdentityModel.Clients.LiveDirectory;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.API.Enums.Payroll;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.Core;
using VALNEVIK.Huxley.API.Services.Payables;
using VALNEVIK.Huxley.Utilities.RestClient.Authentication;

// ReSharper disable once CheckNamespace
namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments
{
	/// <summary>
	/// Base class for regional payment services. Subclasses supply the region name, the file format
	/// writer, account-number formatting, banking-detail completeness rules and the extra account
	/// and ABN checks. This class owns the shared flow that ties those pieces together.
	/// </summary>
	public abstract class PaymentsServiceBase : Service, VALNEVIK.Huxley.API.Services.Banking.IPaymentsService
	{
		/// <summary>
		/// Each entity-service field stays null until its property below first reads it, then holds
		/// that one instance for the life of this service object.
		/// </summary>
		private ISAPIEmployeePaymentEventService _employeePaymentService;
		private ISAPIPayLiabilityEventService _payLiabilityService;
		private ISAPICashPaymentEventService _cashPaymentService;
		private ISAPICardService _cardService;
		/// <summary>
		/// These stay null until first read, or until a test or caller injects a client through the
		/// matching setter. After that the property returns the stored value instead of building a
		/// new one from configuration.
		/// </summary>
		private IAuthenticationApiClient _valnevikIdAuthClient;
		private IAuthenticationContext _idamAuthenticationContext = null;
		private ISAPIPayBillEventService _payBillService;

		/// <summary>
		/// Sent as the target environment in the online batch, and echoed back in every online
		/// response.
		/// </summary>
		protected abstract string Region();

		public abstract IEnumerable<IBankFileFormatOptions> GetBankFormatOptions(ICashPaymentEvent paymentEvent);

		/// <summary>
		/// Validate calls this once with both dates and adds its results before it checks the
		/// pay-from account. These date results are therefore reported even when the account is
		/// missing.
		/// </summary>
		internal abstract IEnumerable<IValidationResult> ValidateFileOptions(DateTime bankProcessingDate, DateTime transmissionDate);

		/// <summary>
		/// Validate passes a null stream because it only asks the writer to validate the header and
		/// lines. ProcessPayment and RecreateBankFile pass a MemoryStream, then call ProcessLine
		/// and Flush to produce the file bytes.
		/// </summary>
		internal abstract IPaymentFileFormat GetFileFormat(IBankPaymentDetails details, Stream output, IBankFileFormatOptions bankFileFormatOptions);

		/// <summary>
		/// Used by both the card check and the employee-allocation check. A false result becomes a
		/// missing or incomplete banking-details error.
		/// </summary>
		internal abstract bool IsBankingDetailsComplete(IBankingDetails details);

		/// <summary>
		/// Used for payee lines and for the pay-from account alike, so any regional formatting
		/// applies on both sides of the file.
		/// </summary>
		internal abstract string GetAccountNumber(IBankingDetails details);

		/// <summary>
		/// Validate calls this even when bankFileFormatOptions is null, since a missing-options
		/// error does not stop validation. Implementations receive null in that case.
		/// </summary>
		internal abstract IEnumerable<IValidationResult> ValidatePaymentAccount(IAccount payFromAccount, IBankFileFormatOptions bankFileFormatOptions);

		/// <summary>
		/// Called once for each linked event that has a payee card id. As above, the options may be
		/// null.
		/// </summary>
		internal abstract IEnumerable<IValidationResult> ValidateSupplierABN(ICard payeeCard, IBankFileFormatOptions bankFileFormatOptions);

		/// <summary>
		/// ProcessPaymentTask calls this after a successful insert, passing the event's Text01 to
		/// Text03 values.
		/// </summary>
		internal abstract void UpdateAccountBankingDetails(IAccount account, string detail1, string detail2, string detail3);

		protected PaymentsServiceBase(ICompanyFile cf)
			: base(cf)
		{
		}

		/// <summary>
		/// The CreateService result is cast to the wider service interface. A service that does not
		/// implement it fails here with an InvalidCastException on first access.
		/// </summary>
		protected ISAPIEmployeePaymentEventService EmployeePaymentService => _employeePaymentService ?? (_employeePaymentService = (ISAPIEmployeePaymentEventService)CompanyFile.Application.CreateService<IEmployeePaymentEventService>(CompanyFile));

		protected ISAPIPayLiabilityEventService PayLiabilityService => _payLiabilityService ?? (_payLiabilityService = (ISAPIPayLiabilityEventService)CompanyFile.Application.CreateService<IPayLiabilityEventService>(CompanyFile));

		protected ISAPICashPaymentEventService CashPaymentService => _cashPaymentService ?? (_cashPaymentService = (ISAPICashPaymentEventService)CompanyFile.Application.CreateService<ICashPaymentService>(CompanyFile));

		protected ISAPICardService CardService => _cardService ?? (_cardService = (ISAPICardService)CompanyFile.Application.CreateService<ICardService>(CompanyFile));

		/// <summary>
		/// Auth0 authentication client for the domain in configuration. It is built on the first
		/// read only if nothing was injected through the setter.
		/// </summary>
		protected IAuthenticationApiClient ValnevikIdAuthClient
		{
			get
			{
				if (_valnevikIdAuthClient != null)
					return _valnevikIdAuthClient;

				var auth0Domain = CompanyFile.Application.ConfigurationSettings.ValnevikIdDomain;

				_valnevikIdAuthClient = new AuthenticationApiClient(auth0Domain);

				return _valnevikIdAuthClient;
			}
		}

		/// <summary>
		/// Replaces the cached client. Later reads, including token requests in the Auth0 header
		/// flow, use this instance.
		/// </summary>
		public void SetValnevikIdAuthClient(IAuthenticationApiClient valnevikIdAuthClient) => _valnevikIdAuthClient = valnevikIdAuthClient;

		/// <summary>
		/// Authentication context for the IDAM token exchange. It is built from the configured
		/// authorization server host on first read unless one was injected.
		/// </summary>
		protected IAuthenticationContext IdamAuthenticationContext
		{
			get
			{
				if (_idamAuthenticationContext != null)
					return _idamAuthenticationContext;

				var idamConfigurationSettings = CompanyFile.Application.ConfigurationSettings.IdamConfigurationSettings;

				_idamAuthenticationContext = new AuthenticationContext(idamConfigurationSettings.AuthorizationServerHost);

				return _idamAuthenticationContext;
			}
		}

		/// <summary>
		/// Replaces the cached context that PrepareIdamAuthHeaders uses to acquire tokens.
		/// </summary>
		public void SetIdamAuthenticationContext(IAuthenticationContext authenticationContext) => _idamAuthenticationContext = authenticationContext;

		protected ISAPIPayBillEventService PayBillService => _payBillService ?? (_payBillService = (ISAPIPayBillEventService)CompanyFile.Application.CreateService<IPayBillEventService>(CompanyFile));

		/// <summary>
		/// Passes no statement text. Only employee payment events read the statement text, so the
		/// other event types behave the same through either overload.
		/// </summary>
		public IBankPaymentLine NewBankPaymentLine(decimal payAmount, IBankingDetails payeeBankingDetails, IBaseTransferEvent originalEvent)
		{
			return NewBankPaymentLine(payAmount, payeeBankingDetails, originalEvent, null);
		}

		/// <summary>
		/// Returns null when the payee has no banking details, or when the event is not one of the
		/// four supported kinds. Callers treat null as "no line". Spend money and pay bill events
		/// supply particulars, code and reference from their Text01 to Text03. Pay liability events
		/// supply only particulars. Employee payments take particulars from the payee's Detail1,
		/// falling back to the statement text.
		/// </summary>
		public IBankPaymentLine NewBankPaymentLine(decimal payAmount, IBankingDetails payeeBankingDetails, IBaseTransferEvent originalEvent, string statementText)
		{
			if (payeeBankingDetails != null)
			{
				// Code and reference start as empty strings rather than null. Employee and pay
				// liability lines therefore carry empty values for these two fields.
				var code = string.Empty;
				var reference = string.Empty;
				string particulars;
				if (originalEvent is ICashPaymentEvent)
				{
					var spendOriginalEvent = originalEvent as ICashPaymentEvent;
					particulars = spendOriginalEvent.Text01;
					code = spendOriginalEvent.Text02;
					reference = spendOriginalEvent.Text03;
				}
				else if (originalEvent is IPayBillEvent)
				{
					var payBillOriginalEvent = originalEvent as IPayBillEvent;
					particulars = payBillOriginalEvent.Text01;
					code = payBillOriginalEvent.Text02;
					reference = payBillOriginalEvent.Text03;
				}
				else if (originalEvent is IEmployeePaymentEvent)
				{
					// When Detail1 is empty and the caller passed "Pay run", the particulars
					// become "Pay run". When the one-argument overload was used, particulars are
					// null.
					particulars = string.IsNullOrEmpty(payeeBankingDetails.Detail1) ? statementText : payeeBankingDetails.Detail1;
				}
				else if (originalEvent is IPayLiabilityEvent)
				{
					var liabilityOriginalEvent = originalEvent as IPayLiabilityEvent;

					particulars = liabilityOriginalEvent.Text01;
				}
				else
				{
					return null;
				}

				// The account number goes through the subclass's GetAccountNumber. The type comes
				// from GetPaymentType, which cannot throw here because the event already matched
				// one of the four supported kinds above.
				return new BankPaymentLine(payAmount)
                {
                    BankAccountName = payeeBankingDetails.AccountName,
                    BankAccountNumber = GetAccountNumber(payeeBankingDetails),
                    BSBNumber = payeeBankingDetails.BankNumber,
                    Code = code,
                    Particulars = particulars,
                    Reference = reference,
                    Memo = originalEvent.Memo,
                    Type = GetPaymentType(originalEvent)
                };
			}

			return null;
		}

		/// <summary>
		/// Turns one linked event into zero or more bank payment lines for the given amount. A
		/// supplier gets a single line. Employees may be split across several accounts by
		/// allocation. Any other card type, and any employee payment not made electronically,
		/// yields an empty list.
		/// </summary>
		public IEnumerable<IBankPaymentLine> GenerateBankPaymentLinesfromPaymentLine(ICard payeeCard, IBaseTransferEvent originalEvent, decimal paymentAmount)
		{
			var lines = new List<IBankPaymentLine>();

			// This case is tested before payeeCard is touched. An Australian payroll employee
			// payment may have no card id, and then the caller passes a null card, which the later
			// branches would dereference.
			if (CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.AustralianPayroll && originalEvent is IEmployeePaymentEvent)
			{
				var employeePaymentEvent = originalEvent as IEmployeePaymentEvent;
				if (employeePaymentEvent.PaymentMethod == PaymentMethodEmployee.ElectronicPayment)
				{
					lines.AddRange(CreatePaymentLinesForEmployeePaymentEvents(employeePaymentEvent, paymentAmount));
				}
			}
			else if (payeeCard.Type == CardType.Supplier)
			{
				var lineAmount = paymentAmount;
				var supplier = (ISupplier)payeeCard;
				var bankingDetails = supplier.PaymentDetails.BankDetails;
				var nextPaymentLine = NewBankPaymentLine(lineAmount, bankingDetails, originalEvent);
				// A null line (no supplier bank details) or a zero amount adds nothing, so the
				// list can come back empty.
				if (nextPaymentLine != null && nextPaymentLine.Amount.Value > 0)
				{
					lines.Add(nextPaymentLine);
				}
			}
			else if (payeeCard.Type == CardType.Employee)
			{

				// For an employee card, the split comes from the employee payment's own
				// allocations when the event is an employee payment. For any other event type, it
				// comes from the allocations stored on the employee card.
				var employeePaymentEvent = originalEvent as IEmployeePaymentEvent;
				if (employeePaymentEvent != null)
				{
					if (employeePaymentEvent.PaymentMethod == PaymentMethodEmployee.ElectronicPayment)
					{
						lines.AddRange(CreatePaymentLinesForEmployeePaymentEvents(employeePaymentEvent, paymentAmount));
					}
				}
				else
				{
					if (IsElectronicallyPayable((IEmployee)payeeCard))
					{
						lines.AddRange(CreatePaymentLinesForEmployee(originalEvent, paymentAmount, payeeCard));
					}
				}
			}

			return lines;
		}

		/// <summary>
		/// Defaults to true. Subclasses can override it to stop card-based allocation splits for
		/// some employees.
		/// </summary>
		protected virtual bool IsElectronicallyPayable(IEmployee employee)
		{
			return true;
		}

		/// <summary>
		/// Splits paymentAmount across the event's allocations in key order. Percentage entries
		/// take a rounded share of the full amount, and fixed entries are capped at what remains.
		/// The entry in last position always takes the whole remainder. Example: with 1000.00 split
		/// as key 1 at 10%, key 2 fixed at 300 and key 3 last, the lines come out as 100.00, 300.00
		/// and 600.00.
		/// </summary>
		private IEnumerable<IBankPaymentLine> CreatePaymentLinesForEmployeePaymentEvents(IEmployeePaymentEvent employeePaymentEvent, decimal paymentAmount)
		{
			var lines = new List<IBankPaymentLine>();
			decimal remainingAmount = paymentAmount;

			// The counter also increases for null entries, so "last" means last by position among
			// all entries, not among the usable ones.
			var allocationCounter = 0;
			string paymentStatementText = null;
			foreach (var allocation in employeePaymentEvent.EmployeePaymentEventAllocations.OrderBy(key => key.Key))
			{
                allocationCounter++;

                var lineAllocation = allocation.Value;

                if (lineAllocation == null)
                    continue;

				var lineAmount = 0m;
				var lineBankingDetails = lineAllocation.BankingDetails;

				// The statement text is fixed from the first allocation that has banking details
				// and reused for every later line. It is the Detail1 value when present, otherwise
				// localized text built around the payment date.
				if (paymentStatementText == null && lineBankingDetails != null)
				{
					paymentStatementText = string.IsNullOrEmpty(lineBankingDetails.Detail1) ? string.Format(Languages.EmployeePaymentEventService_StatementDateText, employeePaymentEvent.DateOccurred.ToShortDateString()) : lineBankingDetails.Detail1;
				}


				if (lineBankingDetails != null)
				{
					IBankPaymentLine nextPaymentLine = null;

					// The final entry ignores its own type and amount and absorbs whatever
					// rounding or earlier capping left over, so the lines add up to paymentAmount.
					if (allocationCounter == employeePaymentEvent.EmployeePaymentEventAllocations.Count)
					{
						lineAmount = remainingAmount;
						nextPaymentLine = NewBankPaymentLine(lineAmount, lineBankingDetails, employeePaymentEvent, paymentStatementText);
					}
					else if (lineAllocation.AllocationType == AllocationType.Percentage)
					{
						// The share is taken of the full paymentAmount, not the remainder. For
						// example, 1234.56 at 12.5% gives 12.3456 × 12.5 = 154.32.
						lineAmount = RoundingUtility.Round(paymentAmount / 100m * lineAllocation.AllocationAmount, 2);
						nextPaymentLine = NewBankPaymentLine(lineAmount, lineBankingDetails, employeePaymentEvent, paymentStatementText);
					}
					else if (lineAllocation.AllocationType == AllocationType.FixedAmount)
					{
						lineAmount = lineAllocation.AllocationAmount;
						// With a fixed amount of 500 and only 200 left, the line is 200 and the
						// remainder becomes 0.
						if (lineAmount > remainingAmount)
							lineAmount = remainingAmount;

						nextPaymentLine = NewBankPaymentLine(lineAmount, lineBankingDetails, employeePaymentEvent, paymentStatementText);
					}

					// The remainder shrinks only when a line is actually added. An allocation
					// without a usable line leaves its money for later entries, ending with the
					// last one.
					if (nextPaymentLine != null && nextPaymentLine.Amount.Value > 0)
					{
						lines.Add(nextPaymentLine);
						remainingAmount -= lineAmount;
					}
				}

				// The loop stops as soon as the amount is fully allocated, so later allocations
				// get no zero-value lines.
				if (remainingAmount == 0)
					break;
			}

			return lines;
		}

		/// <summary>
		/// Uses the same splitting rules as the employee-payment version, but over the employee
		/// card's PayAllocations and without statement text. The event reaching here is never an
		/// employee payment, so particulars come from the event's own Text fields.
		/// </summary>
		private IEnumerable<IBankPaymentLine> CreatePaymentLinesForEmployee(IBaseTransferEvent originalEvent, decimal paymentAmount, ICard payeeCard)
		{
			var lines = new List<IBankPaymentLine>();
			decimal remainingAmount = paymentAmount;

			var allocationCounter = 0;

			foreach (var allocation in ((IEmployee)payeeCard).PayAllocations.OrderBy(key => key.Key))
			{
				allocationCounter++;

				var lineAllocation = allocation.Value;

				if (lineAllocation == null)
					continue;

				var lineAmount = 0m;
				var lineBankingDetails = lineAllocation.BankingDetails;
				if (lineBankingDetails != null)
				{
					IBankPaymentLine nextPaymentLine = null;

					// The last allocation by position takes the remainder, counting null entries,
					// as in the employee-payment split.
					if (allocationCounter == ((IEmployee)payeeCard).PayAllocations.Count)
					{
						lineAmount = remainingAmount;
						nextPaymentLine = NewBankPaymentLine(lineAmount, lineBankingDetails, originalEvent);
					}
					else if (lineAllocation.AllocationType == AllocationType.Percentage)
					{
						// The share is taken of the full amount and rounded to two decimals. For
						// example, 25% of 800.00 is 200.00.
						lineAmount = RoundingUtility.Round(paymentAmount / 100m * lineAllocation.AllocationAmount, 2);
						nextPaymentLine = NewBankPaymentLine(lineAmount, lineBankingDetails, originalEvent);
					}
					else if (lineAllocation.AllocationType == AllocationType.FixedAmount)
					{
						lineAmount = lineAllocation.AllocationAmount;
						if (lineAmount > remainingAmount)
							lineAmount = remainingAmount;

						nextPaymentLine = NewBankPaymentLine(lineAmount, lineBankingDetails, originalEvent);
					}

					// Only added lines reduce the remainder, so a missing or zero line shifts its
					// share onto later allocations.
					if (nextPaymentLine != null && nextPaymentLine.Amount.Value > 0)
					{
						lines.Add(nextPaymentLine);
						remainingAmount -= lineAmount;
					}
				}

				if (remainingAmount == 0)
					break;
			}

			return lines;
		}

		/// <summary>
		/// Collects every problem found rather than stopping at the first. It returns early in two
		/// cases. The first is when the pay-from account cannot be found. The second is when the
		/// format options or the account's banking details are missing, which means no file writer
		/// can be built to check the header and lines.
		/// </summary>
		public IEnumerable<IValidationResult> Validate(ICashPaymentEvent paymentEvent, DateTime bankProcessingDate, DateTime transmissionDate, DateTime systemProcessingDate, IBankFileFormatOptions bankFileFormatOptions)
		{
			var validationResults = new List<IValidationResult>();

			// A missing options object is recorded as an error but does not stop validation. The
			// account and ABN validators later receive null options.
			if (bankFileFormatOptions == null)
			{
				var options = new ValidationResult
				{
					BusinessObject = paymentEvent,
					Code = ValidationCodes.BankDetailsPanelMandatoryWithDirectEntry,
					Severity = Severity.Error
				};

				validationResults.Add(options);
			}

			var accountService = (ISAPIAccountService)CompanyFile.Application.CreateService<IAccountService>(CompanyFile);
			var jtService = (ISAPIJournalService)CompanyFile.Application.CreateService<IJournalService>(CompanyFile);

			using (var unitOfWork = CompanyFile.GetSummaryDataSession(true))
			{
				// A null AccountId is looked up with the default value. A failed lookup yields a
				// null account, which is reported as AccountIsMandatory just below.
				var payFromAccount = accountService.GetItemById(unitOfWork, paymentEvent.AccountId.GetValueOrDefault());

				validationResults.AddRange(ValidateFileOptions(bankProcessingDate, transmissionDate));

				if (payFromAccount == null)
				{
					var accountMandatoryValidationResult = new ValidationResult
					{
						BusinessObject = paymentEvent,
						Code = ValidationCodes.AccountIsMandatory,
						PropertyName = "AccountId",
						Severity = Severity.Error
					};
					validationResults.Add(accountMandatoryValidationResult);
					return validationResults;
				}

				validationResults.AddRange(ValidatePaymentAccount(payFromAccount, bankFileFormatOptions));
				validationResults.AddRange(ValidateEvent(unitOfWork, paymentEvent));

				// CreateBankPaymentsDetails reads payFromAccount.BankingDetails, so the header and
				// line checks can only run when both it and the options exist.
				if (bankFileFormatOptions == null || payFromAccount.BankingDetails == null)
				{
					return validationResults;
				}

				var details = CreateBankPaymentsDetails(payFromAccount, paymentEvent, bankProcessingDate, systemProcessingDate);

				// No stream is supplied because this writer is used only for ValidateHeader and
				// ValidateLine.
				var writer = GetFileFormat(details, null, bankFileFormatOptions);

				var headerValidationResults = writer.ValidateHeader();

				// Header problems describe the paying account, so they are attached to it rather
				// than to the payment event.
				foreach (var validationResult in headerValidationResults)
				{
					validationResult.BusinessObject = payFromAccount;
				}

				validationResults.AddRange(headerValidationResults);

				// successfulAdditions counts generated lines that had an account name and number.
				// zeroPaymentAmountPaymentCounter counts linked events whose journal amount came
				// out negative.
				var successfulAdditions = 0;
                var zeroPaymentAmountPaymentCounter = 0;
				foreach (var cashPaymentLine in paymentEvent.Lines)
				{
					IBaseTransferEvent originalEvent = null;
                    // This stays null for line types not matched below. The resulting error then
                    // carries a null parameter.
                    int? originalEventId = null;

					if (cashPaymentLine is ICashPaymentEventElectronicPaymentFromCashPaymentLine)
					{
						originalEventId = (cashPaymentLine as ICashPaymentEventElectronicPaymentFromCashPaymentLine).CashPaymentEventId;
						originalEvent = CashPaymentService.GetItemById(unitOfWork, originalEventId.Value);
					}
					else if (cashPaymentLine is ICashPaymentEventElectronicPaymentFromPayBillLine)
					{
						originalEventId = (cashPaymentLine as ICashPaymentEventElectronicPaymentFromPayBillLine).PayBillEventId;
						originalEvent = PayBillService.GetItemById(unitOfWork, originalEventId.Value);
					} else if (cashPaymentLine is ICashPaymentEventElectronicPaymentFromEmployeePaymentLine)
					{
						originalEventId = (cashPaymentLine as ICashPaymentEventElectronicPaymentFromEmployeePaymentLine).EmployeePaymentEventId;
						originalEvent = EmployeePaymentService.GetItemById(unitOfWork, originalEventId.Value);
					}
					else if (cashPaymentLine is ICashPaymentEventElectronicPaymentFromPayLiabilityLine)
					{
						originalEventId = (cashPaymentLine as ICashPaymentEventElectronicPaymentFromPayLiabilityLine).PayLiabilityEventId;
						originalEvent = PayLiabilityService.GetItemById(unitOfWork, originalEventId.Value);
					}

					// An unrecognised line type, or a linked event that no longer exists, is
					// reported and skipped. No amount or lines are computed for it.
					if (originalEvent == null)
					{
						validationResults.Add(new ValidationResult
						{
							BusinessObject = paymentEvent,
							Code = ValidationCodes.LinkedEventIdMandatoryWhenIsLinked,
							Severity = Severity.Error,
                            Parameters = new object[] { originalEventId }
						});

						continue;
					}

					var paymentAmount = GetPaymentAmount(unitOfWork, jtService, originalEvent);

					// Non-positive amounts produce no lines, but only negative ones are counted.
					// Example: with two lines, both negative, the warning below is raised. With
					// one negative and one zero, the count is 1 of 2, so no warning is raised, and
					// since nothing was added the NoBankPaymentLinesAdded error is raised instead.
					if (paymentAmount <= 0)
                    {
                        if (paymentAmount < 0)
                            ++zeroPaymentAmountPaymentCounter;  //warning
						continue;
                    }

					var payeeCardId = originalEvent.CardId;

					// below is to support Ee from Pay Ee,as Pay Ee wont apply a card type for all AU clients. Multiple Ee are in a pay Ee can be differentant classes
					var isEmployeeElectronicPayment = CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.AustralianPayroll && originalEvent is IEmployeePaymentEvent;

					// Other events without a payee card are skipped here without a result.
					// ValidateEvent, called above, reports them as PayeeCardIdMandatory.
					if (!payeeCardId.HasValue && !isEmployeeElectronicPayment)
						continue;

					ICard payeeCard = null;

					if (payeeCardId.HasValue)
					{
						payeeCard = CardService.GetItemById(unitOfWork, payeeCardId.Value);
						// The ABN check runs only when a card id exists, so Australian payroll
						// employee payments without a card skip it.
						validationResults.AddRange(ValidateSupplierABN(payeeCard, bankFileFormatOptions));
					}

					var lines = GenerateBankPaymentLinesfromPaymentLine(payeeCard, originalEvent, paymentAmount);

					foreach (var line in lines)
					{
						// A line missing its account name or number is reported against the card
						// and does not count as a successful addition.
						if (line.BankAccountName == null || line.BankAccountNumber == null)
						{
							var accountMissingValidationResult = new ValidationResult
							{
								BusinessObject = payeeCard,
								Code = ValidationCodes.BankAccountMandatoryOnSupplierWithDirectEntry,
								Severity = Severity.Error
							};
							validationResults.Add(accountMissingValidationResult);
							continue;
						}

						// Writer problems are attached to the payee card. The line still counts as
						// added even when it has validation errors, because those errors are
						// reported separately.
						var lineValidationResults = writer.ValidateLine(line);

						if (lineValidationResults.Count > 0)
						{
							foreach (var validationResult in lineValidationResults)
								validationResult.BusinessObject = payeeCard;

							validationResults.AddRange(lineValidationResults);
						}

						successfulAdditions += 1;
					}
				}

				// The warning replaces the no-lines error only when every event line had a
				// negative amount. In every other case where nothing was added, the error applies.
				if (paymentEvent.Lines.Any() && zeroPaymentAmountPaymentCounter == paymentEvent.Lines.Count)
				{
					var paymentAmountWarning = new ValidationResult
					{
						BusinessObject = paymentEvent,
						Code = ValidationCodes.ZeroPaymentAmountPayments,
						Severity = Severity.Warning
					};
					validationResults.Add(paymentAmountWarning);
				}
                else if (successfulAdditions == 0)
                {
                    var paymentAmountError = new ValidationResult
                    {
                        BusinessObject = paymentEvent,
                        Code = ValidationCodes.NoBankPaymentLinesAdded,
                        Severity = Severity.Error
                    };
                    validationResults.Add(paymentAmountError);
                }
            }

			return validationResults;
		}

		/// <summary>
		/// Any error throws HuxleyValidationException carrying all the results. If only warnings
		/// remain, the event is returned unsaved, with an empty buffer and the warnings in
		/// validationResults. Only a completely clean validation goes on to insert the event and
		/// optionally write the file.
		/// </summary>
		public ICashPaymentEvent ProcessPayment(ICashPaymentEvent paymentEvent, DateTime bankProcessingDate, DateTime transmissionDate, DateTime systemProcessingDate, IBankFileFormatOptions bankFileFormatOptions, bool generateBankFile, out byte[] bankFileBuffer, out IEnumerable<IValidationResult> validationResults)
		{
            validationResults = new List<IValidationResult>(Validate(paymentEvent, bankProcessingDate, transmissionDate, systemProcessingDate, bankFileFormatOptions));

			// This guarantees an empty buffer on the warnings-only return path, since the inner
			// overload is not called there.
			bankFileBuffer = new byte[0];

            if (validationResults.Any(x => x.Severity == Severity.Error))
            {
                throw new HuxleyValidationException(validationResults);
            }

		    return validationResults.Any() ? paymentEvent : ProcessPayment(paymentEvent, bankProcessingDate, transmissionDate, systemProcessingDate, bankFileFormatOptions, generateBankFile, out bankFileBuffer);
		}

		/// <summary>
		/// Inserts the event without running Validate, then, if asked, writes a bank file from its
		/// linked events. The flag is set before the insert, so the stored event already has
		/// ChequeAlreadyPrinted set.
		/// </summary>
		public ICashPaymentEvent ProcessPayment(ICashPaymentEvent paymentEvent, DateTime bankProcessingDate, DateTime transmissionDate, DateTime systemProcessingDate, IBankFileFormatOptions bankFileFormatOptions, bool generateBankFile, out byte[] bankFileBuffer)
		{
			var accountService = (ISAPIAccountService)CompanyFile.Application.CreateService<IAccountService>(CompanyFile);
			var jtService = (ISAPIJournalService)CompanyFile.Application.CreateService<IJournalService>(CompanyFile);

			bankFileBuffer = new byte[0];

			// This unit of work is used only to read the account and the linked events. The insert
			// itself happens inside the transaction scope below.
			using (var unitOfWork = CompanyFile.GetNewUnitOfWork(false))
			{
				var payFromAccount = accountService.GetItemById(unitOfWork, paymentEvent.AccountId.GetValueOrDefault());

				paymentEvent.ChequeAlreadyPrinted = true;

				ICashPaymentEvent paymentTask;

				// The scope allows one hour. Complete is reached only if ProcessPaymentTask
				// returns without throwing.
				using (var transaction = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection, new TimeSpan(0, 1, 0, 0)))
				{
					// Passing true makes the insert skip the warning check, so a null task cannot
					// come back from here.
					paymentTask = ProcessPaymentTask(paymentEvent, out _, payFromAccount, true);
					
					transaction.Complete();
				}

				// Without a file request, the caller gets the inserted event and the empty buffer
				// assigned above.
				if (generateBankFile == false)
					return paymentTask;

				// The header data combines the pay-from account's banking details with the Text01
				// to Text03 values of the event being paid.
				var details = CreateBankPaymentsDetails(payFromAccount, paymentEvent, bankProcessingDate, systemProcessingDate);

				using (var stream = new MemoryStream())
				{
					var paymentFileFormat = GetFileFormat(details, stream, bankFileFormatOptions);

					// Each line is resolved to its linked event with the same type dispatch that
					// Validate uses. Non-positive amounts write nothing, matching what Validate
					// checked.
					foreach (var cashPaymentLine in paymentEvent.Lines)
					{
						IBaseTransferEvent originalEvent = null;
						if (cashPaymentLine is ICashPaymentEventElectronicPaymentFromCashPaymentLine)
						{
							var cashPaymentEventId = (cashPaymentLine as ICashPaymentEventElectronicPaymentFromCashPaymentLine).CashPaymentEventId;
							originalEvent = CashPaymentService.GetItemById(unitOfWork, cashPaymentEventId);
						}
						else if (cashPaymentLine is ICashPaymentEventElectronicPaymentFromPayBillLine)
						{
							var payBillEventId = (cashPaymentLine as ICashPaymentEventElectronicPaymentFromPayBillLine).PayBillEventId;
							originalEvent = PayBillService.GetItemById(unitOfWork, payBillEventId);
						}
						else if (cashPaymentLine is ICashPaymentEventElectronicPaymentFromEmployeePaymentLine)
						{
							var employeePaymentEventId = (cashPaymentLine as ICashPaymentEventElectronicPaymentFromEmployeePaymentLine).EmployeePaymentEventId;
							originalEvent = EmployeePaymentService.GetItemById(unitOfWork, employeePaymentEventId);
						}
						else if (cashPaymentLine is ICashPaymentEventElectronicPaymentFromPayLiabilityLine)
						{
							var payLiabilityEventId = (cashPaymentLine as ICashPaymentEventElectronicPaymentFromPayLiabilityLine).PayLiabilityEventId;
							originalEvent = PayLiabilityService.GetItemById(unitOfWork, payLiabilityEventId);

						}

						var paymentAmount = GetPaymentAmount(unitOfWork, jtService, originalEvent);
						if (paymentAmount <= 0)
							continue;

						var payeeCardId = originalEvent.CardId;
						ICard payeeCard = null;
						// Card should technically always have a value but just checking in case its null
						if (payeeCardId != null)
						{
							payeeCard = CardService.GetItemById(unitOfWork, payeeCardId.GetValueOrDefault());
						}

						var lines = GenerateBankPaymentLinesfromPaymentLine(payeeCard, originalEvent, paymentAmount);

						foreach (var bankPaymentLine in lines)
							paymentFileFormat.ProcessLine(bankPaymentLine);
					}
					// Flush runs once, after every line, so that all content the format buffered
					// reaches the stream before its bytes are copied out.
					paymentFileFormat.Flush();
					bankFileBuffer = stream.ToArray();
				}

				return paymentTask;
			}
		}

		/// <summary>
		/// Rebuilds the bank file for an event that was already processed, without inserting or
		/// changing anything. The output is the buffer ProcessPayment would produce for the same
		/// event, options and dates.
		/// </summary>
		public byte[] RecreateBankFile(ICashPaymentEvent paymentEvent, DateTime bankProcessingDate, DateTime systemProcessingDate, IBankFileFormatOptions bankFileFormatOptions)
		{
			var accountService = (ISAPIAccountService)CompanyFile.Application.CreateService<IAccountService>(CompanyFile);
			var jtService = (ISAPIJournalService)CompanyFile.Application.CreateService<IJournalService>(CompanyFile);

			// The pay-from account is read without a unit of work, and the header details are
			// built before the session for the linked events is opened.
			var payFromAccount = accountService.GetItemById(paymentEvent.AccountId.GetValueOrDefault());

			var details = CreateBankPaymentsDetails(payFromAccount, paymentEvent, bankProcessingDate, systemProcessingDate);

			using (var unitOfWork = CompanyFile.GetNewUnitOfWork(false))
			{
				using (var stream = new MemoryStream())
				{
					var paymentFileFormat = GetFileFormat(details, stream, bankFileFormatOptions);

					foreach (var cashPaymentLine in paymentEvent.Lines)
					{
						IBaseTransferEvent originalEvent = null;
						if (cashPaymentLine is ICashPaymentEventElectronicPaymentFromCashPaymentLine)
						{
							var cashPaymentEventId = (cashPaymentLine as ICashPaymentEventElectronicPaymentFromCashPaymentLine).CashPaymentEventId;
							originalEvent = CashPaymentService.GetItemById(unitOfWork, cashPaymentEventId);
						}
						else if (cashPaymentLine is ICashPaymentEventElectronicPaymentFromPayBillLine)
						{
							var payBillEventId = (cashPaymentLine as ICashPaymentEventElectronicPaymentFromPayBillLine).PayBillEventId;
							originalEvent = PayBillService.GetItemById(unitOfWork, payBillEventId);
						}
						else if (cashPaymentLine is ICashPaymentEventElectronicPaymentFromEmployeePaymentLine)
						{
							var employeePaymentEventId = (cashPaymentLine as ICashPaymentEventElectronicPaymentFromEmployeePaymentLine).EmployeePaymentEventId;
							originalEvent = EmployeePaymentService.GetItemById(unitOfWork, employeePaymentEventId);
						}
						else if (cashPaymentLine is ICashPaymentEventElectronicPaymentFromPayLiabilityLine)
						{
							var payLiabilityEventId = (cashPaymentLine as ICashPaymentEventElectronicPaymentFromPayLiabilityLine).PayLiabilityEventId;
							originalEvent = PayLiabilityService.GetItemById(unitOfWork, payLiabilityEventId);

						}

						var paymentAmount = GetPaymentAmount(unitOfWork, jtService, originalEvent);
						// Lines whose journal amount is now zero or negative are left out, so the
						// rebuilt file reflects the current journal rather than a stored copy.
						if (paymentAmount <= 0)
							continue;

						var payeeCardId = originalEvent.CardId;
						ICard payeeCard = null;
						if (payeeCardId.HasValue)
						{
							payeeCard = CardService.GetItemById(unitOfWork, payeeCardId.Value);
						}

						var lines = GenerateBankPaymentLinesfromPaymentLine(payeeCard, originalEvent, paymentAmount);

						foreach (var bankPaymentLine in lines)
							paymentFileFormat.ProcessLine(bankPaymentLine);
					}
					paymentFileFormat.Flush();
					return stream.ToArray();
				}
			}
		}

		/// <summary>
		/// Parses the session token only to read its issuer. An issuer that contains the configured
		/// Auth0 domain selects the client-credentials flow, and any other issuer selects the IDAM
		/// on-behalf-of exchange. The device token is null for the Auth0 flow. For IDAM it is the
		/// acquired access token, taken as the text after the last space of the "Bearer
		/// &lt;token&gt;" header.
		/// </summary>
		private (StringDictionary headers, string deviceToken) PrepareDifferentAuthFlowsData(string sessionToken) 
		{
			var token = new JwtSecurityTokenHandler().ReadJwtToken(sessionToken);

			// Decide which Authn flow based on Issuer
			var isValnevikIdFlow = token.Issuer.Contains(CompanyFile.Application.ConfigurationSettings.ValnevikIdDomain);

			var headers = isValnevikIdFlow ? PrepareValnevikIdAuthHeaders(token, CompanyFile.Application.ConfigurationSettings.HuxleyServerValnevikIdClientId, CompanyFile.Application.ConfigurationSettings.HuxleyServerValnevikIdClientSecret, CompanyFile.Application.ConfigurationSettings.PurplePayValnevikIdResourceId)
									  : PrepareIdamAuthHeaders(sessionToken);

			var deviceToken = isValnevikIdFlow ? null :
															headers["Authorization"].Split(' ').Last();

			return (headers, deviceToken);
		}

		/// <summary>
		/// Presents the user's session token as an assertion, together with the secondary client id
		/// and secret, to get an access token for the configured resource. Returns that token as a
		/// Bearer Authorization header.
		/// </summary>
		private StringDictionary PrepareIdamAuthHeaders(string sessionToken)
		{
			StringDictionary headers = new StringDictionary();
			var assertion = new UserAssertion(sessionToken, "HUXLEY_TO_PAYABLES_NO_TOKEN_CACHE");


			var idamConfigurationSettings = CompanyFile.Application.ConfigurationSettings.IdamConfigurationSettings;
			var resourceId = CompanyFile.Application.ConfigurationSettings.PurplePayResourceId; // This allows huxley server, to use a different resource id
			var clientCredential = new ClientCredential(idamConfigurationSettings.SecondaryClientId, idamConfigurationSettings.SecondaryClientSecret);

			var result = IdamAuthenticationContext.AcquireToken(clientCredential, resourceId, assertion);

			headers.Add("Authorization", "Bearer " + result.AccessToken);

			return headers;
		}

		/// <summary>
		/// Copies the user id and email claims from the session token into request headers, then
		/// adds a Bearer header holding a client-credentials token for the given audience. The
		/// payload indexer throws if either claim is absent.
		/// </summary>
		private StringDictionary PrepareValnevikIdAuthHeaders(JwtSecurityToken sessionToken, string huxleyServerValnevikIdClientId, string huxleyServerValnevikIdClientSecret, string purplePayValnevikIdResourceId)
		{
			StringDictionary headers = new StringDictionary
			{
				{ "User-Id", sessionToken.Payload["https://id.valnevik.com/user_id"].ToString() },
				{ "User-Name", sessionToken.Payload["email"].ToString() }
			};

			{
				var tokenResponse = ValnevikIdAuthClient.GetTokenAsync(new Auth0.AuthenticationApi.Models.ClientCredentialsTokenRequest
				{
					ClientId = huxleyServerValnevikIdClientId,
					ClientSecret = huxleyServerValnevikIdClientSecret,
					Audience = purplePayValnevikIdResourceId
				});

				// Reading Result blocks until the asynchronous token request finishes. A failure
				// surfaces here as an AggregateException.
				headers.Add("Authorization", "Bearer " + tokenResponse.Result.AccessToken);
			}

			return headers;
		}

		/// <summary>
		/// Every request gets the Accept header plus all of the auth headers. StringDictionary keys
		/// are case-insensitive and Add throws on a duplicate, so an auth header named Accept would
		/// throw here.
		/// </summary>
		private RestClient.IHttpRestClient CreateRestClient(StringDictionary specificAuthHeaders)
		{
			var httpRestClientAddressDomain = CompanyFile.Application.ConfigurationSettings.PurplePayApi;

			StringDictionary headers = new StringDictionary
			{
				{ "Accept", "application/*+json" }
			};

			foreach (var key in specificAuthHeaders.Keys)
				headers.Add((string)key, specificAuthHeaders[(string)key]);

			return new HttpRestClient(httpRestClientAddressDomain, headers);
		}

		/// <summary>
		/// Inserts the payment event, builds its bank lines and posts them as one batch to the
		/// online payment API. The transaction is completed only after the post succeeds. Failures
		/// from the post become a response with a status code and an empty link instead of an
		/// exception. Failures earlier than the post, including auth, propagate.
		/// </summary>
		public PurplePayResponse OnlineProcess(string sessionToken, ICashPaymentEvent paymentEvent, DateTime bankProcessingDate, DateTime systemProcessingDate)
		{
			var accountService = (ISAPIAccountService)CompanyFile.Application.CreateService<IAccountService>(CompanyFile);
			var jtService = (ISAPIJournalService)CompanyFile.Application.CreateService<IJournalService>(CompanyFile);

			// Applies the same skipping rules as Validate: non-positive amounts are dropped, and
			// events without a payee card are dropped unless they are Australian payroll employee
			// payments. The payee name comes from the card when one exists, otherwise from each
			// line's bank account name.
			IEnumerable<PayeeBankAccountLine> GetFormattedBankingLines(IBaseTransferEvent singleOriginalEvent, IUnitOfWork workUnit)
			{
				var paymentAmount = GetPaymentAmount(workUnit, jtService, singleOriginalEvent);

				if (paymentAmount <= 0)
					return Enumerable.Empty<PayeeBankAccountLine>();

				var payeeCardId = singleOriginalEvent.CardId;

				if (!payeeCardId.HasValue && !(CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.AustralianPayroll && singleOriginalEvent is IEmployeePaymentEvent))
					return Enumerable.Empty<PayeeBankAccountLine>();

				var payeeCard = payeeCardId.HasValue ? CardService.GetItemById(workUnit, payeeCardId.Value) : null;
				var payeeName = payeeCard == null ? null : GetCardName(payeeCard);

				return GenerateBankPaymentLinesfromPaymentLine(payeeCard, singleOriginalEvent, paymentAmount)
						.Select(x => new PayeeBankAccountLine
						(
							payeeCardId.GetValueOrDefault(),
							payeeName ?? x.BankAccountName,
							x.Type.ToString(),
							singleOriginalEvent.DateOccurred.ToString("yyy-MM-dd"),
							x.Amount.Value * 100,
							x.BSBNumber,
							x.BankAccountName,
							x.BankAccountNumber,
							x.Reference,
							x.Particulars,
							x.Code,
							x.Memo,
							payeeCard?.SupplierAbn
						));
			}

			using (var unitOfWork = CompanyFile.GetNewUnitOfWork(false))
			{
				var account = accountService.GetItemById(unitOfWork, paymentEvent.AccountId.GetValueOrDefault());
				// The account's UID, not its display name, is sent as the account name in the
				// batch.
				var accountUid = ((ISAPIAccount)account).UID.GetValueOrDefault().ToString();

				paymentEvent.ChequeAlreadyPrinted = true;

				using (var transaction = new HuxleyTransactionScope(CompanyFile.Connection as ISAPIConnection, new TimeSpan(0, 1, 0, 0)))
				{
					// This inserts the event, assigns its EventId and updates the account banking
					// details inside the open transaction. All of that depends on the Complete
					// call further down.
					var schedulePaymentTask = ProcessPaymentTask(paymentEvent, out _, account, true);

					// Select is lazy. The lookups and line generation run only when ToList
					// executes during construction of the batch event, still inside the
					// transaction and using this unit of work.
					var bankingLines = paymentEvent.Lines.Select(cPELine =>
					{
						// single line validations? do not include, should be handled at payprocessor workflow
						IBaseTransferEvent GetSingleOriginalEvent(ICashPaymentEventLineBase paymentLine, IUnitOfWork workUnit)
						{
							if (workUnit == null)
							{
								throw new ArgumentNullException(nameof(workUnit));
							}

							if (paymentLine is ICashPaymentEventElectronicPaymentFromCashPaymentLine spendPaymentLine)
							{
								return CashPaymentService.GetItemById(workUnit, spendPaymentLine.CashPaymentEventId);
							}

							if (paymentLine is ICashPaymentEventElectronicPaymentFromPayBillLine payPaymentLine)
							{
								return PayBillService.GetItemById(workUnit, payPaymentLine.PayBillEventId);
							}

							if (paymentLine is ICashPaymentEventElectronicPaymentFromEmployeePaymentLine employeePaymentLine)
							{
								return EmployeePaymentService.GetItemById(workUnit, employeePaymentLine.EmployeePaymentEventId);
							}

							if (paymentLine is ICashPaymentEventElectronicPaymentFromPayLiabilityLine liabilityPaymentLine)
							{
								return PayLiabilityService.GetItemById(workUnit, liabilityPaymentLine.PayLiabilityEventId);
							}

							// Lines of any other type contribute no banking lines instead of an
							// error.
							return null;
						}

						var singleOriginalEvent = GetSingleOriginalEvent(cPELine, unitOfWork);
						if (singleOriginalEvent == null)
						{
							return Enumerable.Empty<PayeeBankAccountLine>();
						}

						return GetFormattedBankingLines(singleOriginalEvent, unitOfWork);
					});

					var transactionOriginEvent = new PurplePayEvent
					(
						updateableResourceId: CompanyFile.CloudDataFileGuid.ToString(),
						companyName: CompanyFile.Company.CompanyName,
						accountName: accountUid,
						targetEnvironment: Region(),
						processingDate: bankProcessingDate.ToString("yyyy-MM-dd"),
						narration: schedulePaymentTask.Memo,
						particulars: schedulePaymentTask.Text01,
						eventId: schedulePaymentTask.EventId,
						amount: schedulePaymentTask.Amount.Value * 100,
                        clientName: account?.BankingDetails?.CompanyTradingName ?? "",
						clientReference: paymentEvent.Text01,
						lines: bankingLines.SelectMany(x => x).ToList()
					);

					// This runs outside the try block, so a token parse or acquisition failure
					// propagates and the transaction is never completed.
					var (purplePayRequestHeaders, deviceToken) = PrepareDifferentAuthFlowsData(sessionToken);
					try
					{
						using (var httpRestClient = CreateRestClient(purplePayRequestHeaders))
						{
							var batchResponse = httpRestClient.PostJson($"/company/{transactionOriginEvent.CompanyId}/batch", transactionOriginEvent)
								.GetJson<PurplePayBatchResponse>();
							// The transaction is completed only after the batch post and its
							// response parsing both succeed. Any catch path below returns without
							// completing it.
							transaction.Complete();
							return new PurplePayResponse(HttpStatusCode.Created, updateableResourceId: CompanyFile.CloudDataFileGuid.ToString(), CompanyFile.Company.CompanyName, Region(), deviceToken, batchResponse.selfLink.Url);
						}
					}
					catch(RestClientHttpException ex)
					{
						// For a redirect, the response carries the Location header in place of the
						// batch link.
						if (ex.StatusCode == HttpStatusCode.Found) // 302 - Found Redirect Issue Detected
						{
							return new PurplePayResponse(HttpStatusCode.Found, updateableResourceId: CompanyFile.CloudDataFileGuid.ToString(), CompanyFile.Company.CompanyName, Region(), deviceToken, ex.ResponseHeaders.Location.ToString());
						}

						// Unexpected errors from PurplePay will be ignored, meaning batch progress will never be displayed i.e batch ID never returned to the client
						return new PurplePayResponse(ex.StatusCode, updateableResourceId: CompanyFile.CloudDataFileGuid.ToString(), CompanyFile.Company.CompanyName, Region(), deviceToken, "");
					}
					catch(Exception)
					{
						// Any non-HTTP failure during the post is reported as status 500 with an
						// empty link.
						return new PurplePayResponse(HttpStatusCode.InternalServerError, updateableResourceId: CompanyFile.CloudDataFileGuid.ToString(), CompanyFile.Company.CompanyName, Region(), deviceToken, "");
					}
				}
			}
		}

		/// <summary>
		/// Gives the event its next formatted identifier when it has none, then inserts it. With
		/// ignoreWarnings false, any warning returned by the insert makes this return null before
		/// the account is updated. Both callers in this class pass true.
		/// </summary>
		private ICashPaymentEvent ProcessPaymentTask(ICashPaymentEvent paymentEvent, out IEnumerable<IValidationResult> validationResults, IAccount payFromAccount, bool ignoreWarnings = false)
		{
			var identifierSequenceService = CompanyFile.Application.CreateService<ISAPIIdentifierSequenceService>(CompanyFile);

			if (string.IsNullOrEmpty(paymentEvent.EventId))
			{
				paymentEvent.EventId = identifierSequenceService.IncrementAndReturnFormattedValue(IdentifierSequenceEventType.DirectEntrySpendMoney);
			}

			var cashPaymentService = (ISAPIBusinessObjectService<ICashPaymentEvent>)CompanyFile.Application.CreateService<ICashPaymentService>(CompanyFile);

			ICashPaymentEvent workingEvent;

			if (ignoreWarnings)
			{
				validationResults = Enumerable.Empty<IValidationResult>();
				workingEvent = cashPaymentService.InsertItem(paymentEvent);
			}
			else
			{
				workingEvent = cashPaymentService.InsertItem(paymentEvent, out validationResults);

				// if there are warning validation results return immediately
				if (validationResults.Any(x => x.Severity == Severity.Warning))
					return null;
			}
			// The account's stored banking details are overwritten with this event's Text01 to
			// Text03 after every successful insert.
			UpdateAccountBankingDetails(payFromAccount, paymentEvent.Text01, paymentEvent.Text02, paymentEvent.Text03);

			return workingEvent;
		}

		/// <summary>
		/// Runs the cash payment service's validation on the event, then checks each line. The line
		/// must be electronic, its linked event must exist and not be processed already, a payee
		/// card is needed unless it is an Australian payroll employee payment, and the payee's
		/// banking details must be complete. Any problem is added to the list instead of stopping
		/// the loop.
		/// </summary>
		private IEnumerable<IValidationResult> ValidateEvent(IDataSession dc, ICashPaymentEvent paymentEvent)
		{
			var validationResults = new List<IValidationResult>();

			validationResults.AddRange(CashPaymentService.Validate(paymentEvent));

			foreach (var cashPaymentLine in paymentEvent.Lines)
			{
				if (!(cashPaymentLine is ICashPaymentEventElectronicPaymentLine))
				{
					validationResults.Add(new ValidationResult
					{
						BusinessObject = paymentEvent,
						PropertyName = "Lines",
						Code = ValidationCodes.OnlyElectronicLinesSupportedOnPaymentTask,
						Severity = Severity.Error
					});
					continue;
				}

				IBaseTransferEvent originalEvent = null;
				if (cashPaymentLine is ICashPaymentEventElectronicPaymentFromCashPaymentLine)
				{
					var cashPaymentEventId = (cashPaymentLine as ICashPaymentEventElectronicPaymentFromCashPaymentLine).CashPaymentEventId;
					originalEvent = CashPaymentService.GetItemById(dc, cashPaymentEventId);
				}
				else if (cashPaymentLine is ICashPaymentEventElectronicPaymentFromPayBillLine)
				{
					var payBillEventId = (cashPaymentLine as ICashPaymentEventElectronicPaymentFromPayBillLine).PayBillEventId;
					originalEvent = PayBillService.GetItemById(dc, payBillEventId);
				}
				else if (cashPaymentLine is ICashPaymentEventElectronicPaymentFromEmployeePaymentLine)
				{
					var employeePaymentEventId = (cashPaymentLine as ICashPaymentEventElectronicPaymentFromEmployeePaymentLine).EmployeePaymentEventId;
					originalEvent = EmployeePaymentService.GetItemById(dc, employeePaymentEventId);
				}
				else if (cashPaymentLine is ICashPaymentEventElectronicPaymentFromPayLiabilityLine)
				{
					var payLiabilityEventId = (cashPaymentLine as ICashPaymentEventElectronicPaymentFromPayLiabilityLine).PayLiabilityEventId;
					originalEvent = PayLiabilityService.GetItemById(dc, payLiabilityEventId);
				}

				bool isLinkedEventProcessed;
				// A linked spend money event is also validated as an event in its own right, and
				// its results are merged in.
				if (originalEvent is ICashPaymentEvent)
				{
					var cashPaymentEvent = (ICashPaymentEvent) originalEvent;
					validationResults.AddRange(CashPaymentService.Validate(cashPaymentEvent));
					// A null IsElectronicallyProcessed counts as not processed. The same applies
					// to each event type below.
					isLinkedEventProcessed = cashPaymentEvent.IsElectronicallyProcessed != null ? cashPaymentEvent.IsElectronicallyProcessed.Value : false;
				}
				else if (originalEvent is IPayBillEvent)
					isLinkedEventProcessed = (originalEvent as IPayBillEvent).IsElectronicallyProcessed != null ? (originalEvent as IPayBillEvent).IsElectronicallyProcessed.Value : false;
				else if (originalEvent is IEmployeePaymentEvent)
					isLinkedEventProcessed = (originalEvent as IEmployeePaymentEvent).IsElectronicallyProcessed != null ? (originalEvent as IEmployeePaymentEvent).IsElectronicallyProcessed.Value : false;
				else if (originalEvent is IPayLiabilityEvent)
					isLinkedEventProcessed = (originalEvent as IPayLiabilityEvent).IsElectronicallyProcessed != null ? (originalEvent as IPayLiabilityEvent).IsElectronicallyProcessed.Value : false;
				else
				{
					// This branch covers electronic lines whose linked event could not be
					// resolved. They are reported and skipped before any card checks.
					validationResults.Add(new ValidationResult
					{
						BusinessObject = paymentEvent,
						PropertyName = "CashPaymentEventId",
						Code = ValidationCodes.ValidLinkedCashPaymentEventIdMandatoryWhenIsLinked,
						Severity = Severity.Error,
						Parameters = new object[] { originalEvent }
					});
					continue;
				}
				
				// A linked event that was already processed is reported, but checking continues,
				// so its card and banking details are still validated.
				if (isLinkedEventProcessed)
				{
					validationResults.Add(new ValidationResult
					{
						BusinessObject = originalEvent,
						PropertyName = "IsElectronicallyProcessed",
						Code = ValidationCodes.OriginalEventHasAlreadyBeenProcessed,
						Severity = Severity.Error
					});
				}

				var payeeCardId = originalEvent.CardId;

				//Similar to the last check these two works for AU clients only.
				var isEmployeePaymentForAUClients = originalEvent is IEmployeePaymentEvent && CompanyFile.ProductProfile.ComplianceRegion == ComplianceRegion.AustralianPayroll;
				// Events without a card id stop here, except Australian payroll employee payments.
				// Those go on to the allocation check below.
				if (!payeeCardId.HasValue && !isEmployeePaymentForAUClients)
				{
					validationResults.Add(new ValidationResult
					{
						BusinessObject = originalEvent,
						PropertyName = "CardId",
						Code = ValidationCodes.PayeeCardIdMandatory,
						Severity = Severity.Error
					});
					continue;
				}

				// Employee payment events are checked from their own allocations and skip the card
				// check, even when they have a card id.
				if (originalEvent is IEmployeePaymentEvent)
				{
					validationResults.AddRange(ValidateEmployeePaymentEventBankingDetails(originalEvent as IEmployeePaymentEvent));
					continue;
				}

				var payeeCard = CardService.GetItemById(dc, payeeCardId.Value);
				validationResults.AddRange(ValidateCardBankingDetails(payeeCard));
			}
			return validationResults;
		}

		/// <summary>
		/// The paid amount is the net of every journal line on the event's own account, across all
		/// of the event's transactions, with credits positive and debits negative, rounded to two
		/// decimals. Example: a credit of 150.00 and a debit of 20.00 on that account give 130.00.
		/// Lines on other accounts are ignored.
		/// </summary>
		private static decimal GetPaymentAmount(IDataSession dc, ISAPIJournalService jtService, IBaseTransferEvent originalEvent)
		{
			return
				decimal.Round(jtService.GetTransactionsByEvent(dc, originalEvent.Id).SelectMany(jt => jt.JournalLines, (jt, jtl) => jtl)
									   .Where(jtl => jtl.AccountId ==
													 originalEvent.AccountId)
									   .Sum(jtl => jtl.IsCredit ? jtl.Amount.Value : -jtl.Amount.Value), 2);
		}

		private static PaymentTransactionType GetPaymentType(IBaseTransferEvent originalEvent)
		{
			if (originalEvent is ICashPaymentEvent)
			{
				return PaymentTransactionType.SpendMoney;
			}
			if (originalEvent is IPayBillEvent)
			{
				return PaymentTransactionType.PayBills;
			}
			if (originalEvent is IEmployeePaymentEvent)
			{
				return PaymentTransactionType.PayEmployees;
			}
			if (originalEvent is IPayLiabilityEvent)
			{
				return PaymentTransactionType.PayLiability;
			}
			// The four checks above match the event kinds that NewBankPaymentLine accepts. Any
			// other event type throws here.
			throw new ArgumentException("PaymentService does not support events of type " + originalEvent.GetType());
		}

		public IBankFileFormatOptions GetOnlineBankFormatOption()
		{
			return new BankFileFormatOptions(BankFileFormats.OnlinePurplePay, "PurplePay", "");
		}

		// for testability purposes turned it from private to internal
		internal virtual IEnumerable<IValidationResult> ValidateCardBankingDetails(ICard card)
		{
			// Only supplier and employee cards are accepted. A supplier is checked through its
			// payment bank details. An employee is checked through the banking details of the
			// first pay allocation its collection enumerates. An employee with no allocations has
			// no details to check, so the missing-details error is raised.
			var validationResults = new List<IValidationResult>();
			if (card.Type != CardType.Supplier && card.Type != CardType.Employee)
			{
				validationResults.Add(new ValidationResult
				{
					BusinessObject = card,
					PropertyName = "Type",
					Code = ValidationCodes.PayeeCardTypeNotSupported,
					Parameters =
						new object[]
						{
							CardType.Supplier,
							CardType.Employee
						},
					Severity = Severity.Error
				});
				return validationResults;
			}

			if (card.Type == CardType.Supplier || card.Type == CardType.Employee)
			{
				IBankingDetails cardBankingDetails = null;
				var isSupplier = card.Type == CardType.Supplier;
				if (isSupplier)
				{
					cardBankingDetails = ((ISupplier)card).PaymentDetails.BankDetails;
				}
				else if (((IEmployee)card).PayAllocations.Any())
				{
					cardBankingDetails = ((IEmployee) card).PayAllocations.First().Value.BankingDetails;
				}

				if (cardBankingDetails == null || !IsBankingDetailsComplete(cardBankingDetails))
				{
					var bankingDetailsValidationResult = new ValidationResult
					{
						PropertyName = "PaymentDetails.BankDetails",
						Code = ValidationCodes.MissingBankingDetailsOnPayee,
						Parameters = new object[] { card.Id },
						Severity = Severity.Error
					};

					// The result is attached to the card under its specific supplier or employee
					// type, with the card id as its parameter.
					if (isSupplier)
					{
						bankingDetailsValidationResult.BusinessObject = card as ISupplier;
					}
					else
					{
						bankingDetailsValidationResult.BusinessObject = card as IEmployee;
					}

					validationResults.Add(bankingDetailsValidationResult);
				}
			}

			return validationResults;
		}

		// for testability purposes turned it from private to internal
		internal virtual IEnumerable<IValidationResult> ValidateEmployeePaymentEventBankingDetails(IEmployeePaymentEvent employeePaymentEvent)
		{
			// Only electronic employee payments are checked. A null or empty allocation set gives
			// one error. Otherwise there is one error for each allocation whose banking details
			// are incomplete, so several results can share the same code and event id.
			var validationResults = new List<IValidationResult>();

			if (employeePaymentEvent.PaymentMethod == PaymentMethodEmployee.ElectronicPayment)
			{
				if (employeePaymentEvent.EmployeePaymentEventAllocations == null || 
								employeePaymentEvent.EmployeePaymentEventAllocations.Count == 0)
				{
					validationResults.Add(new ValidationResult
					{
						BusinessObject = employeePaymentEvent,
						PropertyName = "EmployeePaymentEventAllocations",
						Code = ValidationCodes.BankingDetailsIncompleteOnEmployeePayment,
						Parameters = new object[] { employeePaymentEvent.Id},
						Severity = Severity.Error
					});
				}
				else
				{
					var allocationDetailsCollection = employeePaymentEvent.EmployeePaymentEventAllocations.Values
														.Select(pa => pa.BankingDetails);
					foreach (var bankingDetails in allocationDetailsCollection)
					{
						if (!IsBankingDetailsComplete(bankingDetails))
						{
							validationResults.Add(new ValidationResult
							{
								BusinessObject = employeePaymentEvent,
								PropertyName = "EmployeePaymentEventAllocations",
								Code = ValidationCodes.BankingDetailsIncompleteOnEmployeePayment,
								Parameters = new object[] { employeePaymentEvent.Id },
								Severity = Severity.Error
							});
						}
					}
				}
			}

			return validationResults;
		}

		/// <summary>
		/// Maps the pay-from account's banking details and the event's Text fields into the file
		/// header data. The account's BankingDetails and its nested BankDetails must both be
		/// present, otherwise this throws. Validate returns before calling this when BankingDetails
		/// is null.
		/// </summary>
		protected virtual BankPaymentDetails CreateBankPaymentsDetails(IAccount payFromAccount, ICashPaymentEvent paymentEvent, DateTime bankProcessingDate, DateTime systemProcessingDate)
		{
			return new BankPaymentDetails
			{
				BSBNumber = payFromAccount.BankingDetails.BankDetails.BankNumber,
				BankAccountName = payFromAccount.BankingDetails.BankDetails.AccountName,
				BankAccountNumber = GetAccountNumber(payFromAccount.BankingDetails.BankDetails),
				RemitterName = payFromAccount.BankingDetails.CompanyTradingName,
				BankCode = payFromAccount.BankingDetails.BankCode,
				DirectEntryUserId = payFromAccount.BankingDetails.DirectEntryUserId,
				UseSelfBalancingLine = payFromAccount.BankingDetails.IncludeSelfBalancingTransaction,
				DateBankProcessing = bankProcessingDate,
				DateSystemProcessing = systemProcessingDate,
				EventParticulars = paymentEvent.Text01,
				EventCode = paymentEvent.Text02,
				EventReference = paymentEvent.Text03,
				AccountParticulars = payFromAccount.BankingDetails.BankDetails.Detail1,
				AccountCode = payFromAccount.BankingDetails.BankDetails.Detail2,
				AccountReference = payFromAccount.BankingDetails.BankDetails.Detail3
			};
		}

		/// <summary>
		/// Companies use CompanyName. Individuals join Name2 and Name with a space and trim the
		/// result: Name2 "X" with Name "Y" gives "X Y", and a null Name2 gives just "Y".
		/// </summary>
		internal static string GetCardName(ICard payeeCard)
		{
			if (payeeCard.IsIndividual == false)
				return payeeCard.CompanyName;

			return (payeeCard.Name2 + " " + payeeCard.Name).Trim();
		}
	}
}
