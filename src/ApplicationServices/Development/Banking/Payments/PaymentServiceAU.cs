/*
 * Australian payment service that checks a paying account, its payees and the file dates, and
 * creates the bank file writer for an accepted format. A single format option is offered, and both
 * BankFileFormats.ABA and ANZRaidiusPayroll are written by BankFormats.ABA. ValidatePaymentAccount
 * builds on IsBankingDetailsComplete and GetAccountNumber, which prefers ABAAccountNumber over
 * AccountNumber. ValidateSupplierABN adds a separate payee check that applies only to
 * ANZRaidiusPayroll.
 */
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Account;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Banking;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.ApplicationServices.Banking.Payments.FileFormats;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.ValidationFramework;
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.BusinessLayer.Core;
using VALNEVIK.Huxley.Utilities;
using System.Text.RegularExpressions;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments
{
    [RegisterProfiledType(typeof(IPaymentsService), Region = ComplianceRegion.Australia)]
    [EndpointContract(typeof(IPaymentsService))]
    public class PaymentServiceAU : PaymentsServiceBase
    {
        public PaymentServiceAU(ICompanyFile cf)
            : base(cf)
        {
        }

        /// <summary>
        /// Only employees paid by DirectDeposit count as electronically payable; every other
        /// PayMethod is excluded.
        /// </summary>
        protected override bool IsElectronicallyPayable(IEmployee employee)
        {
            return employee.PaymentMethod == PayMethod.DirectDeposit;
        }

        internal override IPaymentFileFormat GetFileFormat(IBankPaymentDetails details, System.IO.Stream output, IBankFileFormatOptions bankFileFormatOptions)
        {
            // Any other format type falls through to the exception below, including types offered
            // by other regions.
            if (((BankFileFormatOptions)bankFileFormatOptions).Type == BankFileFormats.ABA ||
                bankFileFormatOptions.Type == BankFileFormats.ANZRaidiusPayroll)
            {
                return new BankFormats.ABA(output, details);
            }
            throw new HuxleyServiceException(ExceptionCodes.BankExportFormatUnidentified, "Unable to identify bank export format based on bank account number.");
        }

        public override IEnumerable<IBankFileFormatOptions> GetBankFormatOptions(ICashPaymentEvent paymentEvent)
        {
            // The list is the same for every payment event. ANZRaidiusPayroll is accepted by
            // GetFileFormat and the validators but is not offered here.
            return new List<IBankFileFormatOptions> {
                   new BankFileFormatOptions(BankFileFormats.ABA, "ABA", "ABA") {  }
                };
        }

        protected override string Region()
        {
            return "AU";
        }

        internal override bool IsBankingDetailsComplete(IBankingDetails bankingDetails)
        {
            // All three fields must be non-empty. The account number comes from GetAccountNumber,
            // so an empty ABAAccountNumber with a filled AccountNumber still counts as complete.
            return !string.IsNullOrEmpty(bankingDetails.AccountName)
                    && !string.IsNullOrEmpty(GetAccountNumber(bankingDetails))
                    && !string.IsNullOrEmpty(bankingDetails.BankNumber);
        }

        internal override string GetAccountNumber(IBankingDetails details)
        {
            // ABAAccountNumber wins whenever it is non-empty: with ABAAccountNumber "123" and
            // AccountNumber "456-789", the result is "123".
            if (!string.IsNullOrEmpty(details.ABAAccountNumber))
            {
                return details.ABAAccountNumber;
            }
            return details.AccountNumber;
        }

        private static bool IsAccountNumberValidForABA(string accountNumber)
        {
            // Accepts one to nine digits and nothing else: "123456789" passes, while "1234567890"
            // and "12-345" both fail.
            var match = Regex.Match(accountNumber,
                @"^[\d]{1,9}$");
            return match.Success;
        }

        internal override IEnumerable<IValidationResult> ValidatePaymentAccount(IAccount payFromAccount, IBankFileFormatOptions bankFileFormatOptions)
        {
            var validationResults = new List<IValidationResult>();

            // ANZRaidiusPayroll skips every account check and yields an empty list.
            if (bankFileFormatOptions.Type == BankFileFormats.ANZRaidiusPayroll)
                return validationResults;

            // Returning here keeps the checks below from reading BankDetails and the other members
            // of a null BankingDetails.
            if (payFromAccount.BankingDetails == null)
            {
                validationResults.Add(new ValidationResult() { BusinessObject = payFromAccount, PropertyName = "BankingDetails", Code = ValidationCodes.BankingDetailsIncompleteForPayments, Severity = Severity.Error });
                return validationResults;
            }

            // The checks below accumulate rather than stop, so one account can collect several
            // errors. BankingDetailsIncompleteForPayments can appear twice when both this test and
            // the BankCode test fail.
            if (!IsBankingDetailsComplete(payFromAccount.BankingDetails.BankDetails) || string.IsNullOrEmpty(payFromAccount.BankingDetails.CompanyTradingName))
            {
                validationResults.Add(new ValidationResult() { BusinessObject = payFromAccount, PropertyName = "BankingDetails", Code = ValidationCodes.BankingDetailsIncompleteForPayments, Severity = Severity.Error });
            }

            // The digit test runs only on complete details, so an empty account number produces
            // the incomplete error alone. AccountNumberTooLongForABA is also the code used when
            // the number holds non-digit characters.
            if (IsBankingDetailsComplete(payFromAccount.BankingDetails.BankDetails) && !IsAccountNumberValidForABA(GetAccountNumber(payFromAccount.BankingDetails.BankDetails)))
            {
                validationResults.Add(new ValidationResult() { BusinessObject = payFromAccount, PropertyName = "BankingDetails", Code = ValidationCodes.AccountNumberTooLongForABA, Severity = Severity.Error });
            }

            // BankCode and DirectEntryUserId are examined only when CreateBankFile is set. With it
            // off, BankFileCreationNotEnabled is the only result from this pair of checks.
            if (!payFromAccount.BankingDetails.CreateBankFile)
            {
                validationResults.Add(new ValidationResult() { BusinessObject = payFromAccount, PropertyName = "BankingDetails", Code = ValidationCodes.BankFileCreationNotEnabled, Severity = Severity.Error });
            }
            else if (string.IsNullOrEmpty(payFromAccount.BankingDetails.BankCode) ||
                     string.IsNullOrEmpty(payFromAccount.BankingDetails.DirectEntryUserId))
            {
                validationResults.Add(new ValidationResult() { BusinessObject = payFromAccount, PropertyName = "BankingDetails", Code = ValidationCodes.BankingDetailsIncompleteForPayments, Severity = Severity.Error });
            }

            return validationResults;
        }

        internal override IEnumerable<IValidationResult> ValidateSupplierABN(ICard payeeCard, IBankFileFormatOptions bankFileFormatOptions)
        {
            // An error is produced only when all three conditions hold: the format is
            // ANZRaidiusPayroll, the card is a Supplier, and SupplierAbn.IsBlank() is true. Any
            // other combination returns an empty list.
            if (bankFileFormatOptions.Type != BankFileFormats.ANZRaidiusPayroll || payeeCard.Type != CardType.Supplier || !payeeCard.SupplierAbn.IsBlank())
            {
                return new List<IValidationResult>();
            }
            return new List<IValidationResult>()
            {
                new ValidationResult
                {
                    BusinessObject = payeeCard,
                    Code = ValidationCodes.SupplierAbnRequiredForValnevikPayRaidius,
                    Severity = Severity.Error
                }
            };
        }

        internal override IEnumerable<IValidationResult> ValidateFileOptions(DateTime bankProcessingDate, DateTime transmissionDate)
        {
            var validationResults = new List<IValidationResult>();
            // Only the date part of bankProcessingDate is compared, so any day other than
            // TodayForServices() yields exactly one warning: yesterday gives the past warning,
            // tomorrow the future one. Both are warnings rather than errors, and transmissionDate
            // is never read.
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

            if (bankProcessingDate.Date > DateUtility.TodayForServices())
            {
                validationResults.Add(new ValidationResult()
                {
                    BusinessObject = bankProcessingDate,
                    PropertyName = "Date",
                    Code = ValidationCodes.PaymentEffectiveDateCantBeFuture,
                    Parameters = new object[] { DateUtility.TodayForServices() },
                    Severity = Severity.Warning
                });
            }

            return validationResults;
        }

        /// <summary>
        /// Does nothing for this region, so the account is left unchanged.
        /// </summary>
        internal override void UpdateAccountBankingDetails(IAccount account, string detail1, string detail2, string detail3)
        {
        }
    }
}
