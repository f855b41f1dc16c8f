/*
 * Carries the same saved id and event id as TransferMoneyEventContainerResult, plus the validation
 * results, so a caller gets the outcome and any messages together.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class TransferMoneyEventContainerResultWithValidation : ITransferMoneyEventContainerResultWithValidation
    {
        public IEnumerable<IValidationResult> ValidationResults { get; set; }

        #region ITransferMoneyEventContainerResult shared properties

        public int? SavedTransferMoneyId { get; set; }

        public string SavedTransferMoneyEventId { get; set; }

        #endregion ITransferMoneyEventContainerResult shared properties
    }
}
