// Stand-in for the product's API model (VALNEVIK.Huxley.API): validation codes and the product's exceptions.
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.API
{
    public enum ValidationCodes
    {
        None,
        InvalidValue,
        AccountMissing,
        AccountInvalidFormat,
        CurrencyGainLossAccountHasBalance,
        CompanyHasForeignCurrencyAccounts,
        CompanyHasForeignCurrencyCards,
        CompanyHasForeignCurrencyJournals
    }

    public enum ExceptionCodes
    {
        Validation_NoFeatureService
    }

    public class HuxleyApplicationException : Exception
    {
        public HuxleyApplicationException(ExceptionCodes code, string message) : base(message)
        {
            Code = code;
        }

        public ExceptionCodes Code { get; private set; }
    }

    public class HuxleyValidationException : Exception
    {
        public HuxleyValidationException(IEnumerable<IValidationResult> validationResults)
            : this(validationResults, "The object is not valid.")
        {
        }

        public HuxleyValidationException(IValidationResult validationResult)
            : this(new[] { validationResult })
        {
        }

        public HuxleyValidationException(IValidationResult validationResult, string message)
            : this(new[] { validationResult }, message)
        {
        }

        public HuxleyValidationException(IEnumerable<IValidationResult> validationResults, string message) : base(message)
        {
            ValidationResults = validationResults.ToList();
        }

        public IEnumerable<IValidationResult> ValidationResults { get; private set; }
    }
}
