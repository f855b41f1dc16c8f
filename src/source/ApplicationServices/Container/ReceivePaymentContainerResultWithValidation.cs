/*
 * Carries the same receive-payment outcome fields as ReceivePaymentContainerResult, with the
 * validation results added alongside them. It is serializable and has plain properties only, so
 * callers get the saved ids and any messages in one object.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class ReceivePaymentContainerResultWithValidation : IReceivePaymentContainerResultWithValidation
    {
        public IEnumerable<IValidationResult> ValidationResults { get; set; }

        public IEnumerable<int> ListOfSaleEventToPrint { get; set; }

        public Nullable<int> SavedReceivePaymentId { get; set; }

        public Nullable<int> SurchargeCashReceiptEventId { get; set; }

        public Nullable<int> MerchantExpenseEventId { get; set; }

        public string SavedReceivePaymentEventId { get; set; }
    }
}
