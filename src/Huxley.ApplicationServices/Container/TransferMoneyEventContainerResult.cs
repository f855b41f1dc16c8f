/*
 * Carries the outcome of saving a transfer money event: the saved record's nullable numeric id and
 * its event id string.
 */
using System;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class TransferMoneyEventContainerResult : ITransferMoneyEventContainerResult
    {
        #region ITransferMoneyEventContainerResult shared properties

        public int? SavedTransferMoneyId { get; set; }

        public string SavedTransferMoneyEventId { get; set; }

        #endregion ITransferMoneyEventContainerResult shared properties
    }
}
