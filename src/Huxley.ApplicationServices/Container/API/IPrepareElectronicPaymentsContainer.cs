using System;
using System.Collections.Generic;
using System.IO;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>
    /// An electronic payment (a spend money event whose lines pay other events) and how its bank file is to be made.
    /// </summary>
    public interface IPrepareElectronicPaymentsContainer : IObjectContainer
    {
        ICashPaymentEvent CashPayment { get; set; }
        string CashPaymentNextEventId { get; set; }
        bool IsReversalMode { get; set; }
        string FileExtension { get; set; }
        ComplianceRegion ComplianceRegion { get; set; }
        bool SaveBankFile { get; set; }
        DateTime BankProcessingDate { get; set; }
        DateTime TransmissionDate { get; set; }
        DateTime DateOccurred { get; set; }
        Stream Output { get; set; }
        IBankFileFormatOptions BankFileFormatOptions { get; set; }
        IEnumerable<int> PreviouslySelectedIds { get; set; }
    }
}
