/*
 * Holds, as a serializable set of plain properties, the inputs for preparing an electronic
 * payment: the cash payment event and the identifier of its next event, reversal and save-file
 * flags, file extension, compliance region, processing, transmission and occurrence dates, the
 * output stream, bank file format options and previously selected ids. It has no logic of its own,
 * so callers fill every value it needs.
 */
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using System;
using System.Collections.Generic;
using System.IO;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
  [Serializable]
  public class PrepareElectronicPaymentsContainer : IPrepareElectronicPaymentsContainer
  {
    #region IPrepareElectronicPaymentsContainer Members
    public ICashPaymentEvent CashPayment { get; set; }

    public string CashPaymentNextEventId { get; set; }

    public bool IsReversalMode { get; set; }
    public string FileExtension { get; set; }

    public ComplianceRegion ComplianceRegion { get; set; }

    public bool SaveBankFile { get; set; }
    public DateTime BankProcessingDate { get; set; }
    public DateTime TransmissionDate { get; set; }
    public DateTime DateOccurred { get; set; }
    public Stream Output { get; set; }
    public IBankFileFormatOptions BankFileFormatOptions { get; set; }
    public IEnumerable<int> PreviouslySelectedIds { get; set; }
    #endregion
  }
}
