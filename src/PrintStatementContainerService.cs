/*
 * Builds the data for the print and email statement screens and persists the user's choices.
 * Composite setup fills the delivery-method list and the current user's properties.
 * GetPrintEmailStatement refreshes those properties, resolves the print and email statement types
 * against the saved last-used values, then loads email summaries with their default subject and
 * body, and print summaries, each for invoices or activities. The last chosen types are kept as
 * per-user integer properties under two fixed names, and dependent services are created on first
 * use and cached in fields.
 */
using System.Collections.Generic;
using System.Linq;

using VALNEVIK.Huxley.API.ApplicationServices.CustomEmailContent;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.PresentationDomain.PresentationEntities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.DataAccessLayer.Sql;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(IPrintStatementContainerService), ProductCode.AccountRight, ComplianceRegion.Australia)]
    [EndpointContract(typeof(IPrintStatementContainerService))]
    public class PrintStatementContainerService : ObjectContainerBusinessServiceBase<PrintStatementContainer, IPrintStatementContainer>, IPrintStatementContainerService
    {
        #region Constants (2)

        /// <summary>
        /// Names of the integer user properties that remember the last statement type chosen, kept
        /// separately for print and for email.
        /// </summary>
        private const string UserpropLaststatementtypePrint = "LastStatementType.Print";
        private const string UserpropLaststatementtypeEmail = "LastStatementType.Email";

        #endregion

        #region Fields (4)

        private ICustomListService _customListService;
        private IPresentationPrintEmailService _presentationPrintEmailService;
        private ISAPICardService _cardService;
        private IUserPropertyService _userPropertyService;

        #endregion

        #region Constructors (1)

        public PrintStatementContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        #endregion

        #region Enumerations (1)

        /// <summary>
        /// Stored and passed around as int: 0 means Invoice, 1 means Activity.
        /// </summary>
        public enum StatementTypeFilter
        {
            Invoice = 0,
            Activity = 1
        }

        #endregion

        #region Functions (19)

        /// <summary>
        /// Every composite gets the delivery-method list and the current user's properties after
        /// the base setup.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<PrintStatementContainer> composite)
        {
            base.SetupCompositeObject(composite);
            GetCustomList(composite.ObjectContainer);
            GetCurrentUserProperty(composite.ObjectContainer);
        }

        /// <summary>
        /// Order matters: SetStatementType fills blank filter types from the saved preferences
        /// before the two lookups read CurrentFilterType. Returns null when no composite or
        /// container is found.
        /// </summary>
        public ICompositeObject<IPrintStatementContainer> GetPrintEmailStatement
            (IEnumerable<IObjectSetVersion> objectSetVersions, IStatementSummaryFilter printFilter, IStatementSummaryFilter emailFilter)
        {
            var composite = GetCompositeObject(objectSetVersions);

            if (composite == null) return null;

            var container = composite.ObjectContainer as PrintStatementContainer;

            if (container == null) return null;

            GetCurrentUserProperty(container);

            SetStatementType(container, printFilter, emailFilter);

            GetEmailStatement(container, emailFilter);

            GetPrintStatement(container, printFilter);

            return composite;
        }

        /// <summary>
        /// A null type means Invoice. Any other int is cast without a range check, so 1 gives
        /// Activity, and an unknown value such as 5 also falls to the activity branch of the
        /// callers.
        /// </summary>
        private StatementTypeFilter GetSelectedFilterType(int? selectType)
        {
            return selectType == null ? StatementTypeFilter.Invoice : (StatementTypeFilter)selectType;
        }

        private void GetEmailStatement(IPrintStatementContainer container, IStatementSummaryFilter filter)
        {
            var presentationContainer = container as PrintStatementContainer;
            if (presentationContainer == null) return;

            if (GetSelectedFilterType(filter.CurrentFilterType) == StatementTypeFilter.Invoice)
            {
                presentationContainer.EmailStatementList = GetPresentationPrintEmailService().GetPrintStatementEmailSummaryForInvoices(filter).ToList();
            }
            else
            {
                presentationContainer.EmailStatementList = GetPresentationPrintEmailService().GetPrintStatementEmailSummaryForActivities(filter).ToList();
            }
         
            // Runs after the list is replaced, so the defaults land on the newly loaded summaries.
            SetEmailDefaultContent(presentationContainer.EmailStatementList);
        }

        /// <summary>
        /// Fills each summary's subject and body from the custom statement email content for that
        /// summary's Id. Entries not of the concrete PrintStatementsEmailSummary type are skipped
        /// by OfType and keep their values.
        /// </summary>
        private void SetEmailDefaultContent(IEnumerable<IPrintStatementsEmailSummary> emailStatementList)
        {
            var presentationService = CompanyFile.Application.CreateService<ICustomEmailContentService>(CompanyFile);
            foreach (var presentationEmailSummary in emailStatementList.OfType<PrintStatementsEmailSummary>())
            {
                var content = presentationService.GetCustomEmailContent(EmailType.Statement, presentationEmailSummary.Id, presentationEmailSummary);
                presentationEmailSummary.EmailSubject = content.Subject;
                presentationEmailSummary.EmailBody = content.Body;
            }
        }

        private void GetPrintStatement(IPrintStatementContainer container, IStatementSummaryFilter filter)
        {
            var presentationContainer = container as PrintStatementContainer;
            if (presentationContainer == null) return;

            if (GetSelectedFilterType(filter.CurrentFilterType) == StatementTypeFilter.Invoice)
            {
                presentationContainer.PrintStatementList = GetPresentationPrintEmailService().GetPrintStatementSummaryForInvoices(filter).ToList();
            }
            else
            {
                presentationContainer.PrintStatementList = GetPresentationPrintEmailService().GetPrintStatementSummaryForActivities(filter).ToList();
            }
        }

        /// <summary>
        /// Resolves each filter the same way: a blank type takes the saved value, a different type
        /// is saved as the new preference, and the result goes into the container. Example: the
        /// saved print type is 0 and the filter is set to 1, so the property becomes 1 and the
        /// container gets 1. A later call with a blank filter then gets 1.
        /// </summary>
        private void SetStatementType(IPrintStatementContainer container, IStatementSummaryFilter printFilter, IStatementSummaryFilter emailFilter)
        {
            var printType = GetCurrentStatementType(UserpropLaststatementtypePrint);

            if (printFilter.IsBlankType)
            {
                printFilter.CurrentFilterType = printType;
            }
            if (printFilter.CurrentFilterType != printType)
            {
                SetIntUserProperty(UserpropLaststatementtypePrint, printFilter.CurrentFilterType);
            }
            container.CurrentPrintStatementType = printFilter.CurrentFilterType;

            var emailType = GetCurrentStatementType(UserpropLaststatementtypeEmail);

            if (emailFilter.IsBlankType)
            {
                emailFilter.CurrentFilterType = emailType;
            }
            if (emailFilter.CurrentFilterType != emailType)
            {
                SetIntUserProperty(UserpropLaststatementtypeEmail, emailFilter.CurrentFilterType);
            }
            container.CurrentEmailStatementType = emailFilter.CurrentFilterType;
        }

        /// <summary>
        /// Both a missing property and a stored null fall back to Invoice (0), so the result always
        /// has a value.
        /// </summary>
        private int? GetCurrentStatementType(string propertyName)
        {
            var type = GetIntUserProperty(propertyName);

            return type != null
                ? type.Value
                : (int?)StatementTypeFilter.Invoice;
        }

        /// <summary>
        /// Loads every property of the current user, replacing the list; other container types are
        /// ignored.
        /// </summary>
        protected void GetCurrentUserProperty(IPrintStatementContainer container)
        {
            var presentationContainer = container as PrintStatementContainer;
            if (presentationContainer == null) return;

            presentationContainer.CurrentUserPropertyList = GetUserPropertyService().GetAllProperties(CompanyFile.CurrentUser.Id).ToList();
        }

        /// <summary>
        /// The service is created on the first call and reused by later calls on this instance; the
        /// three getters below follow the same pattern.
        /// </summary>
        private ICustomListService GetCustomListService()
        {
            if (_customListService == null)
            {
                _customListService = CreateService<ICustomListService>();
            }
            return _customListService;
        }

        private IPresentationPrintEmailService GetPresentationPrintEmailService()
        {
            if (_presentationPrintEmailService == null)
            {
                _presentationPrintEmailService = CreateService<IPresentationPrintEmailService>();
            }
            return _presentationPrintEmailService;
        }

        private ISAPICardService GetCardService()
        {
            if (_cardService == null)
            {
                _cardService = CreateService<ISAPICardService>();
            }
            return _cardService;
        }

        private IUserPropertyService GetUserPropertyService()
        {
            if (_userPropertyService == null)
            {
                _userPropertyService = CreateService<IUserPropertyService>();
            }
            return _userPropertyService;
        }

        /// <summary>
        /// Address slots are keyed by emailNumber + 1, so emailNumber 0 edits slot 1, and a missing
        /// slot gets a new address first. Returns true after the card is updated, and false when no
        /// card has that id or the slot holds null.
        /// </summary>
        public bool UpdateEmailAddressOnCard(string emailAddress, int emailNumber, int cardId)
        {
            var card = GetCardService().GetItemById(cardId);

            if (card != null)
            {
                IAddress address;

                if (!card.Addresses.ContainsKey(emailNumber + 1))
                {
                    card.Addresses.Add(emailNumber + 1, GetCardService().GetNewAddress());
                    address = card.Addresses[emailNumber + 1];
                }
                else
                {
                    address = card.Addresses[emailNumber + 1];
                }

                if (address != null)
                {
                    address.Email = emailAddress;
                    GetCardService().UpdateItem(card);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Saves only the container's single property name and value. Session, context and
        /// ignoreWarnings are not used, and no validation results are returned.
        /// </summary>
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context,
            IPrintStatementContainer container, bool ignoreWarnings)
        {
            SetStringUserProperty(container.CurrentUserPropertyName,container.CurrentUserPropertyValue);
            return Enumerable.Empty<IValidationResult>();
        }

        /// <summary>
        /// Looks the property up by name and creates one for the current user when it is absent;
        /// IsNew then chooses insert or update. A property found under that name must implement
        /// IUserPropertyString, or the cast throws.
        /// </summary>
        private void SetStringUserProperty(string propname, string propvalue)
        {
            var upservice = GetUserPropertyService();
            var prop = (IUserPropertyString)upservice.GetPropertyByName(propname);
            if (prop == null)
                prop = upservice.GetNewUserPropertyString(propname, CompanyFile.CurrentUser.Id, propvalue);
            else
                prop.Value = propvalue;
            if (prop.IsNew)
                upservice.InsertProperty(prop);
            else
                upservice.UpdateProperty(prop);
        }

        private void SetIntUserProperty(string propname, int? propvalue)
        {
            var upservice = GetUserPropertyService();
            var prop = (IUserPropertyInt)upservice.GetPropertyByName(propname);
            // A new property stores a null value as 0, while an existing one is given the value as
            // passed, null included.
            if (prop == null)
                prop = upservice.GetNewUserPropertyInt(propname, CompanyFile.CurrentUser.Id, propvalue ?? 0);
            else
                prop.Value = propvalue;
            if (prop.IsNew)
                upservice.InsertProperty(prop);
            else
                upservice.UpdateProperty(prop);
        }

        /// <summary>
        /// Returns null when no property has that name; a property that is found must implement
        /// IUserPropertyInt, or the cast throws.
        /// </summary>
        private int? GetIntUserProperty(string propname)
        {
            var upservice = GetUserPropertyService();
            var prop = (IUserPropertyInt)upservice.GetPropertyByName(propname);
            if (prop != null)
                return prop.Value;
            return null;
        }

        /// <summary>
        /// Loads the delivery-method custom list into the container; other container types are left
        /// untouched.
        /// </summary>
        public void GetCustomList(IPrintStatementContainer container)
        {
            var presentationContainer = container as PrintStatementContainer;
            if (presentationContainer == null) return;

            presentationContainer.CustomList = GetCustomListService().GetCustomListByType(CustomListType.DeliveryMethod);
        }

        #endregion
    }
}
