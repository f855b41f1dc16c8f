using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.Services.API.Validation;
using System.Linq;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
  /// <summary>
  /// Business Service class for the BASInformationContainer.
  /// <para>
  /// <example>BASInformationContainerService:</example>
  /// Mutates, validates, and processes the BASInformationWrapper.
  /// </para>
  /// </summary>
  [RegisterProfiledType(typeof(IBASInformationContainerService), ProductCode.Unknown, ComplianceRegion.None)]
  [EndpointContract(typeof(IBASInformationContainerService))]
  public class BASInformationContainerService : ObjectContainerBusinessServiceBase<BASInformationContainer,
    IBASInformationContainer>, IBASInformationContainerService
  {
    /// <summary>
    /// Created on first use by GetBASLinkOptionsService and reused for every later call on this
    /// service instance.
    /// </summary>
    private IBASLinkOptionsService _BASLinkOptionsService;

    /// <summary>
    /// Initializes a new instance of the <see cref="BASInformationContainerService"/> class.
    /// </summary>
    /// <param name="cf">The CompanyFile object on which this service instance operates.</param>
    public BASInformationContainerService(ICompanyFile cf)
      : base(cf)
    {
    }

    /// <summary>
    /// This method is invoked after a new composite structure is created, but before it is returned
    /// to the caller. It allows subclass services a chance to customize and/or setup the container object.
    /// </summary>
    /// <param name="composite">The composite.</param>
    protected override void SetupCompositeObject(CompositeObjectBase<BASInformationContainer> composite)
    {
      // The base setup runs first, so anything SetupContainer assigns afterwards overrides values
      // the base may have put on the same properties.
      base.SetupCompositeObject(composite);

      BASInformationContainer container = composite.ObjectContainer;
      // Both the composite path and the new-container path go through SetupContainer, so each
      // container gets its rules, options and IsNewOption set the same way.
      SetupContainer(container);
    }
    /// <summary>
    /// This method is invoked after the default constructor is called on the container. This allows subclass
    /// services to make modifications to the container (such as setting up collections for prompting or
    /// enabling default values).
    /// </summary>
    /// <param name="container"></param>
    public override void SetupContainerObjectNewContainer(BASInformationContainer container)
    {
      base.SetupContainerObjectNewContainer(container);
      SetupContainer(container);
    }

    /// <summary>
    /// Sets up the container object new container.
    /// </summary>
    /// <param name="container">The container.</param>
    protected void SetupContainer(BASInformationContainer container)
    {
      // The rules are looked up for the IBASLinkOptions type and copied into a list once, so later
      // reads do not repeat the lookup.
      container.BASInformationValidationRule = GetBASLinkOptionsService().GetValidationRules(
        typeof(IBASLinkOptions)).ToList();
      container.Options = GetBASLinkOptionsService().GetBASLinkOptions();
      // When no stored options are returned, a fresh instance takes their place. IsNewOption ends
      // up true only in that case and false whenever stored options were found.
      if (container.Options == null)
      {
        container.Options = GetBASLinkOptionsService().GetNewBASLinkOptions();
        container.IsNewOption = true;
      }
      else
      {
        container.IsNewOption = false;
      }
    }

    /// <summary>
    /// Gets the BAS link options service.
    /// </summary>
    /// <returns>A IBASLinkOptionsService that is BAS link options business layer service</returns>
    private IBASLinkOptionsService GetBASLinkOptionsService()
    {
      // The service is created on the first call only. Later calls return the cached instance.
      return _BASLinkOptionsService ?? (_BASLinkOptionsService = CreateService<IBASLinkOptionsService>());
    }

    /// <summary>
    /// This methods is invoked just prior to validation and can be used to ensure invariants
    /// on the container (such as referential integrity when a prompting container mutates is
    /// modified and the dependent mutate is "wiped" and must be recreated).
    /// </summary>
    /// <param name="container"></param>
    protected override void PreValidateContainer(IBASInformationContainer container)
    {
      // Processing is rejected before validation when the options are null. The ArgumentException
      // names the container parameter.
      if (container.Options == null)
      {
        throw new ArgumentException("You must provide an BASLink Options to process", "container");
      }
    }

    /// <summary>
    /// This method is invoked by the framework when both the validation phase completes successfully <b>and</b>
    /// <see cref="IObjectContainerService{TObjectContainer}.ProcessContainer(TObjectContainer)"/> is invoked. Subclasses
    /// <b>must not</b> call this method themselves, instead they should call ProcessContainer to process an object container.
    /// <para/>
    /// Validates the BAS link options, stores them and submits the changes on the session.
    /// </summary>
    /// <param name="session"></param>
    /// <param name="context"></param>
    /// <param name="container"></param>
    /// <param name="ignoreWarnings">Set to true when called from <see cref="IObjectContainerService{TObjectContainer}.Distill"/>. Otherwise should be false.</param>
    /// <returns></returns>
    protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IBASInformationContainer container, bool ignoreWarnings)
    {
      // Null options produce no results, and nothing is stored or submitted. This keeps
      // PerformProcessing safe even when PreValidateContainer has not run.
      if (container.Options == null)
      {
        return Enumerable.Empty<IValidationResult>();
      }

      IEnumerable<IValidationResult> validationResults = ValidateObject(container.Options, session, context);
      // Any error stops processing, and the results are returned without the options being stored.
      if (validationResults.Any(x => x.Severity == Severity.Error))
      {
        return validationResults;
      }

      // Warnings block storing only when ignoreWarnings is false. When it is true, processing
      // continues and the warnings are still returned to the caller.
      if (!ignoreWarnings)
      {
        if (validationResults.Any(x => x.Severity == Severity.Warning))
        {
          return validationResults;
        }
      }

      //Call SetBASLinkOptions
      IBASLinkOptions baslinkOptions = GetBASLinkOptionsService().SetBASLinkOptions(container.Options);
      // The container now holds the options returned by SetBASLinkOptions, not the instance the
      // caller passed in.
      container.Options = baslinkOptions;      

      // Changes are submitted only after the options have been stored. Every earlier return leaves
      // the session unsubmitted.
      session.SubmitChanges();

      return validationResults;
    }
  }
}
