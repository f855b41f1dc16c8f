/*
 * Reports whether sending a single pay event succeeded. IsSuccess holds only when the validation
 * results given to the constructor are empty.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Utilities.General;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class SendPayEventContainerResult : API.ISendPayEventContainerResult
    {
        private IEnumerable<IValidationResult> _validationResults;

        public SendPayEventContainerResult(IEnumerable<IValidationResult> validationResults)
        {
            // The sequence is stored as given, with no replacement for null.
            _validationResults = validationResults;
        }
        public bool IsSuccess => _validationResults.IsEmpty();
    }
}
