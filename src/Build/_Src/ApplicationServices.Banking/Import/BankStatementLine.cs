using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Banking;
using VALNEVIK.Huxley.Utilities;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Import
{
    /// <summary>
    /// A line in a banking statement.
    /// </summary>
    [Serializable]
    public class BankStatementLine : IBankStatementLine, ICloneable
    {
        /// <summary>
        /// Description is cut to 500 characters and Reference to 8 when they are read.
        /// </summary>
        public const int DESCRIPTION_WIDTH = 500;
        public const int REFERENCE_WIDTH = 8;

        /// <summary>
        /// Keeps its sign. Amount returns the magnitude and IsCredit reads the sign, so setting
        /// -12.50 gives Amount 12.50 and IsCredit false.
        /// </summary>
        private decimal _amount;
        private string _reference;

        /// <summary>
        /// An ID for the line.  Only used for remote import
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// Gets or sets the file position.
        /// </summary>
        /// <value>The file position.</value>
        public int FilePosition { get; set; }

        /// <summary>
        /// Date of the statement line
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BankStatementLine"/> class.
        /// </summary>
        public BankStatementLine()
        {
            // Starts empty rather than null, so Reference can be read before it is set.
            _reference = "";
        }

        /// <summary>
        /// Amount
        /// </summary>
        public decimal Amount
        {
            get { return Math.Abs(_amount); }
            set { _amount = value; }
        }
        
        /// <summary>
        /// Description
        /// </summary>
        public string Description
        {
            get
            {
                if (string.IsNullOrEmpty(Payee))
                {
                    return string.IsNullOrEmpty(Memo) ? "" : Memo.Left(DESCRIPTION_WIDTH);
                }
                // Payee and Memo are joined with one space before truncation, so a long Payee can
                // push Memo out entirely. Payee "Rent" and Memo "May" give "Rent May".
                return string.IsNullOrEmpty(Memo) ? Payee.Left(DESCRIPTION_WIDTH) : string.Format("{0} {1}", Payee, Memo).Left(DESCRIPTION_WIDTH);
            }
        }

        /// <summary>
        /// Is the transaction a credit? (i.e. +ive)
        /// </summary>
        public bool IsCredit { get { return _amount > 0; } }

        /// <summary>
        /// Gets or sets the reference.
        /// </summary>
        /// <value>The reference.</value>
        public string Reference
        {
            // The full value is stored and only the read is truncated. Clone copies the
            // untruncated _reference.
            get { return _reference.Left(REFERENCE_WIDTH); }
            set { _reference = value; }
        }

        /// <summary>
        /// Gets or sets the memo.
        /// </summary>
        /// <value>The memo.</value>
        public string Memo { get; set; }

        /// <summary>
        /// Other accounts name
        /// </summary>
        public string Payee { get; set; }

        /// <summary>Transaction type.</summary>
        public TransactionType Type { get; set; }

        /// <summary>
        /// Particulars or description identifying transaction. 
        /// </summary>
        public string Particulars { get; set; }

        /// <summary>
        /// Code identifying player in direct entry transaction
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// Other accounts name or description for debit entries
        /// </summary>
        public string OtherParty { get; set; }

        /// <summary>
        /// Transaction reference
        /// </summary>
        public string SecondaryReference { get; set; }

        /// <summary>
        /// The transactions that match the amount in the statement.
        /// </summary>
        public IEnumerable<IJournalTransactionLine> PartialMatchedTransactions { get; set; }

        /// <summary>
        /// Whether this matches to reconcile automatically.
        /// </summary>
        public bool Matched { get; set; }

        #region ICloneable Members

        /// <summary>
        /// Create a copy of the current BankStatementLine instance
        /// </summary>
        /// <returns>A Clone of the current instance</returns>
        public object Clone()
        {
            // _amount is copied directly because Amount only returns the magnitude, which would
            // turn a debit into a credit.
            return new BankStatementLine
                       {
                           _amount = _amount,
                           Memo = Memo,
                           Code = Code,
                           Matched = Matched,
                           SecondaryReference = SecondaryReference,
                           OtherParty = OtherParty,
                           Payee = Payee,
                           Type = Type,
                           Particulars = Particulars,
                           Reference = _reference,
                           ID = ID,
                           FilePosition = FilePosition,
                           Date = Date
                       };
        }
        #endregion
    }
}
