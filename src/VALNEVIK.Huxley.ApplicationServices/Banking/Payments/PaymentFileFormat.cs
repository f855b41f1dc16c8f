/*
 * Base for payment-file writers that emit a header, one record per line and a footer to a caller's
 * stream. The first ProcessLine opens a StreamWriter and calls WriteHeader once, and every call
 * then writes the record, counts it and adds its amount to a per-type sum. Flush writes the footer
 * and flushes only if a writer exists, so a batch with no lines produces no output. Validation
 * hooks return empty lists unless overridden.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Banking.Payments
{
    internal abstract class PaymentFileFormat : IPaymentFileFormat
    {
        /// <summary>
        /// Null until the first ProcessLine, so derived WriteHeader and WriteLine see it set, and
        /// WriteFooter runs only after it is.
        /// </summary>
        protected StreamWriter _writer;
        private readonly Stream _output;
        private bool _isInitialized;
        protected readonly IBankPaymentDetails _bankDetails;
        private int _linesCount;
        protected readonly Dictionary<PaymentTransactionType, decimal> _totals;

        protected PaymentFileFormat(Stream stream, IBankPaymentDetails details)
        {
            _output = stream;
            _isInitialized = false;
            _bankDetails = details;
            _linesCount = 0;
            _totals = new Dictionary<PaymentTransactionType, decimal>();
        }

        protected abstract void WriteHeader();
        protected abstract void WriteLine(IBankPaymentLine line);
        protected abstract void WriteFooter();

        public void ProcessLine(IBankPaymentLine line)
        {
            if (!_isInitialized)
            {
                _writer = new StreamWriter(_output);
                WriteHeader();
                _isInitialized = true;
            }
            WriteLine(line);
            _linesCount++;
            // Sums per transaction type; two lines of one type for 10 and 5 leave 15 under that
            // type.
            if (_totals.ContainsKey(line.Type))
            {
                _totals[line.Type] += line.Amount.Value;
            }
            else
            {
                _totals.Add(line.Type, line.Amount.Value);
            }
        }

        public void Flush()
        {
            if (_writer != null)
            {
                WriteFooter();
                _writer.Flush();
            }
        }

        protected decimal Total
        {
            get
            {
                decimal total = 0;
                // Adds every enum value's stored sum and skips unseen types; with no lines the
                // total is 0.
                foreach (PaymentTransactionType type in Enum.GetValues(typeof (PaymentTransactionType)))
                {
                    if (_totals.ContainsKey(type))
                    {
                        total += _totals[type];
                    }
                }
                return total;
            }
        }

        protected int LinesCount
        {
            get { return _linesCount; }
        }

        public virtual List<IValidationResult> ValidateHeader()
        {
            return new List<IValidationResult>();
        }

        public virtual List<IValidationResult> ValidateLine(IBankPaymentLine line)
        {
            return new List<IValidationResult>();
        }
    }
}
