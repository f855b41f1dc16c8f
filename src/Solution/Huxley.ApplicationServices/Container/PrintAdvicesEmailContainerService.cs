/*
 * Loads and updates the lists behind a screen for printing and emailing payment advices for three
 * payment kinds: pay bills, credit refunds and spend money. GetPrintAdvicesBothContainer fills a
 * container's email list and print summary list from two filters, then attaches the current user's
 * properties. Pay-bill and refund lists come from the presentation print-email service and
 * spend-money lists from the spend-money helper. On save, PreValidateContainer checks that the
 * list for the chosen document action is present, and PerformProcessing then either stores one
 * string user property or stamps that action onto the selected events through the matching event
 * service. Each collaborating service is created lazily on first use and cached in a field, so one
 * instance serves all later calls on this object.
 */
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Exceptions;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.Services.Validation;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.ApplicationServices.Banking.Helpers;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
  /// <summary>
  /// The two attributes bind this class to IPrintAdvicesEmailContainerService, with
  /// ProductCode.Unknown and ComplianceRegion.AllRegions passed to the registration.
  /// </summary>
  [RegisterProfiledType(typeof (IPrintAdvicesEmailContainerService), ProductCode.Unknown, ComplianceRegion.AllRegions)]
  [EndpointContract(typeof (IPrintAdvicesEmailContainerService))]
  public class PrintAdvicesEmailContainerService : ObjectContainerBusinessServiceBase<PrintAdvicesEmailContainer, IPrintAdvicesEmailContainer>, IPrintAdvicesEmailContainerService
  {
    /// <summary>
    /// Cached service instances; each stays null until its Get...Service method first runs and is
    /// reused after that, so code should go through the getter rather than read the field directly.
    /// </summary>
    private ISAPICashPaymentEventService _cashPaymentEventService;
    private ISAPIPayBillEventService _payBillEventService;
    private ISAPIPayRefundEventService _payRefundEventService;
    private IPresentationPrintEmailService _presentationPrintEmailService;
    private ISpendMoneyHelperService _spendMoneyHelperService;
    private IUserPropertyService _userPropertyService;

    /// <summary>
    /// The numeric values matter: GetEmailPaymentType casts a raw int into this enum, so 0, 1 and 2
    /// must keep meaning pay bills, spend money and credit refunds.
    /// </summary>
    private enum PaymentType
    {
      PayBills = 0,
      SpendMoney = 1,
      CreditRefunds = 2,
    }

    #region .ctor

    /// <summary>
    /// Only forwards the company file to the base class; CompanyFile is later read for the product
    /// code and the current user.
    /// </summary>
    public PrintAdvicesEmailContainerService(ICompanyFile cf)
      : base(cf)
    {
    }

    #endregion

    #region IObjectContainerProcessService<IPrintAdvicesEmailContainer> Methods

    /// <summary>
    /// Base setup runs first so the composite is fully initialised before SetUserPreferences is
    /// applied to it.
    /// </summary>
    protected override void SetupCompositeObject(CompositeObjectBase<PrintAdvicesEmailContainer> composite)
    {
      base.SetupCompositeObject(composite);
      SetUserPreferences(composite);

    }

    /// <summary>
    /// Lazy getter: creates the cash payment event service on first call, then returns the same
    /// instance every time after that. The other Get...Service methods below follow this pattern.
    /// </summary>
    private ISAPICashPaymentEventService GetCashPaymentService()
    {
      if (_cashPaymentEventService == null)
        _cashPaymentEventService = CreateService<ISAPICashPaymentEventService>();
      return _cashPaymentEventService;
    }

    private ISAPIPayBillEventService GetPayBillService()
    {
      if (_payBillEventService == null)
        _payBillEventService = CreateService<ISAPIPayBillEventService>();
      return _payBillEventService;
    }

    private ISAPIPayRefundEventService GetPayRefundService()
    {
      if (_payRefundEventService == null)
        _payRefundEventService = CreateService<ISAPIPayRefundEventService>();
      return _payRefundEventService;
    }

    private IPresentationPrintEmailService GetPresentationPrintEmailService()
    {
      if (_presentationPrintEmailService == null)
        _presentationPrintEmailService = CreateService<IPresentationPrintEmailService>();
      return _presentationPrintEmailService;
    }

    private ISpendMoneyHelperService GetSpendMoneyHelperService()
    {
      if (_spendMoneyHelperService == null)
        _spendMoneyHelperService = CreateService<ISpendMoneyHelperService>();
      return _spendMoneyHelperService;
    }

    private IUserPropertyService GetUserPropertyService()
    {
      if (_userPropertyService == null)
        _userPropertyService = CreateService<IUserPropertyService>();
      return _userPropertyService;
    }

    /// <summary>
    /// Only the list needed by the chosen action is required: PrintAdvice needs PrintAdvicesEmail
    /// and PrintCheque needs PrintAdvicesSummary. A null list throws ArgumentException, while an
    /// empty list passes, and any other action skips both checks.
    /// </summary>
    protected override void PreValidateContainer(IPrintAdvicesEmailContainer container) {
      if (container.PrintingDocumentAction == DocumentAction.PrintAdvice) {
        if (container.PrintAdvicesEmail == null) {
          throw new System.ArgumentException("You must provide an PrintAdvicesEmailList to process", "container");
        }
      }
      else if (container.PrintingDocumentAction == DocumentAction.PrintCheque && container.PrintAdvicesSummary == null) {
        throw new System.ArgumentException("You must provide an PrintAdvicesSummaryList to process", "container");
      }
    }

    /// <summary>
    /// The branches are exclusive and checked in order, so a user-property update wins even when
    /// lists are present and no document action is stamped in that call. The event service is
    /// chosen from PrintAdvicesEmailPaymentTypeFilter, not from the filters' PaymentType values. An
    /// empty validation result is returned on every path, so callers never see warnings from here.
    /// </summary>
    protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IPrintAdvicesEmailContainer container, bool ignoreWarnings) {
      if (container.IsUpdateUserProperty) {
        SetStringUserProperty(container.CurrentUserPropertyName, container.CurrentUserPropertyValue);
      }
      else if (container.PrintAdvicesEmail != null && container.PrintingDocumentAction == DocumentAction.PrintAdvice) {
        // Only the Id of each selected email row is passed on; every id in the list is stamped
        // with PrintAdvice in one service call.
        var selectedIds = container.PrintAdvicesEmail.Select(x => x.Id).ToArray();
        UpdateEmailTab(session, selectedIds, container.PrintAdvicesEmailPaymentTypeFilter);
      }
      else if (container.PrintAdvicesSummary != null && container.PrintingDocumentAction == DocumentAction.PrintCheque) {
        var selectedIds = container.PrintAdvicesSummary.Select(x => x.Id).ToArray();
        UpdatePrintTab(session, selectedIds, container.PrintAdvicesEmailPaymentTypeFilter);
      }

      //we don't really do any 'normal' validation
      return Enumerable.Empty<IValidationResult>();
    }

    /// <summary>
    /// Stamps PrintAdvice onto the given events through the service for the filter's payment kind.
    /// Each filter value matches at most one branch, so at most one service is called, and a filter
    /// value outside the three kinds updates nothing.
    /// </summary>
    protected void UpdateEmailTab(IDataContext ds, int[] eventIds, PrintAdvicesEmailPaymentTypeFilter printAdvicesEmailPaymentTypeFilter) {
       if (printAdvicesEmailPaymentTypeFilter == PrintAdvicesEmailPaymentTypeFilter.PayBills) {
        GetPayBillService().UpdateDocumentAction(ds, eventIds, DocumentAction.PrintAdvice);
      }
      else if (printAdvicesEmailPaymentTypeFilter == PrintAdvicesEmailPaymentTypeFilter.CreditRefunds) {
        GetPayRefundService().UpdateDocumentAction(ds, eventIds, DocumentAction.PrintAdvice);
      }
      if (printAdvicesEmailPaymentTypeFilter == PrintAdvicesEmailPaymentTypeFilter.SpendMoney) {
        GetCashPaymentService().UpdateDocumentAction(ds, eventIds, DocumentAction.PrintAdvice);
      }
    }

    /// <summary>
    /// Same dispatch as UpdateEmailTab but stamps PrintCheque; an unmatched filter value again
    /// leaves every event unchanged.
    /// </summary>
    protected void UpdatePrintTab(IDataContext ds, int[] eventIds, PrintAdvicesEmailPaymentTypeFilter printAdvicesEmailPaymentTypeFilter) {
      if (printAdvicesEmailPaymentTypeFilter == PrintAdvicesEmailPaymentTypeFilter.PayBills) {
        GetPayBillService().UpdateDocumentAction(ds, eventIds, DocumentAction.PrintCheque);
      }
      else if (printAdvicesEmailPaymentTypeFilter == PrintAdvicesEmailPaymentTypeFilter.CreditRefunds) {
        GetPayRefundService().UpdateDocumentAction(ds, eventIds, DocumentAction.PrintCheque);
      }
      else if (printAdvicesEmailPaymentTypeFilter == PrintAdvicesEmailPaymentTypeFilter.SpendMoney) {
        GetCashPaymentService().UpdateDocumentAction(ds, eventIds, DocumentAction.PrintCheque);
      }
    }

    /// <summary>
    /// Forwards all filter arguments unchanged to the presentation print-email service and copies
    /// the result into a new List; the refund and spend-money variants below differ only in the
    /// service and method they call.
    /// </summary>
    public List<IPrintAdvicesSummary> GetPrintAdviceSummaryForPayBills(int? cardId, string chequeFromId, string chequeToId, int? customListValue1, int? customListValue2, int? customListValue3, System.DateTime? fromDate, System.DateTime? toDate, string identifiers, bool selectUnprintedOnly) {
      var entity = GetPresentationPrintEmailService().GetPrintAdviceSummaryForPayBills(cardId, chequeFromId, chequeToId, customListValue1, customListValue2, customListValue3, fromDate, toDate, identifiers, selectUnprintedOnly);
      return entity.ToList();
    }

    public List<IPrintAdvicesSummary> GetPrintAdviceSummaryForRefunds(int? cardId, string chequeFromId, string chequeToId, int? customListValue1, int? customListValue2, int? customListValue3, System.DateTime? fromDate, System.DateTime? toDate, string identifiers, bool selectUnprintedOnly) {
      var entity = GetPresentationPrintEmailService().GetPrintAdviceSummaryForRefunds(cardId, chequeFromId, chequeToId, customListValue1, customListValue2, customListValue3, fromDate, toDate, identifiers, selectUnprintedOnly);
      return entity.ToList();
    }

    /// <summary>
    /// Spend-money lists come from the spend-money helper service, not from the presentation
    /// print-email service used for bills and refunds.
    /// </summary>
    public List<IPrintAdvicesSummary> GetPrintAdviceSummaryForSpendMoney(int? cardId, string chequeFromId, string chequeToId, int? customListValue1, int? customListValue2, int? customListValue3, System.DateTime? fromDate, System.DateTime? toDate, string identifiers, bool selectUnprintedOnly) {
      var entity = GetSpendMoneyHelperService().GetPrintAdviceSummaryForSpendMoney(cardId, chequeFromId, chequeToId, customListValue1, customListValue2, customListValue3, fromDate, toDate, identifiers, selectUnprintedOnly);
      return entity.ToList();
    }


    public List<IPrintAdvicesEmailSummary> GetPrintAdviceEmailSummaryForPayBills(int? cardId, string chequeFromId, string chequeToId, int? customListValue1, int? customListValue2, int? customListValue3, System.DateTime? fromDate, System.DateTime? toDate, string identifiers, bool selectUnprintedOnly) {
      var entity = GetPresentationPrintEmailService().GetPrintAdviceEmailSummaryForPayBills(cardId, chequeFromId, chequeToId, customListValue1, customListValue2, customListValue3, fromDate, toDate, identifiers, selectUnprintedOnly);
      return entity.ToList();
    }

    public List<IPrintAdvicesEmailSummary> GetPrintAdviceEmailSummaryForRefunds(int? cardId, string chequeFromId, string chequeToId, int? customListValue1, int? customListValue2, int? customListValue3, System.DateTime? fromDate, System.DateTime? toDate, string identifiers, bool selectUnprintedOnly) {
      var entity = GetPresentationPrintEmailService().GetPrintAdviceEmailSummaryForRefunds(cardId, chequeFromId, chequeToId, customListValue1, customListValue2, customListValue3, fromDate, toDate, identifiers, selectUnprintedOnly);
      return entity.ToList();
    }

    public List<IPrintAdvicesEmailSummary> GetPrintAdviceEmailSummaryForSpendMoney(int? cardId, string chequeFromId, string chequeToId, int? customListValue1, int? customListValue2, int? customListValue3, System.DateTime? fromDate, System.DateTime? toDate, string identifiers, bool selectUnprintedOnly) {
      var entity = GetSpendMoneyHelperService().GetPrintAdviceEmailSummaryForSpendMoney(cardId, chequeFromId, chequeToId, customListValue1, customListValue2, customListValue3, fromDate, toDate, identifiers, selectUnprintedOnly);
      return entity.ToList();
    }

    /// <summary>
    /// Returns null when no property has that name. The cast assumes the stored property is a
    /// string property; a property of another type makes the cast throw InvalidCastException.
    /// </summary>
    public string GetStringUserProperty(string propname) {
      var defaultUp = (IUserPropertyString)GetUserPropertyService().GetPropertyByName(propname);
      return defaultUp != null ? defaultUp.Value : null;
    }

    /// <summary>
    /// Maps the email filter's nullable int onto PaymentType. Null becomes SpendMoney, and for the
    /// IGO product 0 also becomes SpendMoney, so IGO never loads pay-bill emails. Otherwise the
    /// value is cast directly: 2 gives CreditRefunds, and 0 on a non-IGO product gives PayBills. A
    /// number outside 0 to 2 yields an undefined enum value that matches no branch in
    /// GetPrintAdvicesBothContainer.
    /// </summary>
    PaymentType GetEmailPaymentType(int? paymentType) {
      if (paymentType == null)
        return PaymentType.SpendMoney;
      //accomodate for igo rule which ignore payment type mode Pay Bills.
      if (CompanyFile.ProductProfile.ProductCode == ProductCode.IGO && paymentType.Value == 0)
        return PaymentType.SpendMoney;

      return (PaymentType)paymentType;
    }

    /// <summary>
    /// Returns null when no composite or container exists for the given object set versions;
    /// otherwise fills both lists and the user properties into the container and returns the same
    /// composite. Both filters are dereferenced, so neither may be null once a container is found.
    /// </summary>
    public ICompositeObject<IPrintAdvicesEmailContainer> GetPrintAdvicesBothContainer(IEnumerable<IObjectSetVersion> objectSetVersions, IPrintAdvicesEmailFilter printAdvicesEmailFilter, IPrintAdvicesFilter printAdvicesFilter) {
      var composite = GetCompositeObject(objectSetVersions);
      if (composite == null) return null;

      var container = composite.ObjectContainer;
      if (container == null) return null;
      
      // When the mapped type matches no branch, PrintAdvicesEmail is left as the composite already
      // had it rather than being cleared.
      var emailPaymentType = GetEmailPaymentType(printAdvicesEmailFilter.PaymentType);
      if (emailPaymentType == PaymentType.PayBills) {
        var entity = GetPresentationPrintEmailService();
        container.PrintAdvicesEmail = entity.GetPrintAdviceEmailSummaryForPayBills(printAdvicesEmailFilter.CardId,
                                                                            printAdvicesEmailFilter.ChequeFromId,
                                                                            printAdvicesEmailFilter.ChequeToId,
                                                                            printAdvicesEmailFilter.
                                                                              CustomListValue1,
                                                                            printAdvicesEmailFilter.
                                                                              CustomListValue2,
                                                                            printAdvicesEmailFilter.
                                                                              CustomListValue3,
                                                                            printAdvicesEmailFilter.FromDate,
                                                                            printAdvicesEmailFilter.ToDate,
                                                                            printAdvicesEmailFilter.Identifiers,
                                                                            printAdvicesEmailFilter.
                                                                              SelectUnprintedOnly).ToList();
      }
      else if (emailPaymentType == PaymentType.CreditRefunds)
      {
        var entity = GetPresentationPrintEmailService();
        container.PrintAdvicesEmail = entity.GetPrintAdviceEmailSummaryForRefunds(printAdvicesEmailFilter.CardId,
                                                                              printAdvicesEmailFilter.ChequeFromId,
                                                                              printAdvicesEmailFilter.ChequeToId,
                                                                              printAdvicesEmailFilter.
                                                                                CustomListValue1,
                                                                              printAdvicesEmailFilter.
                                                                                CustomListValue2,
                                                                              printAdvicesEmailFilter.
                                                                                CustomListValue3,
                                                                              printAdvicesEmailFilter.FromDate,
                                                                              printAdvicesEmailFilter.ToDate,
                                                                              printAdvicesEmailFilter.Identifiers,
                                                                              printAdvicesEmailFilter.
                                                                                SelectUnprintedOnly).ToList();
      }
      else if (emailPaymentType == PaymentType.SpendMoney) {
        var entity = GetSpendMoneyHelperService();
        container.PrintAdvicesEmail = entity.GetPrintAdviceEmailSummaryForSpendMoney(printAdvicesEmailFilter.CardId,
                                                                              printAdvicesEmailFilter.ChequeFromId,
                                                                              printAdvicesEmailFilter.ChequeToId,
                                                                              printAdvicesEmailFilter.
                                                                                CustomListValue1,
                                                                              printAdvicesEmailFilter.
                                                                                CustomListValue2,
                                                                              printAdvicesEmailFilter.
                                                                                CustomListValue3,
                                                                              printAdvicesEmailFilter.FromDate,
                                                                              printAdvicesEmailFilter.ToDate,
                                                                              printAdvicesEmailFilter.Identifiers,
                                                                              printAdvicesEmailFilter.
                                                                                SelectUnprintedOnly).ToList();
      }

      // The print filter compares raw numbers instead of going through GetEmailPaymentType, so the
      // IGO rule and the null-to-spend-money rule are not applied here: 0 loads pay bills, 2 loads
      // refunds, and any other value, including 1, loads spend money.
      if (printAdvicesFilter.PaymentType == 0) {
        var entity = GetPresentationPrintEmailService();
        container.PrintAdvicesSummary = entity.GetPrintAdviceSummaryForPayBills(printAdvicesFilter.CardId,
                                                                            printAdvicesFilter.ChequeFromId,
                                                                            printAdvicesFilter.ChequeToId,
                                                                            printAdvicesFilter.CustomListValue1,
                                                                            printAdvicesFilter.CustomListValue2,
                                                                            printAdvicesFilter.CustomListValue3,
                                                                            printAdvicesFilter.FromDate,
                                                                            printAdvicesFilter.ToDate,
                                                                            printAdvicesFilter.Identifiers,
                                                                            printAdvicesFilter.SelectUnprintedOnly).ToList();
      }
      else if (printAdvicesFilter.PaymentType == 2) {
        var entity = GetPresentationPrintEmailService();
        container.PrintAdvicesSummary = entity.GetPrintAdviceSummaryForRefunds(printAdvicesFilter.CardId,
                                                                            printAdvicesFilter.ChequeFromId,
                                                                            printAdvicesFilter.ChequeToId,
                                                                            printAdvicesFilter.CustomListValue1,
                                                                            printAdvicesFilter.CustomListValue2,
                                                                            printAdvicesFilter.CustomListValue3,
                                                                            printAdvicesFilter.FromDate,
                                                                            printAdvicesFilter.ToDate,
                                                                            printAdvicesFilter.Identifiers,
                                                                            printAdvicesFilter.SelectUnprintedOnly).ToList();
      }
      else {
        // This else branch always runs when the value is neither 0 nor 2, so unlike the email list
        // the summary list is always replaced.
        var entity = GetSpendMoneyHelperService();
        container.PrintAdvicesSummary = entity.GetPrintAdviceSummaryForSpendMoney(printAdvicesFilter.CardId,
                                                                            printAdvicesFilter.ChequeFromId,
                                                                            printAdvicesFilter.ChequeToId,
                                                                            printAdvicesFilter.CustomListValue1,
                                                                            printAdvicesFilter.CustomListValue2,
                                                                            printAdvicesFilter.CustomListValue3,
                                                                            printAdvicesFilter.FromDate,
                                                                            printAdvicesFilter.ToDate,
                                                                            printAdvicesFilter.Identifiers,
                                                                            printAdvicesFilter.SelectUnprintedOnly).ToList();
      }
      // Runs after both lists are filled, so the returned container also carries the current
      // user's saved properties.
      GetCurrentUserPropertyValue(container);
      return composite;
    }


    /// <summary>
    /// Replaces the container's property list with every property the user property service returns
    /// for the current user's Id, materialised into a List.
    /// </summary>
    private void GetCurrentUserPropertyValue(IPrintAdvicesEmailContainer container)
    {
      container.CurrentUserPropertyList = new List<IUserProperty>();
      var getCurrentUserPropertyValue = GetUserPropertyService();

      container.CurrentUserPropertyList = getCurrentUserPropertyValue.GetAllProperties(CompanyFile.CurrentUser.Id).ToList();    
    }

    /// <summary>
    /// Upserts one string user property. A name with no match creates a new property for the
    /// current user holding the value. A found property just has its Value overwritten in memory.
    /// Nothing reaches storage until InsertProperty or UpdateProperty runs below.
    /// </summary>
    private void SetStringUserProperty(string propname, string propvalue)
    {
      var userPropertyService = GetUserPropertyService();
      // The same string-property cast as in GetStringUserProperty applies, so a non-string
      // property with this name makes the cast throw.
      var defaultUp = (IUserPropertyString)userPropertyService.GetPropertyByName(propname);
      if (defaultUp == null)
      {
        defaultUp = userPropertyService.GetNewUserPropertyString(propname, CompanyFile.CurrentUser.Id, propvalue);
      }
      else
      {
        defaultUp.Value = propvalue;
      }
      // Insert or update is chosen by the property's IsNew flag rather than by which branch
      // produced it. For example, a property created a moment ago by GetNewUserPropertyString is
      // inserted only if it reports IsNew as true.
      if (defaultUp.IsNew)
      {
        userPropertyService.InsertProperty(defaultUp);
      }
      else
      {
        userPropertyService.UpdateProperty(defaultUp);
      }
    }


    #endregion

  }
}
