/*
 * Loads the company's currencies into a container together with its local currency name and code,
 * and later validates and saves an edited currency list. SetupCompositeObject reads the local
 * currency format from the company settings service and fills the container from the currency
 * service. PerformProcessing first validates the list. It stops on errors, or on warnings unless
 * told to ignore them. Only then does it update the currency entities and submit the session, and
 * it submits only when no error has been reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Container {
  [Serializable]
  public class CurrencyListContainer : ICurrencyListContainer, IObjectContainer {
    public string LocalCurrencyName { get; set; }
    public string LocalCurrencyCode { get; set; }
    public List<ICurrency> CurrencyList { get; set; }
  }

  [RegisterProfiledType(typeof(ICurrencyListContainerService))]
  [EndpointContract(typeof(ICurrencyListContainerService))]
  public class CurrencyListContainerService : ObjectContainerBusinessServiceBase<CurrencyListContainer, ICurrencyListContainer>
, ICurrencyListContainerService {
    /// <summary>
    /// Created on first read of CurrencyService and reused by both setup and processing.
    /// </summary>
    private ISAPICurrencyService _currencyService;

    public CurrencyListContainerService(ICompanyFile cf) : base(cf) {
    }

    private ISAPICurrencyService CurrencyService {
      get {
        return _currencyService ?? (_currencyService = CreateService<ISAPICurrencyService>());
      }
    }

    protected override void SetupCompositeObject(CompositeObjectBase<CurrencyListContainer> composite) {
      base.SetupCompositeObject(composite);

      // The settings are cast to IIntCompanySettings to reach LocalCurrencyFormat, and they are
      // read before the container null check below.
      var localCurrencyFormat = ((IIntCompanySettings) CompanyFile.Application.CreateService<ICompanySettingsService>(CompanyFile).GetSettings()).LocalCurrencyFormat;

      var container = composite.ObjectContainer;
      if (container == null)
        return;

      container.LocalCurrencyName = localCurrencyFormat.CurrencyName;
      container.LocalCurrencyCode = localCurrencyFormat.CurrencyCode;
      container.CurrencyList = CurrencyService.GetAllItems().ToList();
    }

    protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, ICurrencyListContainer container, bool ignoreWarnings) {
      var validationResults = new List<IValidationResult>();
      var currencies = container.CurrencyList;
      // A null or empty list returns no results, and nothing is updated or submitted.
      if (currencies == null || !currencies.Any())
        return Enumerable.Empty<IValidationResult>();

      var currencyValidationResults = ValidateList(currencies, session, context);
      validationResults.AddRange(currencyValidationResults);
      // Validation errors stop processing before any entity is touched.
      if (validationResults.Any(x => x.Severity == Severity.Error))
        return validationResults;

      if (!ignoreWarnings) {
        // Example: one warning and no error returns here when ignoreWarnings is false; with true,
        // processing goes on to the update.
        if (validationResults.Any(x => x.Severity == Severity.Warning))
          return validationResults;
      }

      var update = UpdateServiceObjects(container.CurrencyList, CurrencyService);
      validationResults.AddRange(update);
      if (validationResults.Any(x => x.Severity == Severity.Error))
        return validationResults;

      // Reached only when neither validation nor the update reported an error, so changes from a
      // failed update are never submitted here.
      session.SubmitChanges();

      return validationResults;
    }
  }
}
