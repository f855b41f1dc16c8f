/*
 * Backs the print and email screens for purchases by building a container that holds the current
 * user's saved properties and sorted lists of purchases to print or email, and by saving what the
 * user then did. A get call loads the composite object, settles which purchase type each list
 * shows from the user's last stored choice, and fills both lists through the presentation
 * print/email service. On processing, the container either writes the supplied user property
 * values or splits the chosen summaries by source type. Each group of IDs goes to the matching
 * invoice, order or quote service to record the document action. Collaborating services are
 * created lazily on first use and then reused for the life of this service instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.API.SecurityDefinition;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.API.DataAccessLayer.Index;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Cloud.Configuration;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Services.Validation;
using VALNEVIK.Huxley.Services.APIImp.Validation;
using VALNEVIK.Huxley.Services.API.RegisterService;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;



using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	#region PrintPurchasesContainerService
    
	/// <summary>
    /// PrintPurchasesContainerService Service.
    /// </summary>
	[ServiceModel.EndpointContract(typeof(IPrintPurchasesContainerService))]
	[RegisterProfiledType(typeof(IPrintPurchasesContainerService), ProductCode.All,ComplianceRegion.AU | ComplianceRegion.NZ | ComplianceRegion.UK | ComplianceRegion.US | ComplianceRegion.CA)]
	public class PrintPurchasesContainerService : ObjectContainerBusinessServiceBase<PrintPurchasesContainer, IPrintPurchasesContainer>, IPrintPurchasesContainerService
	{
        #region Private Constants

        #region User Properties
        /// <summary>
        /// User property names under which the last purchase type chosen on the print screen and on
        /// the email screen is stored as an integer.
        /// </summary>
        private const string UserpropLastpurchasetypePrint = "LastPurchaseType.Print";
        private const string UserpropLastpurchasetypeEmail = "LastPurchaseType.Email";
        #endregion
        #endregion

        #region Class Variables

        /// <summary>
        /// Each of these fields is empty until its Get…Service method first runs, and after that it
        /// holds that same instance.
        /// </summary>
        private IUserPropertyService _userPropertyService;
        private IPresentationPrintEmailService _presentationPrintEmailService;
        private ISAPIPurchaseQuoteService _purchaseQuoteService;
        private ISAPIPurchaseOrderService _purchaseOrderService;
        private ISAPIPurchaseEventService _purchaseEventService;
        #endregion

        #region Constructors

        /// <summary>
		/// Initializes a new instance of the <see cref="PrintPurchasesContainerService"/> class.
		/// </summary>
		/// <param name="cf">The currently open company file.</param>
		public PrintPurchasesContainerService(ICompanyFile cf) : base(cf)
		{
		}
		#endregion

		#region Overrides

		#region Setup object container

        /// <summary>
		/// When implemented in a derived class, this method is invoked in when the composite object is being built. 
		/// It allows the service to modify or extend the sub-collection of container objects to contain additional 
		/// object instances as required by the business rules.
		/// </summary>
		/// <param name="composite">The composite object being setup.</param>
		protected override void SetupCompositeObject(CompositeObjectBase<PrintPurchasesContainer> composite)
		{
			// The base setup runs first; after it, company preferences and then the lookup values
			// for the PrintPurchasesContainer set are applied to the composite.
			base.SetupCompositeObject(composite);

			this.SetCompanyPreferences(composite);

			this.SetLookupValues(composite, SetType.PrintPurchasesContainer);
		}
        #endregion

        #region Validate container

        /// <summary>
        /// Perform any validation necessary on the container before it is processed. 
        /// </summary>
        /// <param name="container"></param>
        protected override void PreValidateContainer(IPrintPurchasesContainer container)
        {
            base.PreValidateContainer(container);

            // A property-update request carries no summaries, so the checks below for the summary
            // lists are skipped.
            if (container.IsUpdateUserProperty)
            {
                return;
            }

            //Template Purchases: Applicable only for Print & Email business rules...
            if (container.CurrentDocumentAction == DocumentAction.PrintForm)
            {
                // For PrintForm the print summaries must be present, and for Email the email
                // summaries must be. Any other action passes without a check.
                if (container.PrintSummaryForPurchaseOrders == null)
                    throw new ArgumentException("You must provide an PrintSummaryForPurchaseOrders to process", "container");
            }
            else if (container.CurrentDocumentAction == DocumentAction.Email)
            {
                if (container.EmailSummaryForPurchaseOrders == null)
                    throw new ArgumentException("You must provide an EmailSummaryForPurchaseOrders to process", "container");
            }
        }
        #endregion

        #region Process container

        /// <summary>
		/// Process the container.
		/// </summary>
		/// <param name="session">Data session to use.</param>
		/// <param name="context">The validation context</param>
		/// <param name="container">The container being processed.</param>
		/// <param name="ignoreWarnings">Indicates if warnings are to be ignored.</param>
		/// <returns>A collection of validation results related to container processing.</returns>
		protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IPrintPurchasesContainer container, bool ignoreWarnings)
		{

            // Either saves each key/value pair as a string user property or records the
            // print/email action. Both paths return no validation results.
            if (container.IsUpdateUserProperty)
            {
                foreach (var updateProperty in container.UserPropertyUpdateList)
                {
                    SetStringUserProperty(updateProperty.Key, updateProperty.Value);
                }
            }
            else
            {
                this.SaveEmailPrintChanges(session, container);
            }

            return Enumerable.Empty<IValidationResult>();
		}

        private void SaveEmailPrintChanges(IDataContext ds, IPrintPurchasesContainer container)
        {
            // Only Email and PrintForm record anything. For any other CurrentDocumentAction this
            // method does nothing.
            if (container.CurrentDocumentAction == DocumentAction.Email)
            {
                UpdateDocumentAction(ds, container.EmailSummaryForPurchaseOrders, DocumentAction.Email);
            }
            else if (container.CurrentDocumentAction == DocumentAction.PrintForm)
            {
                UpdateDocumentAction(ds, container.PrintSummaryForPurchaseOrders, DocumentAction.PrintForm);
            }
        }

        /// <summary>
        /// Splits the summaries into invoice, order and quote ID lists by their Type, then makes
        /// one UpdateDocumentAction call per service for each non-empty list. For example,
        /// summaries of types Invoice 5, Order 9 and Invoice 7 give one call to the purchase event
        /// service with [5, 7] and one to the order service with [9].
        /// </summary>
        private void UpdateDocumentAction(IDataContext ds, IEnumerable<IPrintPurchasesSummary> items, DocumentAction documentAction)
        {
            // A null list is allowed and records nothing.
            if (items == null)return;
            var listOfPurchaseInvoiceIds = new List<int>();
            var listOfPurchaseOrderIds = new List<int>();
            var listOfPurchaseQuoteIds = new List<int>();

            foreach (var item in items)
            {
                // Summaries whose Type is not one of these three sources match no case and are
                // dropped.
                switch (item.Type)
                {
                    case PrintSource.PurchaseInvoice:
                        listOfPurchaseInvoiceIds.Add(item.Id);
                        break;
                    case PrintSource.PurchaseOrder:
                        listOfPurchaseOrderIds.Add(item.Id);
                        break;
                    case PrintSource.PurchaseQuote:
                        listOfPurchaseQuoteIds.Add(item.Id);
                        break;
                }

            }
            // An empty list makes no call, so a service that has nothing to update is never
            // created.
            if (listOfPurchaseInvoiceIds.Any())
            {
                this.GetPurchaseEventService().UpdateDocumentAction(ds, listOfPurchaseInvoiceIds, documentAction);
            }
            if (listOfPurchaseOrderIds.Any())
            {
                this.GetPurchaseOrderService().UpdateDocumentAction(ds, listOfPurchaseOrderIds, documentAction);
            }
            if (listOfPurchaseQuoteIds.Any())
            {
                this.GetPurchaseQuoteService().UpdateDocumentAction(ds, listOfPurchaseQuoteIds, documentAction);
            }
        }
        #endregion

        /// <summary>
        /// Returns null when the composite or its container cannot be loaded. Otherwise it fills in
        /// the user's properties, settles the purchase type for each filter, and loads both summary
        /// lists. Each list is ordered by DateOccurred and then by PurchaseNumber.
        /// </summary>
        public ICompositeObject<IPrintPurchasesContainer> GetPrintPurchasesContainer(IEnumerable<IObjectSetVersion> objectSetVersions,
            IPurchaseSummaryFilter printFilter, IPurchaseSummaryFilter emailFilter)
        {
            var composite = GetCompositeObject(objectSetVersions);

            if (composite == null) return null;
            var container = composite.ObjectContainer;
            if (container == null) return null;

            //Business Rule- User Preference Properties
            SetUserAllPropertyValue(container);

            // Must run before the filters are rebuilt, because it fills a blank type on each
            // filter and may store a changed type as the user's new default.
            SetPurchaseType(container, printFilter, emailFilter);

            // Each filter is reused as the same object, cast to PurchaseSummaryFilterDTO, with the
            // type set again, so the filters passed in must be that DTO type or the cast throws.
            printFilter = CreateFilterObjectWithPurchaseType(printFilter, printFilter.PurchaseType);
            emailFilter= CreateFilterObjectWithPurchaseType(emailFilter, emailFilter.PurchaseType);

            //Print container 
            container.PrintSummaryForPurchaseOrders = GetPresentationPrintEmailService().GetPrintSummaryForPurchaseOrders(printFilter).OrderBy(x => x.DateOccurred).ThenBy(x => x.PurchaseNumber).ToList();

            //Email container
            container.EmailSummaryForPurchaseOrders = GetPresentationPrintEmailService().GetEmailSummaryForPurchaseOrders(emailFilter).OrderBy(x => x.DateOccurred).ThenBy(x => x.PurchaseNumber).ToList();

            return composite;
        }

        /// <summary>
        /// Handles print and then email the same way. A blank filter type takes the stored type, or
        /// All if none is stored. A type that differs from the stored one is saved as the new
        /// stored value, and the result is copied to the container. For example, with nothing
        /// stored, a blank print filter becomes All and nothing is written; if the caller sends a
        /// type other than All, its integer value is saved, and the next blank request uses it.
        /// </summary>
        private void SetPurchaseType(IPrintPurchasesContainer container, IPurchaseSummaryFilter printFilter, IPurchaseSummaryFilter emailFilter)
        {
            //PrinT block
            var currentPrintPurchaseType = GetCurrentPurchaseType(UserpropLastpurchasetypePrint);

            if (printFilter.IsBlankType)
            {
                printFilter.PurchaseType = currentPrintPurchaseType;
            }

            if (printFilter.PurchaseType != currentPrintPurchaseType)
            {
                SetIntUserProperty(UserpropLastpurchasetypePrint, (int)printFilter.PurchaseType);
            }

            container.CurrentPrintPurchaseType = printFilter.PurchaseType;

            //Email block
            var currentEmailPurchaseType = GetCurrentPurchaseType(UserpropLastpurchasetypeEmail);

            if (emailFilter.IsBlankType)
            {
                emailFilter.PurchaseType = currentEmailPurchaseType;
            }

            if (emailFilter.PurchaseType != currentEmailPurchaseType)
            {
                SetIntUserProperty(UserpropLastpurchasetypeEmail, (int)emailFilter.PurchaseType);
            }

            container.CurrentEmailPurchaseType = emailFilter.PurchaseType;
        }

        private static IPurchaseSummaryFilter CreateFilterObjectWithPurchaseType(IPurchaseSummaryFilter currentFilter, PurchaseType selectedType)
        {
            // A new DTO is used only when the filter passed in is null; otherwise the caller's
            // object itself is changed and returned.
            var newFilter = new PurchaseSummaryFilterDTO();
            if (currentFilter != null)
            {
                newFilter = (PurchaseSummaryFilterDTO)currentFilter;
            }
            newFilter.PurchaseType = selectedType;
            return newFilter;
        }

        /// <summary>
        /// A missing property gives PurchaseType.All. A stored integer is cast straight to the enum
        /// without a range check.
        /// </summary>
        private PurchaseType GetCurrentPurchaseType(string propertyName)
        {
            var storedType = GetIntUserProperty(propertyName);
            if (storedType != null)
                return (PurchaseType)storedType.Value;

            return PurchaseType.All;
        }

        private int? GetIntUserProperty(string propname)
        {
            // Returns null when the named property does not exist, and otherwise returns its
            // nullable value, which may itself be null.
            var property = ((IUserPropertyInt)this.GetUserPropertyService().GetPropertyByName(propname));
            return property == null ? null : property.Value;
        }

        /// <summary>
        /// Finds the property by name or, if it is absent, creates one for the current user, with a
        /// null value stored as 0. The IsNew flag then decides between an insert and an update, so
        /// a newly built property is inserted and an existing one is updated.
        /// </summary>
        private void SetIntUserProperty(string propname, int? propvalue)
        {
            var service = GetUserPropertyService();
            var property = (IUserPropertyInt)service.GetPropertyByName(propname);

            if (property == null)
            {
                property = service.GetNewUserPropertyInt(propname, CompanyFile.CurrentUser.Id, propvalue ?? 0);
            }
            else
            {
                property.Value = propvalue;
            }

            if (property.IsNew)
            {
                service.InsertProperty(property);
            }
            else
            {
                service.UpdateProperty(property);
            }
        }

        /// <summary>
        /// Works the same way as the integer version, except that a null value is passed through
        /// unchanged when a new property is created.
        /// </summary>
        private void SetStringUserProperty(string propname, string propvalue)
        {
            var service = GetUserPropertyService();
            var property = (IUserPropertyString)service.GetPropertyByName(propname);

            if (property == null)
            {
                property = service.GetNewUserPropertyString(propname, CompanyFile.CurrentUser.Id, propvalue);
            }
            else
            {
                property.Value = propvalue;
            }

            if (property.IsNew)
            {
                service.InsertProperty(property);
            }
            else
            {
                service.UpdateProperty(property);
            }
        }

        //Get all User Properties of the current user into the container
        private void SetUserAllPropertyValue(IPrintPurchasesContainer container)
        {
            // The empty list assigned here is replaced right away by the user's full property list
            // from the service.
            container.CurrentUserPropertyList = new List<IUserProperty>();

            var userPropertyService = GetUserPropertyService();

            container.CurrentUserPropertyList = userPropertyService
                .GetAllProperties(CompanyFile.CurrentUser.Id).ToList();
        }

        #region Create Services
        /// <summary>
        /// Each getter creates its service through CreateService the first time it is called and
        /// caches it in its field for later calls.
        /// </summary>
        private IUserPropertyService GetUserPropertyService()
        {
            return _userPropertyService ?? (_userPropertyService = this.CreateService<IUserPropertyService>());
        }

        private IPresentationPrintEmailService GetPresentationPrintEmailService()
        {
            return _presentationPrintEmailService ?? (_presentationPrintEmailService = this.CreateService<IPresentationPrintEmailService>());
        }

        private ISAPIPurchaseQuoteService GetPurchaseQuoteService()
        {
            return _purchaseQuoteService ?? (_purchaseQuoteService = this.CreateService<ISAPIPurchaseQuoteService>());
        }

        private ISAPIPurchaseOrderService GetPurchaseOrderService()
        {
            return _purchaseOrderService ?? (_purchaseOrderService = this.CreateService<ISAPIPurchaseOrderService>());
        }

        private ISAPIPurchaseEventService GetPurchaseEventService()
        {
            return _purchaseEventService ?? (_purchaseEventService = CreateService<ISAPIPurchaseEventService>());
        }
        #endregion
        #endregion
    }
    #endregion

    #region PrintPurchasesContainer
    /// <summary>
	/// The PrintPurchasesContainer for PrintPurchasesContainerService.
	/// </summary>
	[Serializable]
	public class PrintPurchasesContainer : IPrintPurchasesContainer
	{
		/// <summary>
		/// Decides which summary list is checked in validation and saved in processing; only
		/// PrintForm and Email have any effect.
		/// </summary>
		public DocumentAction CurrentDocumentAction { get; set; }

        public List<IPrintPurchasesEmailSummary> EmailSummaryForPurchaseOrders { get; set; }
        public List<IPrintPurchasesSummary> PrintSummaryForPurchaseOrders { get; set; }
        public IEnumerable<IUserProperty> CurrentUserPropertyList { get; set; }
        public PurchaseType CurrentPrintPurchaseType { get; set; }
        public PurchaseType CurrentEmailPurchaseType { get; set; }

        /// <summary>
        /// When true, validation and processing ignore both summary lists and only write
        /// UserPropertyUpdateList; in that case the dictionary must be non-null, or the foreach
        /// throws.
        /// </summary>
        public bool IsUpdateUserProperty { get; set; }
        /// <summary>
        /// Maps user property names to the string values that are stored for the current user.
        /// </summary>
        public Dictionary<string, string> UserPropertyUpdateList { get; set; }

	}
	#endregion


}
