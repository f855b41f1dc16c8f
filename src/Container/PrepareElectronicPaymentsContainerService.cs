/*
 * Prepares electronic payments. It loads or creates a cash payment event in a container, validates
 * it, and then either builds a bank file through the payments service in the chosen format or
 * saves a reversal. PerformProcessing leaves any built file in an instance field, which
 * ProcessContainerCustom clears before calling ProcessContainer and reads afterward. The ids a
 * user last selected are kept as a comma-separated company property.
 * StoreSelectedRowsToCompanyProperty writes that property, and each container setup reads it back.
 * The payments and cash payment event services are created once per instance and reused.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Banking;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Utilities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(IPrepareElectronicPaymentsContainerService))]
    [EndpointContract(typeof(IPrepareElectronicPaymentsContainerService))]
    public class PrepareElectronicPaymentsContainerService :
        ObjectContainerBusinessServiceBase<PrepareElectronicPaymentsContainer, IPrepareElectronicPaymentsContainer>,
        IPrepareElectronicPaymentsContainerService
    {
        #region Constructors and Destructor

        public PrepareElectronicPaymentsContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        #endregion

        #region Constants

            /// <summary>
            /// Upper bound on the length of the stored selection string.
            /// StoreSelectedRowsToCompanyProperty rejects longer strings before it touches the
            /// property.
            /// </summary>
            private const int PEP_SELECTEDROWS_MAX_LENTGH = 255;
            /// <summary>
            /// Name of the company property that holds the selected ids as comma-separated
            /// integers. SetupPreviouslySelectedRows reads it and
            /// StoreSelectedRowsToCompanyProperty writes it.
            /// </summary>
            private const string PEP_SELECTEDROWS = "PEP.SelectedRows";

        #endregion

        #region Instance Members

        /// <summary>
        /// Created on first use by GetPaymentsService and reused for the life of this instance, as
        /// is the cash payment event service below.
        /// </summary>
        private IPaymentsService _paymentsService;
        private ISAPICashPaymentEventService _cashPaymentService;
        /// <summary>
        /// Output of the last PerformProcessing run that built a file. It is null when no file was
        /// built, since ProcessContainerCustom resets it before each run.
        /// </summary>
        private byte[] _bankFileBuffer; 

        #endregion

        /// <summary>
        /// Rebuilds the bank file for an existing payment. A date left at DateTime.MinValue counts
        /// as unset and falls back to the payment's own DateOccurred. For example, a container with
        /// only TransmissionDate set uses the payment's date as the payment date and its own
        /// transmission date.
        /// </summary>
        public byte[] RecreateBankFile(IPrepareElectronicPaymentsContainer container)
        {
            DateTime paymentDate, transmissionDate;
            if (container.DateOccurred == DateTime.MinValue)
            {
                paymentDate = container.CashPayment.DateOccurred;
            }
            else
            {
                paymentDate = container.DateOccurred;
            }

            if (container.TransmissionDate == DateTime.MinValue)
            {
                transmissionDate = container.CashPayment.DateOccurred;
            }
            else
            {
                transmissionDate = container.TransmissionDate;
            }

            // The format comes from GetBankFileFormatOptions, which throws when no option fits the
            // container's file extension.
            return GetPaymentsService().RecreateBankFile(container.CashPayment, paymentDate, transmissionDate, GetBankFileFormatOptions(container));
        }

        protected override void SetupCompositeObject(CompositeObjectBase<PrepareElectronicPaymentsContainer> composite)
        {
            base.SetupCompositeObject(composite);
            // Loads lookup values for the bank transaction set once the base setup has run.
            SetLookupValues(composite, SetType.BankTransaction);
        }

        protected override void SetupContainerObjectById(PrepareElectronicPaymentsContainer container, int id)
        {
            base.SetupContainerObjectById(container, id);

            ISAPICashPaymentEventService service = GetCashPaymentEventService();
            // The container's payment is the stored event with this id, and the previously
            // selected ids are then read from the company property.
            container.CashPayment = service.GetItemById(id);

            SetupPreviouslySelectedRows(container);
        }

        private void SetupPreviouslySelectedRows(PrepareElectronicPaymentsContainer container)
        {
            // A missing property, or one that is not a string property, yields null and leaves
            // PreviouslySelectedIds empty.
            var idsCsv = CreateService<ICompanyPropertyService>().GetPropertyByName(PEP_SELECTEDROWS) as ICompanyPropertyString;
            var idsValue = idsCsv != null ? idsCsv.Value : null;
            // Set first so that a blank or absent value still leaves a non-null, empty sequence.
            container.PreviouslySelectedIds = Enumerable.Empty<int>();

            if (!string.IsNullOrEmpty(idsValue))
            {
                // Each comma-separated piece must parse as an int, or int.Parse throws. For
                // example, "12,40" gives the ids 12 and 40.
                var ids = idsValue.Split(',');
                var selectedIds = new int[ids.Length];
                for (int i = 0; i < ids.Length; i++)
                {
                    selectedIds[i] = int.Parse(ids[i]);
                }

                container.PreviouslySelectedIds = selectedIds.ToList();
            }
        }

        public override void SetupContainerObjectNewContainer(PrepareElectronicPaymentsContainer container)
        {
            base.SetupContainerObjectNewContainer(container);

            ISAPICashPaymentEventService service = GetCashPaymentEventService();
            // A new container gets a fresh payment event along with the next electronic payment
            // event id.
            container.CashPayment = service.GetNewItem();
            container.CashPaymentNextEventId = service.GetNextElectronicPaymentEventId();

            SetupPreviouslySelectedRows(container);
        }

        /// <summary>
        /// Creates one line per EventLine that gets passed...
        /// </summary>
        /// <param name="items">The Tuple is ordered as:(EventType, EventId, AccountId,OutstandingAmount)</param>
        public IDictionary<int, ICashPaymentEventElectronicPaymentLine> GetNewLinesBySelectedIds(List<Tuple<ElectronicPaymentTypes, int, int, decimal>> items)
        {
            // Lines are keyed by event id (Item2), so two tuples with the same event id make Add
            // throw.
            var selectedAps = new Dictionary<int, ICashPaymentEventElectronicPaymentLine>();
            
            foreach (var item in items)
            {
                ICashPaymentEventElectronicPaymentLine line;
                var service = CreateService<ICashPaymentService>();
                // Each type gets its own line subtype, and the event id goes to that subtype's
                // event-id property. For example, (PayBill, 57, 3, 120.50) yields a PayBill line
                // with PayBillEventId 57, AccountId 3 and Amount 120.50, keyed by 57.
                switch (item.Item1)
                {
                    case ElectronicPaymentTypes.PayBill:
                        line = service.GetNewElectronicPaymentFromPayBillLine();
                        ((ICashPaymentEventElectronicPaymentFromPayBillLine)line).PayBillEventId = item.Item2;
                        break;
                    case ElectronicPaymentTypes.Employee:
                        line = service.GetNewElectronicPaymentFromEmployeePaymentLine();
                        ((ICashPaymentEventElectronicPaymentFromEmployeePaymentLine)line).EmployeePaymentEventId = item.Item2;
                        break;
                    case ElectronicPaymentTypes.PayLiability:
                        line = service.GetNewElectronicPaymentFromPayLiabilityLine();
                        ((ICashPaymentEventElectronicPaymentFromPayLiabilityLine)line).PayLiabilityEventId = item.Item2;
                        break;
                    case ElectronicPaymentTypes.CashPayment:
                        line = service.GetNewElectronicPaymentFromCashPaymentLine();
                        ((ICashPaymentEventElectronicPaymentFromCashPaymentLine) line).CashPaymentEventId = item.Item2;
                        break;
                    default:
                        // An unrecognised type ends the whole call with null, and the lines
                        // already built are discarded.
                        return null;
                }

                line.AccountId = item.Item3;
                line.Amount.Value = item.Item4;
                selectedAps.Add(item.Item2, line);
            }

            return selectedAps;
        }

        public ICompositeObject<IPrepareElectronicPaymentsContainer> GetReversalCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id)
        {
            // Returns null when no composite exists for the id or when its container is not a
            // PrepareElectronicPaymentsContainer.
            var composite = GetCompositeObjectById(objectSetVersions, id);
            if (composite == null) return null;
            
            var container = composite.ObjectContainer as PrepareElectronicPaymentsContainer;
            if (container == null) return null;

            ISAPICashPaymentEventService service = GetCashPaymentEventService();
            // The loaded payment is replaced by its reversal, which gets its own next event id.
            container.CashPayment = service.GetReversal(container.CashPayment);
            container.CashPaymentNextEventId = service.GetNextElectronicPaymentEventId();

            return composite;
        }

        private IPaymentsService GetPaymentsService()
        {
            if(_paymentsService == null)
            {
                _paymentsService = CreateService<IPaymentsService>();
            }

            return _paymentsService;
        }

        private ISAPICashPaymentEventService GetCashPaymentEventService()
        {
            if (_cashPaymentService == null)
            {
                _cashPaymentService = CreateService<ISAPICashPaymentEventService>();
            }

            return _cashPaymentService;
        }

        protected override void PreValidateContainer(IPrepareElectronicPaymentsContainer container)
        {
            // Rejects a container that has no payment to process.
            if (container.CashPayment == null)
            {
                throw new ArgumentException("You must provide an CashPayment to process", "container");
            }
        }

        public void StoreSelectedRowsToCompanyProperty(string newSelectedIdsString)
        {
            // Checked before any property lookup, so an over-long string changes nothing stored.
            if (newSelectedIdsString.Length > PEP_SELECTEDROWS_MAX_LENTGH)
            {
                throw new HuxleyDataException(ExceptionCodes.PEPSelectedRowsTooLong);
            }

            var pService = CreateService<ICompanyPropertyService>();
            var companyProperty = pService.GetPropertyByName(PEP_SELECTEDROWS) as ICompanyPropertyString;
            // The property is inserted the first time and updated in place on later calls.
            if (companyProperty == null)
            {
                companyProperty = pService.GetNewCompanyPropertyString(PEP_SELECTEDROWS, newSelectedIdsString);
                pService.InsertProperty(companyProperty);
            }
            else
            {
                companyProperty.Value = newSelectedIdsString;
                pService.UpdateProperty(companyProperty);
            }
        }
        
        public PurplePayResponse OnlineProcessWithValidate(string sessionToken, ICashPaymentEvent paymentEvent, DateTime bankProcessingDate, DateTime systemProcessingDate)
        {
            var ps = this.GetPaymentsService();
            // Validates against the online bank format and passes systemProcessingDate for both
            // later date arguments. Only errors stop the call; warnings still go on to
            // OnlineProcess.
            var validationResults = ps.Validate(paymentEvent, bankProcessingDate, systemProcessingDate, systemProcessingDate, ps.GetOnlineBankFormatOption());
            if (validationResults.Any(x => x.Severity == Severity.Error))
            {
                throw new HuxleyValidationException(validationResults);
            }

            return OnlineProcess(sessionToken, paymentEvent, bankProcessingDate, systemProcessingDate);
        }

        public PurplePayResponse OnlineProcess(string sessionToken, ICashPaymentEvent paymentEvent, DateTime bankProcessingDate, DateTime systemProcessingDate)
        {
            var ps = this.GetPaymentsService();
            // Hands the payment straight to the payments service with no validation;
            // OnlineProcessWithValidate is the path that validates first.
            return ps.OnlineProcess(sessionToken, paymentEvent, bankProcessingDate, systemProcessingDate);
        }

        #region Overrides of ObjectContainerService

        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session,IValidationContext context, IPrepareElectronicPaymentsContainer container, bool ignoreWarnings)
        {
            var cashPayment = container.CashPayment;
            // With no payment there is nothing to process, and the session is not submitted.
            if (cashPayment == null) return Enumerable.Empty<IValidationResult>();

            IEnumerable<IValidationResult> results = Enumerable.Empty<IValidationResult>();
            
            // Reversal mode saves the payment event itself, while the other branch builds a bank
            // file.
            if(container.IsReversalMode)
            {
                results = ValidateObject(container.CashPayment, session, context);
                // Errors always stop processing, and warnings stop it only when ignoreWarnings is
                // false. In either case the method returns before SubmitChanges.
                if (results.Any(x => x.Severity == Severity.Error))
                {
                    return results;
                }

                if (!ignoreWarnings && results.Any(x => x.Severity == Severity.Warning))
                {
                    return results;
                }

                ICashPaymentEvent finalResult;
                // The service returns the stored event, which replaces the container's copy, and
                // its results become this method's results.
                results = UpdateServiceObject<IIntCashPaymentEventService, ICashPaymentEvent>(cashPayment, out finalResult);
                container.CashPayment = finalResult;
            }
            else
            {
                var paymentsService = GetPaymentsService();

                var bankFileFormatOptions = paymentsService.GetBankFormatOptions(container.CashPayment);
                // The first option is the default. If an Nwb or Lgb option is present and the
                // container names a file extension, the option whose extension matches, ignoring
                // dots and case, is used instead. For example, ".ABA" matches "aba".
                var fileFormat = bankFileFormatOptions.FirstOrDefault();
                if (bankFileFormatOptions.Any(l => l.Type == BankFileFormats.Nwb || l.Type == BankFileFormats.Lgb) && !string.IsNullOrEmpty(container.FileExtension))
                {
                    fileFormat = bankFileFormatOptions.Where(l => l.FileExtension.ToLower() == container.FileExtension.Replace(".", string.Empty).ToLower()).FirstOrDefault();
                }

                // No options at all, or no option matching the extension, means no file can be
                // produced.
                if (fileFormat == null)
                {
                    throw new HuxleyApplicationException("Cannot determine bank file format.");
                }


                // New Zealand passes the container's TransmissionDate. Other regions pass the
                // current service time in its place.
                if (container.ComplianceRegion == ComplianceRegion.NewZealand)
                {
                    results = ValidateCreateNzBankFile(container, fileFormat, ignoreWarnings);
                    if (results.Any(x => x.Severity == Severity.Error))
                    {
                        return results;
                    }

                    // Same rule as reversal mode: warnings return early unless they are ignored.
                    if (!ignoreWarnings)
                    {
                        if (results.Any(x => x.Severity == Severity.Warning))
                        {
                            return results;
                        }
                    }

                    // The file is kept in _bankFileBuffer so ProcessContainerCustom can hand it
                    // back.
                    _bankFileBuffer = CreateNzBankFile(container, fileFormat, ignoreWarnings);
                }
                else
                {

                    // When SaveBankFile is set, no file is validated or built here, so the buffer
                    // stays null and the results stay empty.
                    if (!container.SaveBankFile)
                    {
                        results = ValidateCreateAuBankFile(container, fileFormat, ignoreWarnings);
                        if (results.Any(x => x.Severity == Severity.Error))
                        {
                            return results;
                        }

                        if (!ignoreWarnings)
                        {
                            if (results.Any(x => x.Severity == Severity.Warning))
                            {
                                return results;
                            }
                        }

                        _bankFileBuffer = CreateAuBankFile(container, fileFormat, ignoreWarnings);
                    }
                }
            }

            // Reached only when no validation step returned early.
            session.SubmitChanges();

            return results;
        }

        public bool ProcessContainerCustom(IPrepareElectronicPaymentsContainer container, out IEnumerable<IValidationResult> results, out byte[] bankFileBuffer)
        {
            // Cleared first so that a buffer left by an earlier call on this instance is not
            // returned when this run builds no file.
            _bankFileBuffer = null;
            var returnResult = ProcessContainer(container, out results);
            bankFileBuffer = _bankFileBuffer;
            return returnResult;
        }

        public void ProcessContainerCustom(IPrepareElectronicPaymentsContainer container, out byte[] bankFileBuffer)
        {
            // Same buffer handling as the overload above, but without returning validation
            // results.
            _bankFileBuffer = null;
            ProcessContainer(container);
            bankFileBuffer = _bankFileBuffer;
        }

        #endregion

        #region OnProcessingContainerSave APIs

        IEnumerable<IValidationResult> ValidateCreateNzBankFile(IPrepareElectronicPaymentsContainer container, IBankFileFormatOptions fileFormat, bool ignoreWarnings)
        {
            // Uses the container's own TransmissionDate and the current service time as the system
            // date.
            return GetPaymentsService().Validate(container.CashPayment, container.DateOccurred, container.TransmissionDate, DateUtility.NowForServices(),fileFormat);
        }

        byte[] CreateNzBankFile(IPrepareElectronicPaymentsContainer container, IBankFileFormatOptions fileFormat, bool ignoreWarnings)
        {
            byte[] bankFileBuffer;
            GetPaymentsService().ProcessPayment(container.CashPayment, container.DateOccurred, container.TransmissionDate, DateUtility.NowForServices(), fileFormat, true, out bankFileBuffer);

            return bankFileBuffer;
        }

        IEnumerable<IValidationResult> ValidateCreateAuBankFile(IPrepareElectronicPaymentsContainer container, IBankFileFormatOptions fileFormat, bool ignoreWarnings)
        {
            // Both later dates are the current service time, unlike the New Zealand variant.
            return GetPaymentsService().Validate(container.CashPayment, container.DateOccurred, DateUtility.NowForServices(), DateUtility.NowForServices(), fileFormat);
        }

        byte[] CreateAuBankFile(IPrepareElectronicPaymentsContainer container, IBankFileFormatOptions fileFormat, bool ignoreWarnings)
        {
            byte[] bankFileBuffer;
            // ProcessPayment fills the out buffer with the file bytes, which are then returned to
            // PerformProcessing.
            GetPaymentsService().ProcessPayment(container.CashPayment, container.DateOccurred, DateUtility.NowForServices(), DateUtility.NowForServices(), fileFormat, true, out bankFileBuffer);

            return bankFileBuffer;
        }

        /// <summary>
        /// Repeats the format choice made in PerformProcessing for use by RecreateBankFile, and
        /// throws when no option fits.
        /// </summary>
        IBankFileFormatOptions GetBankFileFormatOptions(IPrepareElectronicPaymentsContainer container)
        {
            var bankFileFormatOptions = GetPaymentsService().GetBankFormatOptions(container.CashPayment);

            var fileFormat = bankFileFormatOptions.FirstOrDefault();
            if (bankFileFormatOptions.Any(l => l.Type == BankFileFormats.Nwb || l.Type == BankFileFormats.Lgb) && !string.IsNullOrEmpty(container.FileExtension))
            {
                fileFormat = bankFileFormatOptions.Where(l => l.FileExtension.ToLower() == container.FileExtension.Replace(".", string.Empty).ToLower()).FirstOrDefault();
            }

            if (fileFormat == null)
            {
                throw new HuxleyApplicationException("Cannot determine bank file format.");
            }

            return fileFormat;
        }
        #endregion
    }
}
