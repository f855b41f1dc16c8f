/*
 * Builds a container of receipts to print or email, and records the chosen document action against
 * those receipts. GetPrintReceiptContainer fills the email list first, adding default subject and
 * body text, and then the print list, each through its own filter and each sorted by date and then
 * number. During processing, the list for the current action is checked, split by receipt type,
 * and passed to the cash receipt or receive payment service. For printing, those receipts are also
 * marked as already printed. The services are created on first use and kept in fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.ApplicationServices.CustomEmailContent;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.PresentationDomain.PresentationEntities;
using VALNEVIK.Huxley.Services.API.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(IPrintReceiptContainerService), ProductCode.Accounting, ComplianceRegion.GlobalNonSOX)]
    [EndpointContract(typeof(IPrintReceiptContainerService))]
    public class PrintReceiptContainerService : ObjectContainerBusinessServiceBase<PrintReceiptContainer, IPrintReceiptContainer>, IPrintReceiptContainerService
    {
        private ISAPICashReceiptEventService _cashReceiptService;
        private ISAPIReceivePaymentEventService _receivePaymentService;
        private IPresentationPrintEmailService _presentationPrintEmailService;

        public PrintReceiptContainerService(ICompanyFile cf) : base(cf) { }

        /// <summary>
        /// Base setup runs first, then user preferences, then company preferences.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<PrintReceiptContainer> composite)
        {
            base.SetupCompositeObject(composite);
            SetUserPreferences(composite);
            SetCompanyPreferences(composite);
        }

        #region Validation and Processing

        /// <summary>
        /// Email requires EmailSummaryList and print requires PrintSummaryList; any other action
        /// passes without a check.
        /// </summary>
        protected override void PreValidateContainer(IPrintReceiptContainer container)
        {
            if (container.CurrentDocumentAction == DocumentAction.EmailDocument)
            {
                if (container.EmailSummaryList == null)
                {
                    throw new ArgumentException("You must provide an email receipt list to process", nameof(container));
                }
            }
            else
            {
                if (container.CurrentDocumentAction == DocumentAction.PrintDocument && container.PrintSummaryList == null)
                {
                    throw new ArgumentException("You must provide an print receipt list to process", nameof(container));
                }
            }
        }

        /// <summary>
        /// This step produces no validation results, so the caller always gets an empty sequence
        /// after the changes are submitted.
        /// </summary>
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IPrintReceiptContainer container, bool ignoreWarnings)
        {
            SaveEmailPrintChanges(session, container);
            session.SubmitChanges();
            return Enumerable.Empty<IValidationResult>();
        }

        #endregion

        #region Sub Methods

        private void SaveEmailPrintChanges(IDataContext ds, IPrintReceiptContainer container)
        {
            // Any action other than print takes the email list; if that list is null,
            // UpdateDocumentAction returns without doing anything.
            IEnumerable<IPrintReceiptsSummary> items = container.CurrentDocumentAction == DocumentAction.PrintDocument ? container.PrintSummaryList : container.EmailSummaryList;

            UpdateDocumentAction(ds, items, container.CurrentDocumentAction);
        }

        private void UpdateDocumentAction(IDataContext ds, IEnumerable<IPrintReceiptsSummary> items, DocumentAction documentAction)
        {
            if (items == null)
            {
                return;
            }

            // Each tuple keeps an id with its receipt number, so the id and number sequences built
            // later stay aligned by position.
            var cashReceiptIds = new List<(int id, string receiptNumber)>();
            var receivePaymentIds = new List<(int id, string receiptNumber)>();

            foreach (IPrintReceiptsSummary item in items)
            {
                // Receipts of any other type match neither case and are skipped.
                switch (item.ReceiptType)
                {
                    case PrintingReceiptType.CashReceipt:
                        cashReceiptIds.Add((item.Id, item.ReceiptNumber));
                        break;
                    case PrintingReceiptType.ReceivePayment:
                        receivePaymentIds.Add((item.Id, item.ReceiptNumber));
                        break;
                }
            }

            // Each service is called only when it has receipts. For example, two cash receipts and
            // one receive payment give two calls, one with two ids and one with one id.
            if (cashReceiptIds.Any())
            {
                GetCashReceiptService.UpdateDocumentAction(ds, cashReceiptIds.Select(x => x.id), documentAction);
                // Marking a receipt as already printed happens only for the print action, and this
                // call takes no data context.
                if (documentAction == DocumentAction.PrintDocument)
                    GetCashReceiptService.UpdateReceiptAlreadyPrinted(cashReceiptIds.Select(x => x.id), cashReceiptIds.Select(x => x.receiptNumber));
            }

            if (receivePaymentIds.Any())
            {
                GetReceivePaymentService.UpdateDocumentAction(ds, receivePaymentIds.Select(x => x.id), documentAction);
                if (documentAction == DocumentAction.PrintDocument)
                    GetReceivePaymentService.UpdateReceiptAlreadyPrinted(receivePaymentIds.Select(x => x.id), receivePaymentIds.Select(x => x.receiptNumber));
            }
        }

        #endregion

        #region Services

        /// <summary>
        /// Creates the service on first access and reuses it afterwards; the two properties below
        /// work the same way.
        /// </summary>
        private ISAPICashReceiptEventService GetCashReceiptService => _cashReceiptService ?? (_cashReceiptService = CreateService<ISAPICashReceiptEventService>());

        private ISAPIReceivePaymentEventService GetReceivePaymentService => _receivePaymentService ?? (_receivePaymentService = CreateService<ISAPIReceivePaymentEventService>());

        private IPresentationPrintEmailService GetPresentationPrintEmailService => _presentationPrintEmailService ?? (_presentationPrintEmailService = CreateService<IPresentationPrintEmailService>());

        #endregion

        #region Containers

        /// <summary>
        /// Returns null when there is no composite or when its container is not a
        /// PrintReceiptContainer. Otherwise both lists are filled on the same container before the
        /// composite is returned.
        /// </summary>
        public ICompositeObject<IPrintReceiptContainer> GetPrintReceiptContainer(IEnumerable<IObjectSetVersion> objectSetVersions, IReceiptSummaryFilter printFilter, IReceiptSummaryFilter emailFilter)
        {
            var composite = GetCompositeObject(objectSetVersions);

            if (composite == null)
                return null;

            if (!(composite.ObjectContainer is PrintReceiptContainer container))
                return null;

            GetEmailReceipts(container, emailFilter);
            GetPrintReceipts(container, printFilter);

            return composite;
        }
        #endregion

        #region Utilities

        private void GetPrintReceipts(IPrintReceiptContainer container, IReceiptSummaryFilter filter)
        {
            // Ordering by receipt number within a date gives receipts that share a date a fixed
            // order.
            container.PrintSummaryList = GetPresentationPrintEmailService.GetPrintReceipts(filter).OrderBy(r => r.ReceiptDate).ThenBy(r => r.ReceiptNumber).ToList();
        }

        private void GetEmailReceipts(IPrintReceiptContainer container, IReceiptSummaryFilter filter)
        {
            container.EmailSummaryList = GetPresentationPrintEmailService.GetEmailReceipts(filter).OrderBy(r => r.ReceiptDate).ThenBy(r => r.ReceiptNumber).ToList();
            SetEmailDefaultContent(container.EmailSummaryList);
        }

        private void SetEmailDefaultContent(IEnumerable<IPrintReceiptsEmailSummary> emailStatementList)
        {
            // OfType keeps only the concrete PrintReceiptsEmailSummary items, so other summary
            // implementations keep the subject and body they already had.
            foreach (PrintReceiptsEmailSummary item in emailStatementList.OfType<PrintReceiptsEmailSummary>())
            {
                // If the receipt type matches neither case, emailType stays null and is passed on
                // as null.
                dynamic emailType = null;
                switch (((IPrintReceiptsEmailSummary)item).ReceiptType)
                {
                    case PrintingReceiptType.CashReceipt:
                        emailType = EmailType.CashReceipt;
                        break;
                    case PrintingReceiptType.ReceivePayment:
                        emailType = EmailType.CashReceipt;
                        break;
                }
                // A new content service is created for each item rather than cached like the other
                // services.
                ICustomEmailContentService service = CompanyFile.Application.CreateService<ICustomEmailContentService>(CompanyFile);

                // The result is dynamic, so Subject and Body are resolved at run time; a result
                // without those members throws a RuntimeBinderException.
                dynamic customEmailSummary = service.GetCustomEmailContent(emailType, item.Id, item);
                item.EmailSubject = customEmailSummary.Subject;
                item.EmailBody = customEmailSummary.Body;
            }
        }
        #endregion
    }
}
