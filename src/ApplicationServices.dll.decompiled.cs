/*
 * Loads and saves the data for a screen that prints or emails sales invoices, orders and quotes.
 * GetPrintInvoicesBothContainer loads the composite and settles the print and email sale-type
 * filters. A blank filter is filled from an integer user property; a set filter is stored back
 * into that property. It then fetches both summary lists sorted by date, attaches the current
 * user's properties and fills in email subject and body text. Processing a container either writes
 * one string user property, or groups the summaries by document kind and records the print or
 * email action through the invoice, order and quote services. Those collaborating services are
 * created lazily and cached in instance fields.
 */
using VALNEVIK.Huxley.API.ApplicationServices.CustomEmailContent;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.PresentationDomain.PresentationEntities;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.ServiceModel;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	[RegisterProfiledType(typeof(IPrintInvoicesContainerService), ProductCode.Unknown, ComplianceRegion.Unknown)]
	[EndpointContract(typeof(IPrintInvoicesContainerService))]
	public class PrintInvoicesContainerService : ObjectContainerBusinessServiceBase<PrintInvoicesContainer, IPrintInvoicesContainer>, IPrintInvoicesContainerService, IObjectContainerBusinessService<IPrintInvoicesContainer>, IObjectContainerProcessService<IPrintInvoicesContainer>, IObjectContainerService<IPrintInvoicesContainer>, IService, IServiceBase
	{
		/// <summary>
		/// Detailed print sale types, stored as an integer under the print user property;
		/// GetSaleTypes folds the packing-slip and label variants into their base SaleType.
		/// </summary>
		private enum SalesTypesDetailed
		{
			Service = 0,
			Item = 1,
			Professional = 2,
			TimeBilling = 3,
			PackingSlipService = 4,
			PackingSlipItem = 5,
			PackingSlipProfessional = 6,
			LabelsService = 7,
			LabelsItem = 8,
			LabelsProfessional = 9,
			LabelsTimeBilling = 10
		}

		/// <summary>
		/// Key of the integer user property holding the email filter's last SaleType.
		/// </summary>
		private const string USERPROP_LASTSALETYPE_EMAIL = "LastSaleType.Email";

		/// <summary>
		/// Key of the integer user property holding the print filter's last value, read back as a
		/// SalesTypesDetailed.
		/// </summary>
		private const string USERPROP_LASTSALETYPE_PRINT = "LastSaleType.Print";

		private IPresentationPrintEmailService _presentationPrintEmailService;

		private ICustomEmailContentService _customEmailContentService;

		private ISAPISaleQuoteService _saleQuoteService;

		private ISAPISaleOrderService _saleOrderService;

		private ISAPISaleEventService _saleEventService;

		private IUserPropertyService _userPropertyService;

		public PrintInvoicesContainerService(ICompanyFile cf)
			: base(cf)
		{
		}

		/// <summary>
		/// Base setup runs first, then company preferences and the PrintInvoices lookup values are
		/// added to the same composite.
		/// </summary>
		protected override void SetupCompositeObject(CompositeObjectBase<PrintInvoicesContainer> composite)
		{
			base.SetupCompositeObject(composite);
			SetCompanyPreferences(composite);
			SetLookupValues(composite, SetType.PrintInvoices);
		}

		private IPresentationPrintEmailService GetPrintEmailService()
		{
			// Created on first use and cached, so later calls on this service instance reuse one
			// object; the five getters below follow the same pattern.
			return _presentationPrintEmailService ?? (_presentationPrintEmailService = CreateService<IPresentationPrintEmailService>());
		}

		private ICustomEmailContentService GetCustomEmailContentService()
		{
			return _customEmailContentService ?? (_customEmailContentService = CreateService<ICustomEmailContentService>());
		}

		private ISAPISaleQuoteService GetSaleQuoteService()
		{
			return _saleQuoteService ?? (_saleQuoteService = CreateService<ISAPISaleQuoteService>());
		}

		private ISAPISaleOrderService GetSaleOrderService()
		{
			return _saleOrderService ?? (_saleOrderService = CreateService<ISAPISaleOrderService>());
		}

		private ISAPISaleEventService GetInvoiceService()
		{
			return _saleEventService ?? (_saleEventService = CreateService<ISAPISaleEventService>());
		}

		private IUserPropertyService GetUserPropertyService()
		{
			return _userPropertyService ?? (_userPropertyService = CreateService<IUserPropertyService>());
		}

		/// <summary>
		/// A user-property update skips the list checks entirely. Email needs the email list and
		/// Print needs the print list. Any other action passes without checks.
		/// </summary>
		protected override void PreValidateContainer(IPrintInvoicesContainer container)
		{
			if (container.IsUpdateUserProperty)
			{
				return;
			}
			if (container.PrintingDocumentAction == DocumentAction.Email)
			{
				if (container.EmailSummaryForInvoicesList == null)
				{
					throw new ArgumentException("You must provide an EmailSummaryForInvoicesList to process", "container");
				}
			}
			else if (container.PrintingDocumentAction == DocumentAction.Print && container.PrintInvoicesSummaryList == null)
			{
				throw new ArgumentException("You must provide an PrintInvoicesSummaryList to process", "container");
			}
		}

		/// <summary>
		/// Returns no validation results in either branch; failures surface only as exceptions from
		/// the services called.
		/// </summary>
		protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IPrintInvoicesContainer container, bool ignoreWarnings)
		{
			if (container.IsUpdateUserProperty)
			{
				SetStringUserProperty(container.CurrentUserPropertyName, container.CurrentUserPropertyValue);
			}
			else
			{
				SaveEmailPrintChanges(session, container);
			}
			return Enumerable.Empty<IValidationResult>();
		}

		private void SaveEmailPrintChanges(IDataContext ds, IPrintInvoicesContainer container)
		{
			if (container.PrintingDocumentAction == DocumentAction.Email)
			{
				UpdateDocumentAction(ds, container.EmailSummaryForInvoicesList, DocumentAction.Email);
			}
			else if (container.PrintingDocumentAction == DocumentAction.Print)
			{
				UpdateDocumentAction(ds, container.PrintInvoicesSummaryList, DocumentAction.Print);
			}
		}

		/// <summary>
		/// Splits the summaries by PrintSource, ignoring any other type, then makes at most one
		/// call per document kind. For example, invoice 5, quote 9 and invoice 7 send [5, 7] to the
		/// invoice service and [9] to the quote service, and the order service is not called. A
		/// null list does nothing.
		/// </summary>
		private void UpdateDocumentAction(IDataContext ds, IEnumerable<IPrintInvoicesSummary> items, DocumentAction documentAction)
		{
			if (items == null)
			{
				return;
			}

			var invoiceIds = new List<int>();
			var orderIds = new List<int>();
			var quoteIds = new List<int>();
			using (IEnumerator<IPrintInvoicesSummary> enumerator = items.GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					IPrintInvoicesSummary current = enumerator.Current;
					switch (current.Type)
					{
						case PrintSource.SaleInvoice:
							invoiceIds.Add(current.Id);
							break;
						case PrintSource.SaleOrder:
							orderIds.Add(current.Id);
							break;
						case PrintSource.SaleQuote:
							quoteIds.Add(current.Id);
							break;
					}
				}
			}
			if (invoiceIds.Any())
			{
				GetInvoiceService().UpdateDocumentAction(ds, invoiceIds, documentAction);
			}
			if (orderIds.Any())
			{
				GetSaleOrderService().UpdateDocumentAction(ds, orderIds, documentAction);
			}
			if (quoteIds.Any())
			{
				GetSaleQuoteService().UpdateDocumentAction(ds, quoteIds, documentAction);
			}
		}

		/// <summary>
		/// Falls back to 0, which as a SalesTypesDetailed is Service, when the user has no stored
		/// print property.
		/// </summary>
		private int GetCurrentSaleDetailTypes()
		{
			int? intUserProperty = GetIntUserProperty("LastSaleType.Print");
			return intUserProperty ?? 0;
		}

		/// <summary>
		/// Falls back to 0 when the user has no stored email property; the value goes into the
		/// filter unchanged.
		/// </summary>
		private int GetCurrentSaleTypes()
		{
			int? intUserProperty = GetIntUserProperty("LastSaleType.Email");
			return intUserProperty ?? 0;
		}

		/// <summary>
		/// A non-null cached filter is cast to InvoiceSummaryFilterDTO and changed in place, so the
		/// caller's filter object also gets the new SaleType. A filter of another concrete type
		/// throws InvalidCastException.
		/// </summary>
		private IInvoiceSummaryFilter GetNewFilterObject(IInvoiceSummaryFilter cachedFilter, int saleTypeValue)
		{
			var invoiceSummaryFilterDTO = new InvoiceSummaryFilterDTO();
			if (cachedFilter != null)
			{
				invoiceSummaryFilterDTO = (InvoiceSummaryFilterDTO)cachedFilter;
			}
			invoiceSummaryFilterDTO.SaleType = (SaleType)saleTypeValue;
			return invoiceSummaryFilterDTO;
		}

		/// <summary>
		/// The result starts as ServiceOnly, so a value outside the listed cases yields
		/// ServiceOnly. For example, LabelsTimeBilling (10) gives TimeBillingOnly and
		/// PackingSlipItem (5) gives ItemOnly.
		/// </summary>
		private static int GetSaleTypes(SalesTypesDetailed saleTypesDetailed)
		{
			SaleType result = SaleType.ServiceOnly;
			switch (saleTypesDetailed)
			{
				case SalesTypesDetailed.Professional:
					result = SaleType.ProfessionalOnly;
					break;
				case SalesTypesDetailed.TimeBilling:
					result = SaleType.TimeBillingOnly;
					break;
				case SalesTypesDetailed.Service:
					result = SaleType.ServiceOnly;
					break;
				case SalesTypesDetailed.Item:
					result = SaleType.ItemOnly;
					break;
				case SalesTypesDetailed.PackingSlipItem:
					result = SaleType.ItemOnly;
					break;
				case SalesTypesDetailed.PackingSlipProfessional:
					result = SaleType.ProfessionalOnly;
					break;
				case SalesTypesDetailed.PackingSlipService:
					result = SaleType.ServiceOnly;
					break;
				case SalesTypesDetailed.LabelsItem:
					result = SaleType.ItemOnly;
					break;
				case SalesTypesDetailed.LabelsProfessional:
					result = SaleType.ProfessionalOnly;
					break;
				case SalesTypesDetailed.LabelsService:
					result = SaleType.ServiceOnly;
					break;
				case SalesTypesDetailed.LabelsTimeBilling:
					result = SaleType.TimeBillingOnly;
					break;
			}
			return (int)result;
		}

		/// <summary>
		/// Returns null when no composite or no container exists for the given versions. Both
		/// filters must be non-null because they are read before any check.
		/// </summary>
		public ICompositeObject<IPrintInvoicesContainer> GetPrintInvoicesBothContainer(IEnumerable<IObjectSetVersion> objectSetVersions, IInvoiceSummaryFilter printFilter, IInvoiceSummaryFilter emailFilter)
		{
			ICompositeObject<IPrintInvoicesContainer> compositeObject = GetCompositeObject(objectSetVersions);
			if (compositeObject == null)
			{
				return null;
			}
			IPrintInvoicesContainer objectContainer = compositeObject.ObjectContainer;
			if (objectContainer == null)
			{
				return null;
			}
			if (printFilter.IsSaleTypeBlank)
			{
				// The stored detailed value is kept on the container, but only its collapsed
				// SaleType reaches the filter.
				objectContainer.CurrentSalesTypesDetailed = GetCurrentSaleDetailTypes();
				int saleTypeValue = GetSaleTypes((SalesTypesDetailed)objectContainer.CurrentSalesTypesDetailed);
				printFilter = GetNewFilterObject(printFilter, saleTypeValue);
			}
			else
			{
				// The print side stores the filter's PropertyValue, while the email side below
				// stores its SaleType.
				SetIntUserProperty("LastSaleType.Print", printFilter.PropertyValue);
			}
			if (emailFilter.IsSaleTypeBlank)
			{
				objectContainer.CurrentSalesTypes = GetCurrentSaleTypes();
				// Unlike the print side, the stored email value is used as the SaleType directly,
				// with no collapsing step.
				emailFilter = GetNewFilterObject(emailFilter, objectContainer.CurrentSalesTypes);
			}
			else
			{
				SetIntUserProperty("LastSaleType.Email", (int)emailFilter.SaleType);
			}
			IPresentationPrintEmailService printEmailService = GetPrintEmailService();
			// Both lists are materialised in ascending DateOccurred order; OrderBy is stable, so
			// equal dates keep the service's order.
			objectContainer.EmailSummaryForInvoicesList = printEmailService.GetEmailSummaryForInvoices(emailFilter).OrderBy((IPrintInvoicesEmailSummary s) => s.DateOccurred).ToList();
			objectContainer.PrintInvoicesSummaryList = printEmailService.GetPrintSummaryForInvoices(printFilter).OrderBy((IPrintInvoicesSummary s) => s.DateOccurred).ToList();
			GetCurrentUserPropertyValue(objectContainer);
			// Must follow the assignment above, because it writes subject and body onto the
			// entries of the email list.
			SetEmailDefaultContent(objectContainer.EmailSummaryForInvoicesList);
			return compositeObject;
		}

		private void SetEmailDefaultContent(IEnumerable<IPrintInvoicesEmailSummary> emailInvoicesList)
		{
			// A new service is created on every call here instead of going through the cached
			// getter.
			ICustomEmailContentService customEmailContentService = CompanyFile.Application.CreateService<ICustomEmailContentService>(CompanyFile);
			// Only entries of the concrete PrintInvoicesEmailSummary type get content; other
			// implementations are skipped.
			foreach (PrintInvoicesEmailSummary invoice in emailInvoicesList.OfType<PrintInvoicesEmailSummary>())
			{
				// Stays null for a PrintSource other than the three cases, and the call below is
				// then bound at run time with a null type.
				dynamic emailType = null;
				switch (invoice.Type)
				{
					case PrintSource.SaleInvoice:
						emailType = EmailType.Invoice;
						break;
					case PrintSource.SaleQuote:
						emailType = EmailType.Quote;
						break;
					case PrintSource.SaleOrder:
						emailType = EmailType.Order;
						break;
				}
				dynamic emailContent = customEmailContentService.GetCustomEmailContent(emailType, invoice.Id, invoice);
				invoice.EmailSubject = emailContent.Subject;
				invoice.EmailBody = emailContent.Body;
			}
		}

		private void GetCurrentUserPropertyValue(IPrintInvoicesContainer container)
		{
			container.CurrentUserPropertyList = new List<IUserProperty>();
			IUserPropertyService userPropertyService = GetUserPropertyService();
			// Replaces the placeholder list with every property stored for the current user.
			container.CurrentUserPropertyList = userPropertyService.GetAllProperties(CompanyFile.CurrentUser.Id).ToList();
		}

		private int? GetIntUserProperty(string propname)
		{
			// Returns null when no property has that name. A property of another kind under that
			// name throws InvalidCastException on the cast.
			IUserPropertyInt userPropertyInt = (IUserPropertyInt)GetUserPropertyService().GetPropertyByName(propname);
			if (userPropertyInt != null)
			{
				return userPropertyInt.Value;
			}
			return null;
		}

		private void SetIntUserProperty(string propname, int? propvalue)
		{
			IUserPropertyService userPropertyService = GetUserPropertyService();
			var userPropertyInt = (IUserPropertyInt)userPropertyService.GetPropertyByName(propname);
			if (userPropertyInt == null)
			{
				// A new property turns a null value into 0 via GetValueOrDefault, while an
				// existing one is given the null value as is.
				userPropertyInt = userPropertyService.GetNewUserPropertyInt(propname, CompanyFile.CurrentUser.Id, propvalue.GetValueOrDefault());
			}
			else
			{
				userPropertyInt.Value = propvalue;
			}
			// IsNew decides between insert and update, so a property just built above is inserted
			// and a loaded one is updated.
			if (userPropertyInt.IsNew)
			{
				userPropertyService.InsertProperty(userPropertyInt);
				return;
			}
			userPropertyService.UpdateProperty(userPropertyInt);
		}

		private void SetStringUserProperty(string propname, string propvalue)
		{
			IUserPropertyService userPropertyService = GetUserPropertyService();
			// Same lookup-then-insert-or-update flow as SetIntUserProperty, but the value is
			// passed through unchanged, including null.
			var userPropertyString = (IUserPropertyString)userPropertyService.GetPropertyByName(propname);
			if (userPropertyString == null)
			{
				userPropertyString = userPropertyService.GetNewUserPropertyString(propname, CompanyFile.CurrentUser.Id, propvalue);
			}
			else
			{
				userPropertyString.Value = propvalue;
			}
			if (userPropertyString.IsNew)
			{
				userPropertyService.InsertProperty(userPropertyString);
				return;
			}
			userPropertyService.UpdateProperty(userPropertyString);
		}
	}

	/// <summary>
	/// Serializable state passed between the service and its callers. When IsUpdateUserProperty is
	/// set, only CurrentUserPropertyName and CurrentUserPropertyValue matter to processing;
	/// otherwise PrintingDocumentAction selects which list is saved.
	/// </summary>
	[Serializable]
	public class PrintInvoicesContainer : IPrintInvoicesContainer, IObjectContainer
	{
		public IEnumerable<IUserProperty> CurrentUserPropertyList { get; set; }

		public List<IPrintInvoicesEmailSummary> EmailSummaryForInvoicesList { get; set; }

		public List<IPrintInvoicesSummary> PrintInvoicesSummaryList { get; set; }

		public int CurrentSalesTypesDetailed { get; set; }

		public int CurrentSalesTypes { get; set; }

		public DocumentAction PrintingDocumentAction { get; set; }

		public bool IsUpdateUserProperty { get; set; }

		public string CurrentUserPropertyName { get; set; }

		public string CurrentUserPropertyValue { get; set; }
	}

	/// <summary>
	/// Serializable holder of job balances, together with a map from each balance to a decimal
	/// amount.
	/// </summary>
	[Serializable]
	public class JobBalancesContainer : IJobBalancesContainer, IObjectContainer
	{
		public List<IJobBalance> JobBalanceList { get; set; }

		public Dictionary<IJobBalance, decimal> JobBalancesUpdatedList { get; set; }
	}
}
