/*
 * Declares the electronic payments service: reversal loading, turning selected items into new
 * payment lines, storing the selection as a string, online processing, bank file recreation, and
 * processing that yields the bank file as bytes.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPrepareElectronicPaymentsContainerService : IObjectContainerBusinessService<IPrepareElectronicPaymentsContainer>
    {
        byte[] RecreateBankFile(IPrepareElectronicPaymentsContainer container);

        /// <summary>
        /// Each tuple gives an ElectronicPaymentTypes value, two ints and a decimal; the result is
        /// keyed by int.
        /// </summary>
        IDictionary<int, ICashPaymentEventElectronicPaymentLine> GetNewLinesBySelectedIds(List<Tuple<ElectronicPaymentTypes, int, int, decimal>> items);

        ICompositeObject<IPrepareElectronicPaymentsContainer> GetReversalCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id);

        void StoreSelectedRowsToCompanyProperty(string newSelectedIdsString);

        /// <summary>
        /// Takes the same arguments as OnlineProcess below: a session token, the payment event and
        /// two dates.
        /// </summary>
        PurplePayResponse OnlineProcessWithValidate(string sessionToken, ICashPaymentEvent paymentEvent, DateTime bankProcessingDate, DateTime systemProcessingDate);

        PurplePayResponse OnlineProcess(string sessionToken, ICashPaymentEvent paymentEvent, DateTime bankProcessingDate, DateTime systemProcessingDate);

        bool ProcessContainerCustom(IPrepareElectronicPaymentsContainer container, out IEnumerable<IValidationResult> results, out byte[] bankFileBuffer);

        void ProcessContainerCustom(IPrepareElectronicPaymentsContainer container, out byte[] bankFileBuffer);
    }
}
