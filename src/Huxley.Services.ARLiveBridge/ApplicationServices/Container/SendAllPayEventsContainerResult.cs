/*
 * Reports whether sending all pay events succeeded, judged by whether any validation results were
 * produced.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Utilities.General;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class SendAllPayEventsContainerResult : API.ISendAllPayEventsContainerResult
    {
        private IEnumerable<IValidationResult> _validationResults;

        public SendAllPayEventsContainerResult(IEnumerable<IValidationResult> validationResults)
        {
            // A null argument becomes an empty list, so IsSuccess is then true.
            _validationResults = validationResults ?? new List<IValidationResult>();
        }

        public bool IsSuccess => _validationResults.IsEmpty();
    }
}
