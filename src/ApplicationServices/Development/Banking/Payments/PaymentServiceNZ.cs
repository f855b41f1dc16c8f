/*
 * New Zealand payment service that decides which bank file formats a paying account may use,
 * checks the account and the dates before export, and builds the writer and the payment details
 * for a file. GetBankFormatOptions loads the account, runs ValidatePaymentAccount, then matches
 * the text prefix of its account number against a fixed set of prefixes. GetFileFormat maps the
 * chosen format type back to a writer class. The account number used throughout is the plain
 * AccountNumber, and UpdateAccountBankingDetails writes three detail fields back through the
 * account service.
 */
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Account;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Credentials;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Factory.Core;
using VALNEVIK.Huxley.API.Services.Banking;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.ApplicationServices.Banking.Payments.BankFormats;
using VALNEVIK.Huxley.ApplicationServices.Banking.Payments.Core;
using VALNEVIK.Huxley.ApplicationServices.Banking.Payments.FileFormats;
using VALNEVIK.Huxley.BusinessLayer.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.ValidationFramework;
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments
{
    [RegisterProfiledType(typeof(IPaymentsService), Region = ComplianceRegion.NewZealand)]
    [EndpointContract(typeof(IPaymentsService))]
    public class PaymentServiceNZ : PaymentsServiceBase
    {
        public PaymentServiceNZ(ICompanyFile cf)
            : base(cf)
        {
        }

        internal override IPaymentFileFormat GetFileFormat(IBankPaymentDetails details, System.IO.Stream output, IBankFileFormatOptions bankFileFormatOptions)
        {
            // ANZRaidiusPayroll shares the writer of the case above it. The
            // BankFileFormats.Kiwibank case is the only one that also passes
            // CompanyFile.Company.CompanyName. Any type not listed, including ABA, throws.
            switch (((BankFileFormatOptions)bankFileFormatOptions).Type)
            {
                case BankFileFormats.ANZ:
                case BankFileFormats.ANZRaidiusPayroll:
                    return new ANZ(output, details);
                case BankFileFormats.ASB:
                    return new ASB(output, details);
                case BankFileFormats.BNZ:
                    return new BNZ(output, details);
                case BankFileFormats.NationalBank:
                    return new NationalBank(output, details);
                case BankFileFormats.TSB:
                    return new TSB(output, details);
                case BankFileFormats.Westpac:
                    return new Westpac(output, details);
                case BankFileFormats.RaboBank:
                    return new RaboBank(output, details);
                case BankFileFormats.CityBank:
                    return new Citibank(output, details);
                case BankFileFormats.HSBCBulk:
                    return new HSBCBulkPayments(output, details);
                case BankFileFormats.HSBCBatch:
                    return new HSBCBatchPayments(output, details);
                case BankFileFormats.Kiwibank:
                    return new Kiwibank(output, details, CompanyFile.Company.CompanyName);
                default:
                    throw new HuxleyServiceException(ExceptionCodes.BankExportFormatUnidentified, "Unable to identify bank export format based on bank account number.");
            }
        }

        protected override string Region()
        {
            return "NZ";
        }

        public override IEnumerable<IBankFileFormatOptions> GetBankFormatOptions(ICashPaymentEvent paymentEvent)
        {
            IList<IBankFileFormatOptions> availableFormatOptions = new List<IBankFileFormatOptions>();
            ISAPIAccountService accountService = (ISAPIAccountService)CompanyFile.Application.CreateService<IAccountService>(CompanyFile);

            // The account is read inside its own unit of work, which the using block disposes on
            // every return path, including the early one.
            using (IUnitOfWork unitOfWork = CompanyFile.GetNewUnitOfWork(false)){
                // A null AccountId becomes 0 through GetValueOrDefault before the lookup.
                IAccount payFromAccount = accountService.GetItemById(unitOfWork, paymentEvent.AccountId.GetValueOrDefault());

                // This region's check ignores its format argument, so null is passed. Any
                // Error-severity result means no format is offered and the empty list comes back.
                if (ValidatePaymentAccount(payFromAccount, null).Count(x => x.Severity == Severity.Error) > 0)
                {
                    return availableFormatOptions;
                }

                // Prefixes are compared as plain text and the tests are independent, so an account
                // may match several. "03-1353-..." gets BankFileFormats.RaboBank and then
                // BankFileFormats.Westpac in that order, while the undashed "031353..." matches
                // only the "03" test. An account matching no prefix returns an empty list.
                string bankAccountNumber = payFromAccount.BankingDetails.BankDetails.AccountNumber;

                if (bankAccountNumber.StartsWith("01"))
                {
                    availableFormatOptions.Add(new BankFileFormatOptions(BankFileFormats.ANZ, "ANZ", "txt"));
                }

                if (bankAccountNumber.StartsWith("02"))
                {
                    availableFormatOptions.Add(new BankFileFormatOptions(BankFileFormats.BNZ, "BNZ", "afi"));
                }

                if (bankAccountNumber.StartsWith("03-1353"))
                {
                    availableFormatOptions.Add(new BankFileFormatOptions(BankFileFormats.RaboBank, "Rabobank", "aba"));
                }

                if (bankAccountNumber.StartsWith("03"))
                {
                    availableFormatOptions.Add(new BankFileFormatOptions(BankFileFormats.Westpac, "Westpac", "dbk"));
                }

                if (bankAccountNumber.StartsWith("06"))
                {
                    availableFormatOptions.Add(new BankFileFormatOptions(BankFileFormats.NationalBank, "National Bank", "blk"));
                }

                if (bankAccountNumber.StartsWith("12"))
                {
                    availableFormatOptions.Add(new BankFileFormatOptions(BankFileFormats.ASB, "ASB", "csv"));
                }

                if (bankAccountNumber.StartsWith("15"))
                {
                    availableFormatOptions.Add(new BankFileFormatOptions(BankFileFormats.TSB, "TSB", "tsb"));
                }

                if (bankAccountNumber.StartsWith("30"))
                {
                    // This prefix is the only one that adds two options, HSBCBatch before
                    // HSBCBulk.
                    availableFormatOptions.Add(new BankFileFormatOptions(BankFileFormats.HSBCBatch, "HSBC Batch", "imp"));
                    availableFormatOptions.Add(new BankFileFormatOptions(BankFileFormats.HSBCBulk, "HSBC Bulk", "txt"));
                }

                if (bankAccountNumber.StartsWith("31"))
                {
                    availableFormatOptions.Add(new BankFileFormatOptions(BankFileFormats.CityBank, "Citybank", "txt"));
                }

                if (bankAccountNumber.StartsWith("38"))
                {
                    availableFormatOptions.Add(new BankFileFormatOptions(BankFileFormats.Kiwibank, "Kiwibank", "KBB"));
                }

                return availableFormatOptions;
            }
        }

        internal override IEnumerable<IValidationResult> ValidateFileOptions(DateTime bankProcessingDate, DateTime transmissionDate)
        {
            var validationResults = new List<IValidationResult>();
            // A processing date in the past only warns, and a future processing date is allowed
            // here as long as the transmission checks below pass.
            if (bankProcessingDate.Date < DateUtility.TodayForServices())
            {
                validationResults.Add(new ValidationResult()
                {
                    BusinessObject = bankProcessingDate,
                    PropertyName = "Date",
                    Code = ValidationCodes.PaymentEffectiveDateCantBePast,
                    Parameters = new object[] { DateUtility.TodayForServices() },
                    Severity = Severity.Warning
                });
            }

            // One error covers three cases: transmission before today, transmission after the
            // processing day, or processing more than 60 days after transmission. The first two
            // compare dates only, but the third compares full date-times. Transmission on day T at
            // midnight with processing on day T+60 at 09:00 therefore already fails.
            if (transmissionDate.Date < DateUtility.TodayForServices() || transmissionDate.Date > bankProcessingDate.Date || bankProcessingDate > transmissionDate.AddDays(60))
            {
                validationResults.Add(new ValidationResult()
                {
                    BusinessObject = bankProcessingDate,
                    PropertyName = "Date",
                    Code = ValidationCodes.PaymentOutsideTransmissionDate,
                    Severity = Severity.Error
                });
            }

            return validationResults;
        }

        internal override bool IsBankingDetailsComplete(IBankingDetails bankingDetails)
        {
            // Only the name and number are required. BankNumber is not checked here, even though
            // CreateBankPaymentsDetails copies it into BSBNumber.
            return !string.IsNullOrEmpty(bankingDetails.AccountName)
                    && !string.IsNullOrEmpty(bankingDetails.AccountNumber);
        }

        internal override string GetAccountNumber(IBankingDetails details)
        {
            return details.AccountNumber;
        }

        /// <summary>
        /// notUsed is never read, so null may be passed for it. A missing or incomplete
        /// BankingDetails gives a single BankDetailsRequiredForPayments error.
        /// </summary>
        internal override IEnumerable<IValidationResult> ValidatePaymentAccount(IAccount payFromAccount, IBankFileFormatOptions notUsed)
        {
            var validationResults = new List<IValidationResult>();

            if (payFromAccount.BankingDetails == null || !IsBankingDetailsComplete(payFromAccount.BankingDetails.BankDetails))
            {
                validationResults.Add(new ValidationResult() { BusinessObject = payFromAccount, PropertyName = "BankingDetails", Code = ValidationCodes.BankDetailsRequiredForPayments, Severity = Severity.Error });
            }

            return validationResults;
        }

        internal override IEnumerable<IValidationResult> ValidateSupplierABN(ICard payeeCard, IBankFileFormatOptions bankFileFormatOptions)
        {
            // No payee check applies in this region, so the result is always an empty list.
            return new List<IValidationResult>();
        }

        internal override void UpdateAccountBankingDetails(IAccount account, string detail1, string detail2, string detail3)
        {
            // Only account.Id is read from the argument. The account is fetched again through the
            // service, its three detail fields are overwritten, and the fetched object is saved
            // with UpdateItem.
            var accountService = (ISAPIAccountService)CompanyFile.Application.CreateService<IAccountService>(CompanyFile);
            var account1 = accountService.GetItemById(account.Id);
            account1.BankingDetails.BankDetails.Detail1 = detail1;
            account1.BankingDetails.BankDetails.Detail2 = detail2;
            account1.BankingDetails.BankDetails.Detail3 = detail3;
            accountService.UpdateItem(account1);
        }

        protected override BankPaymentDetails CreateBankPaymentsDetails(IAccount payFromAccount, ICashPaymentEvent paymentEvent, DateTime bankProcessingDate, DateTime systemProcessingDate)
        {
            // Text01, Text02 and Text03 of the payment event fill both the Event and the Account
            // particulars, code and reference, so the two sets start out identical.
            // UseSelfBalancingLine follows IncludeSelfBalancingTransaction.
            return new BankPaymentDetails()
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
                AccountParticulars = paymentEvent.Text01,
                AccountCode = paymentEvent.Text02,
                AccountReference = paymentEvent.Text03
            };
        }
    }
}
