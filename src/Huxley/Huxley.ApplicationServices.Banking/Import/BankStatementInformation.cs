using System;
using VALNEVIK.Huxley.API.Services.Banking;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Import
{
    /// <summary>
    /// Information about the imported bank statement.
    /// </summary>
    [Serializable]
    public class BankStatementInformation : IBankStatementInformation, ICloneable
    {
        /// <summary>
        /// Full bank account number 00|0000|000000000(00)
        /// </summary>
        public string BankAccount
        {
            // Parts are joined with "|" and are not padded, so each part keeps the width it was
            // stored with. A null part shows as empty.
            get { return BankId + "|" + BranchId + "|" + BankAccountId; }
        }

        /// <summary>
        /// Bank number.
        /// </summary>
        public string BankId { get; set; }

        /// <summary>
        /// Branch number.
        /// </summary>
        public string BranchId { get; set; }

        /// <summary>
        /// Account number.
        /// </summary>
        public string BankAccountId { get; set; }

        /// <summary>
        /// Account type.
        /// </summary>
        public string BankAccountType { get; set; }

        /// <summary>
        /// Start date of the transactions in the statement.
        /// </summary>
        public DateTime? StatementStartDate { get; set; }

        /// <summary>
        /// End date of the transactions in the statement.
        /// </summary>
        public DateTime? StatementEndDate { get; set; }

        /// <summary>
        /// The book balance in the imported statement.
        /// </summary>
        public decimal? BalanceAmount { get; set; }

        /// <summary>
        /// The date of the book balance.
        /// </summary>
        public DateTime? BalanceDate { get; set; }

        /// <summary>
        /// The available balance in the imported statement.
        /// </summary>
        public decimal? AvailableBalance { get; set; }

        /// <summary>
        /// The date of the available balance.
        /// </summary>
        public DateTime? AvailableBalanceDate { get; set; }

        /// <summary>
        /// Format for bookBalance and availableBalance.
        /// </summary>
        public string CurrencyFormat { get; set; }

        /// <summary>
        /// Clones the current BankStatementInformation instance
        /// </summary>
        /// <returns>a new BankStatementInformation with all properties equal to the current instance</returns>
        public object Clone()
        {
            // Every settable property is a string or a nullable value type, so setting a property
            // on the clone never changes the original. BankAccount is derived and follows the
            // copied parts.
            return new BankStatementInformation
                       {
                           BankId = BankId,
                           BranchId = BranchId,
                           BankAccountId = BankAccountId,
                           BankAccountType = BankAccountType,
                           StatementStartDate = StatementStartDate,
                           StatementEndDate = StatementEndDate,
                           BalanceAmount = BalanceAmount,
                           BalanceDate = BalanceDate,
                           AvailableBalance = AvailableBalance,
                           AvailableBalanceDate = AvailableBalanceDate,
                           CurrencyFormat = CurrencyFormat
                       };
        }
    }
}
