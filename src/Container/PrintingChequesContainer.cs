/*
 * Lists cheques for printing and records them as printed, or saves the user's chosen cheque form
 * template. GetPrintingChequeSummaries fetches summaries filtered by account, cheque range, type,
 * dates and unprinted-only. It sorts them by date and then by number, reads the saved form name
 * from a user property, and builds a drill-down map keyed by summary id. Processing either stores
 * FormName in that user property when IsSaveFormTemplate is set, or marks each listed cheque as
 * printed through the event service for its cheque type and submits the session. Each service is
 * created on first use and cached in a field.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    
    using API;
    using Core;
    
    using Huxley.API.Configuration;
    using Huxley.API.Core;
    using BusinessLayer.Framework.Core;    
    using DataAccessLayer.Data;

    using ServiceModel;
    using VALNEVIK.Huxley.API.Core.Validation;
    using VALNEVIK.Huxley.API.Entities;
	using VALNEVIK.Huxley.Services.API.Validation;
    using VALNEVIK.Huxley.Presentation.API;
    using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
	using Huxley.Services;

    using Services.API.EntityServices;

    using Huxley.Services.API.PayrollAU.Services;

    using Huxley.API.Services.Core;
    using Huxley.API.Services.Accounting;
    using Huxley.API.Services.PayrollAU;

    /// <summary>
    /// IsSaveFormTemplate switches processing between saving FormName and recording PrintingCheques
    /// as printed.
    /// </summary>
    public class PrintingChequesContainer : IPrintingChequesContainer
    {
        public IEnumerable<IPrintingChequeSummary> PrintingCheques { get; set; }
        
        /// <summary>
        /// Maps each summary id to that summary's IsDeletable value and is rebuilt on every load by
        /// GetDrillDownState.
        /// </summary>
        public Dictionary<int, bool> DrillDownStateList { get; set; }

        public bool IsSaveFormTemplate { get; set; }

        public string FormName { get; set; }
    }

    [RegisterProfiledTypeAttribute(
    typeof(IPrintingChequesContainerService),
    ProductCode.None,
    ComplianceRegion.None)]
    [EndpointContract(typeof(IPrintingChequesContainerService))]
    public class PrintingChequesContainerService : ObjectContainerBusinessServiceBase<PrintingChequesContainer, IPrintingChequesContainer>, IPrintingChequesContainerService
    {
        // Services
        private IPresentationPrintEmailService _presentationPrintEmailService;
        private ISAPICashPaymentEventService _cashPaymentEventService;
        private ISAPIPayBillEventService _payBillEventService;
        private ISAPIPayRefundEventService _payRefundEventService;
        private ISAPIEmployeePaymentEventService _employeePaymentEventService;
        private IUserPropertyService _userPropertyService;

        public PrintingChequesContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        protected override void SetupCompositeObject(CompositeObjectBase<PrintingChequesContainer> composite)
        {
            base.SetupCompositeObject(composite);

            this.SetUserPreferences(composite);
            this.SetDefaultAccounts(composite);
            this.SetLookupValues(composite, SetType.PrintingChequeOptions);
        }

        /// <summary>
        /// Uses GetCompositeObject rather than a new-container build, and returns null when either
        /// the composite or its container is missing.
        /// </summary>
        public ICompositeObject<IPrintingChequesContainer> GetPrintingChequeSummaries(IEnumerable<IObjectSetVersion> objectSetVersions, int? accountId, string chequeFromId, string chequeToId, ChequeTypeFilter chequeTypeFilter, DateTime? fromDate, DateTime? toDate, bool selectUnprintedOnly)
        {
            var composite = GetCompositeObject(objectSetVersions);
            if (composite == null)
                return null;

            var container = composite.ObjectContainer;
            if (container == null)
                return null;

            // The ordering is by DateOccurred and then by ChequeNumber, which is a string, so
            // cheques on the same date sort as text: "10" comes before "9". ToList fixes the
            // sequence before GetDrillDownState walks it.
            container.PrintingCheques = this.GetPresentationPrintEmailService().GetPrintingChequeSummaries(accountId, chequeFromId, chequeToId, chequeTypeFilter, fromDate, toDate, selectUnprintedOnly).OrderBy(s => s.DateOccurred).ThenBy(s => s.ChequeNumber).ToList();

            // The key must match the one written by SetStringUserProperty during a template save,
            // or the saved form is not read back.
            container.FormName = this.GetStringUserProperty("BankingPrintChequeCustomFormTemplate");
            // Must run after PrintingCheques is assigned, because it walks that list.
            this.GetDrillDownState(container);

            return composite;
        }
        
        /// <summary>
        /// Created on the first call and cached in the field; the other Get…Service methods below
        /// follow the same pattern.
        /// </summary>
        private IPresentationPrintEmailService GetPresentationPrintEmailService()
        {
            if (this._presentationPrintEmailService == null)
            {
                this._presentationPrintEmailService = this.CreateService<IPresentationPrintEmailService>();
            }

            return this._presentationPrintEmailService;
        }

        private ISAPICashPaymentEventService GetCashPaymentService()
        {
            if (this._cashPaymentEventService == null)
            {
                this._cashPaymentEventService = this.CreateService<ISAPICashPaymentEventService>();
            }

            return this._cashPaymentEventService;
        }

        private ISAPIPayBillEventService GetPayBillService()
        {
            if (this._payBillEventService == null)
            {
                this._payBillEventService = this.CreateService<ISAPIPayBillEventService>();
            }

            return this._payBillEventService;
        }

        private ISAPIPayRefundEventService GetPayRefundService()
        {
            if (this._payRefundEventService == null)
            {
                this._payRefundEventService = this.CreateService<ISAPIPayRefundEventService>();
            }

            return this._payRefundEventService;
        }

        private ISAPIEmployeePaymentEventService GetEmployeePaymentEventService()
        {
            if (this._employeePaymentEventService == null)
            {
                this._employeePaymentEventService = this.CreateService<ISAPIEmployeePaymentEventService>();
            }

            return this._employeePaymentEventService;
        }

        private IUserPropertyService GetUserPropertyService()
        {
            if (this._userPropertyService == null)
            {
                this._userPropertyService = this.CreateService<IUserPropertyService>();
            }

            return this._userPropertyService;
        }

        protected override void PreValidateContainer(IPrintingChequesContainer container)
        {
            // A template save needs no cheque list, so the null check is skipped; in the other
            // mode, a null PrintingCheques is rejected.
            if (container.IsSaveFormTemplate)
                return;
            
            if (container.PrintingCheques == null)
                throw new ArgumentException("You must provide an taxCode to process", "container");
        }

        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IPrintingChequesContainer container, bool ignoreWarnings)
        {
            var validationResultsList = Enumerable.Empty<IValidationResult>();

            // The two modes exclude each other: a template save touches only the user property and
            // does not call SubmitChanges here.
            if (container.IsSaveFormTemplate)
            {
                this.SetStringUserProperty("BankingPrintChequeCustomFormTemplate", container.FormName);
            }
            else
            {
                var printingChequesList = container.PrintingCheques;
                if (printingChequesList == null)
                {
                    return validationResultsList;
                }

                // ToList copies the sequence so that ForEach can be used; each summary is updated
                // on its own, one service call per cheque.
                printingChequesList
                    .ToList()
                    .ForEach(x => this.UpdateChequeAlreadyPrinted(x));

                // One submit, after every cheque has been marked.
                session.SubmitChanges();
            }
           
            return validationResultsList;
        }

        /// <summary>
        /// Returns its input unchanged, and an argument that is not an IPrintingChequeSummary is
        /// returned with no update. Each service gets one-element lists; for example, a PayBill
        /// summary with Id 42 and number "1005" sends [42] and ["1005"] to the pay bill service.
        /// Cheque types other than these four are passed over, and employee payments use
        /// SetChequeAlreadyPrinted instead.
        /// </summary>
        protected object UpdateChequeAlreadyPrinted(object objectToSave)
        {
            var printingChequeSummary = objectToSave as IPrintingChequeSummary;

            if (printingChequeSummary == null)
            {
                return objectToSave;
            }

            if (printingChequeSummary.ChequeType == PrintingChequeType.PayBill)
            {
                var ids = new List<int>() { printingChequeSummary.Id };
                var chequeNumbers = new List<string>() { printingChequeSummary.ChequeNumber };
                this.GetPayBillService().UpdateChequeAlreadyPrinted(ids, chequeNumbers);
            }
            else if (printingChequeSummary.ChequeType == PrintingChequeType.CashPayment)
            {
                var ids = new List<int>() { printingChequeSummary.Id };
                var chequeNumbers = new List<string>() { printingChequeSummary.ChequeNumber };
                this.GetCashPaymentService().UpdateChequeAlreadyPrinted(ids, chequeNumbers);
            }
            else if (printingChequeSummary.ChequeType == PrintingChequeType.PayRefund)
            {
                var ids = new List<int>() { printingChequeSummary.Id };
                var chequeNumbers = new List<string>() { printingChequeSummary.ChequeNumber };
                this.GetPayRefundService().UpdateChequeAlreadyPrinted(ids, chequeNumbers);
            }
            else if (printingChequeSummary.ChequeType == PrintingChequeType.EmployeePayment)
            {
                var ids = new List<int>() { printingChequeSummary.Id };
                var chequeNumbers = new List<string>() { printingChequeSummary.ChequeNumber };
                this.GetEmployeePaymentEventService().SetChequeAlreadyPrinted(ids, chequeNumbers);
            }

            return printingChequeSummary;
        }

        private string GetStringUserProperty(string propname)
        {
            // Returns null when no property of that name exists; otherwise it returns the stored
            // string.
            var prop = (IUserPropertyString)this.GetUserPropertyService().GetPropertyByName(propname);
            if (prop != null)
            {
                return prop.Value;
            }
            return null;
        }

        private void SetStringUserProperty(string propname, string propvalue)
        {
            var service = this.GetUserPropertyService();
            var prop = (IUserPropertyString)service.GetPropertyByName(propname);
            // A missing property is created for the current user with the new value already set;
            // an existing one has its value overwritten.
            if (prop == null)
            {
                prop = service.GetNewUserPropertyString(propname, CompanyFile.CurrentUser.Id, propvalue);
            }
            else
            {
                prop.Value = propvalue;
            }
            // IsNew, rather than the branch above, decides between inserting and updating the
            // property.
            if (prop.IsNew)
            {
                service.InsertProperty(prop);
            }
            else
            {
                service.UpdateProperty(prop);
            }
        }

        private void GetDrillDownState(IPrintingChequesContainer container)
        {
            container.DrillDownStateList = new Dictionary<int, bool>();
            foreach (var chequeSummary in container.PrintingCheques)
            {
                // For a repeated id, the first summary's IsDeletable is kept and later ones are
                // skipped, so Add never sees a duplicate key; for example, id 7 seen with true and
                // then false maps to true.
                if (!container.DrillDownStateList.ContainsKey(chequeSummary.Id))
                {
                    container.DrillDownStateList.Add(chequeSummary.Id, chequeSummary.IsDeletable);
                }
            }
        }
    }
}
