// Stand-in for the product's API model: the contracts of the bank payment services (PaymentServiceAU/NZ implement it) and of statement import
// (StatementImportService and its readers implement them) (VALNEVIK.Huxley.API.Services.Banking).
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.API.Services.Banking
{
    public interface IPaymentsService : IService
    {
        IEnumerable<IBankFileFormatOptions> GetBankFormatOptions(ICashPaymentEvent paymentEvent);
        IBankFileFormatOptions GetOnlineBankFormatOption();
        IEnumerable<IValidationResult> Validate(ICashPaymentEvent paymentEvent, DateTime bankProcessingDate, DateTime transmissionDate, DateTime systemProcessingDate, IBankFileFormatOptions bankFileFormatOptions);
        ICashPaymentEvent ProcessPayment(ICashPaymentEvent paymentEvent, DateTime bankProcessingDate, DateTime transmissionDate, DateTime systemProcessingDate, IBankFileFormatOptions bankFileFormatOptions, bool generateBankFile, out byte[] bankFileBuffer);
        byte[] RecreateBankFile(ICashPaymentEvent paymentEvent, DateTime bankProcessingDate, DateTime systemProcessingDate, IBankFileFormatOptions bankFileFormatOptions);
        PurplePayResponse OnlineProcess(string sessionToken, ICashPaymentEvent paymentEvent, DateTime bankProcessingDate, DateTime systemProcessingDate);
    }

    public enum ImportResultType
    {
        Error,
        Warning
    }

    public delegate void ImportProgress(int linesRead);

    public interface IStatementImportService : IService
    {
        event ImportProgress ImportProgress;
        IStatementImportFinalResult ImportTransactionsFromFile(byte[] data);
        IStatementImportFinalResult ImportStatement(byte[] data);
        void ClearForReconciliation(IEnumerable<IJournalTransactionLine> transactions, IEnumerable<IBankStatementLine> statementLines);
    }

    public interface IBankStatementLine
    {
        string ID { get; set; }
        DateTime Date { get; set; }
        decimal Amount { get; set; }
        string Description { get; }
        bool IsCredit { get; }
        string Reference { get; set; }
        string Memo { get; set; }
        string Payee { get; set; }
        IEnumerable<IJournalTransactionLine> PartialMatchedTransactions { get; set; }
        bool Matched { get; set; }
    }

    public interface IBankStatementInformation
    {
        string BankAccount { get; }
        DateTime? StatementStartDate { get; }
        DateTime? StatementEndDate { get; }
        decimal? BalanceAmount { get; }
        DateTime? BalanceDate { get; }
    }

    public interface IStatementImportResult
    {
        ImportResultType Type { get; }
        string OriginalDate { get; }
        string OriginalCheque { get; }
        string OriginalAmount { get; }
        string OriginalPayee { get; }
        IBankStatementLine ImportedLine { get; }
        Exception ImportException { get; }
    }

    public interface IStatementImportFinalResult
    {
        IEnumerable<IBankStatementLine> BankStatementLines { get; }
        IBankStatementInformation BankStatementInformation { get; }
        IEnumerable<IStatementImportResult> StatementImportResults { get; }
    }
}
