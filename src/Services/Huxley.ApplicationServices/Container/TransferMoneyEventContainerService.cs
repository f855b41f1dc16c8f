/*
 * Loads, builds and saves transfer-money event containers. It can fill a composite with lookup
 * data and load an existing event, a blank one, a reversal, or an event created from a template
 * action. It also processes a submitted container: the event is validated first, and processing
 * stops on errors, or on warnings unless the caller ignores them. The event is then saved through
 * the event service or, in template edit mode, copied into the template found through the
 * container's ActionId. The template and action services are cached in fields, while the event
 * service is requested from CreateService on every call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.EventTemplates;
using VALNEVIK.Huxley.API.Services.RecurringTransaction;
using VALNEVIK.Huxley.API.Services.Utilities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.EntityServices.RecurringTransaction;
using VALNEVIK.Huxley.Services.API.EntityServices.TaxCode;
using VALNEVIK.Huxley.Services.API.Plugins;
using VALNEVIK.Huxley.Services.API.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
  [RegisterProfiledType(typeof(ITransferMoneyEventContainerService), ProductCode.GreenfieldSuite)]
  [EndpointContract(typeof(ITransferMoneyEventContainerService))]
  public class TransferMoneyEventContainerService :
    ObjectContainerBusinessServiceBase<TransferMoneyEventContainer, ITransferMoneyEventContainer>,
    ITransferMoneyEventContainerService
  {
    public TransferMoneyEventContainerService(ICompanyFile cf)
      : base(cf)
    {
    }

    /// <summary>
    /// Runs the base setup first, then attaches default accounts, company preferences, company
    /// settings and the taxable-type and purchasing lookup sets.
    /// </summary>
    protected override void SetupCompositeObject(CompositeObjectBase<TransferMoneyEventContainer> composite)
    {
      base.SetupCompositeObject(composite);

      SetDefaultAccounts(composite);
      SetCompanyPreferences(composite);
      SetCompanySettings(composite);
      SetLookupValues(composite, SetType.TaxableType);
      SetLookupValues(composite, SetType.Purchasing);
    }

    protected override void SetupContainerObjectById(TransferMoneyEventContainer container, int id)
    {
      base.SetupContainerObjectById(container, id);

      container.TransferMoneyEvent = GetTransferMoneyEventService().GetItemById(id);

      // Must follow the load above, because editability is judged on the event just assigned to
      // the container.
      container.IsFinanciallyEditable = GetTransferMoneyEventService().IsFinanciallyEditable(container.TransferMoneyEvent);
    }

    public override void SetupContainerObjectNewContainer(TransferMoneyEventContainer container)
    {
      base.SetupContainerObjectNewContainer(container);

      container.TransferMoneyEvent = GetTransferMoneyEventService().GetNewItem();
      // A blank container gets the next event id from the event service.
      container.NextEventId = GetTransferMoneyEventService().GetNextEventId();
    }

    /// <summary>
    /// Loads the stored container by id, then swaps its event for the reversal the service builds
    /// from it. It returns null when no composite is found or its container is not a
    /// TransferMoneyEventContainer.
    /// </summary>
    public ICompositeObject<ITransferMoneyEventContainer> GetReversalCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id)
    {
      var composite = GetCompositeObjectById(objectSetVersions, id);

      if (composite == null)
      {
        return null;
      }

      var container = composite.ObjectContainer as TransferMoneyEventContainer;

      if (container == null)
      {
        return null;
      }

      container.TransferMoneyEvent = GetTransferMoneyEventService().GetReversal(container.TransferMoneyEvent);
      // The next event id and the editability flag are refreshed because the container now holds
      // the reversal, not the loaded event.
      container.NextEventId = GetTransferMoneyEventService().GetNextEventId();
      container.IsFinanciallyEditable = GetTransferMoneyEventService().IsFinanciallyEditable(container.TransferMoneyEvent);

      return composite;
    }

    /// <summary>
    /// Starts from a blank composite, not a stored one. If no action matches actionId, the
    /// composite is returned unchanged. If the action exists but its template does not, only
    /// ActionId is set.
    /// </summary>
    public ICompositeObject<ITransferMoneyEventContainer> GetCompositeObjectFromByActionId(IEnumerable<IObjectSetVersion> objectSetVersions, int actionId)
    {
      var composite = GetCompositeObject(objectSetVersions);

      if (composite == null)
      {
        return null;
      }

      var container = composite.ObjectContainer as TransferMoneyEventContainer;

      if (container == null)
      {
        return null;
      }

      ICreateFromTemplateAction action;
      var transferEventTemplate = GetTransferEventTemplate(actionId, out action);

      if (action != null)
      {
        container.ActionId = actionId;

        if (transferEventTemplate != null)
        {
          var transferMoneyEventService = GetTransferMoneyEventService();
          // The action's custom-number settings are copied before the event is replaced with one
          // built from the template.
          container.CustomNumber = action.CustomNumber;
          container.UseCustomNumber = action.UseCustomNumber;
          container.TransferMoneyEvent = GetTransferMoneyTemplateService().CreateEventFromTemplate(transferEventTemplate);
          container.NextEventId = transferMoneyEventService.GetNextEventId();
          container.IsFinanciallyEditable = transferMoneyEventService.IsFinanciallyEditable(container.TransferMoneyEvent);
        }
      }

      return composite;
    }

    private ISAPITransferMoneyEventService GetTransferMoneyEventService()
    {
      return CreateService<ISAPITransferMoneyEventService>();
    }

    /// <summary>
    /// Created on first use and reused for the life of this service instance.
    /// </summary>
    private ISAPITransferMoneyTemplateService _transferMoneyTemplateService;
    private ISAPITransferMoneyTemplateService GetTransferMoneyTemplateService()
    {
      return _transferMoneyTemplateService ?? (_transferMoneyTemplateService = CreateService<ISAPITransferMoneyTemplateService>());
    }

    /// <summary>
    /// Cached in the same way as the template service above.
    /// </summary>
    private ISAPICreateFromTemplateActionService _createFromTemplateActionService;
    private ISAPICreateFromTemplateActionService GetCreateFromTemplateActionService()
    {
      return _createFromTemplateActionService ?? (_createFromTemplateActionService = CreateService<ISAPICreateFromTemplateActionService>());
    }

    protected override void PreValidateContainer(ITransferMoneyEventContainer container)
    {
      if (container.TransferMoneyEvent == null)
      {
        // Processing is refused outright when there is no event to save.
        throw new ArgumentException("You must provide a transfer money event to process", "container");
      }
    }

    protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, ITransferMoneyEventContainer container, bool ignoreWarnings)
    {
      var transferMoneyEvent = container.TransferMoneyEvent;

      if (transferMoneyEvent == null)
      {
        return Enumerable.Empty<IValidationResult>();
      }

      // The results are materialised once, so the Any checks below do not run validation again.
      var validationErrors = ValidateObject(transferMoneyEvent, session, context).ToArray();

      // Any error ends processing before anything is written or submitted.
      if (validationErrors.Any(x => x.Severity == Severity.Error)) //Possible this is a rejected request. Save time here
      {
        return validationErrors;
      }

      // Warnings block the save unless the caller passed ignoreWarnings as true. For example, with
      // one warning and ignoreWarnings false, the warning is returned and nothing is saved.
      if (!ignoreWarnings)
      {
        if (validationErrors.Any(x => x.Severity == Severity.Warning))
        {
          return validationErrors;
        }
      }

      if (!container.IsInEditTemplateMode)
      {
        ITransferMoneyEvent transferMoneyEvent1;
        // The service returns the updated event through the out parameter, and it replaces the one
        // the caller sent in.
        validationErrors = UpdateServiceObject<ISAPITransferMoneyEventService, ITransferMoneyEvent>(transferMoneyEvent, out transferMoneyEvent1, null).ToArray();
        container.TransferMoneyEvent = transferMoneyEvent1;
      }
      else
      {
        // In template edit mode the event itself is not saved. Its values go into the template
        // named by the action stored on the container.
        ICreateFromTemplateAction action;
        var template = GetTransferEventTemplate(container.ActionId, out action);
        GetTransferMoneyTemplateService().CopyEventToTemplate(container.TransferMoneyEvent, template);
        validationErrors = UpdateTemplateObjects(session, context, transferMoneyEvent, ref template, ignoreWarnings).ToArray();

        // Only errors stop the submit here. Warnings returned by UpdateTemplateObjects do not.
        if (validationErrors.Any(x => x.Severity == Severity.Error))
        {
          return validationErrors;
        }
      }

      // Both the event path and the template path reach this commit on the shared session.
      session.SubmitChanges();

      return validationErrors;
    }

    /// <summary>
    /// Discards the validation results. The saved ids are filled only when the container's event is
    /// no longer new after processing.
    /// </summary>
    public void ProcessContainerTransferMoney(ITransferMoneyEventContainer container, out ITransferMoneyEventContainerResult result)
    {
      ProcessContainer(container);

      var containerResult = new TransferMoneyEventContainerResult();

      if (container.TransferMoneyEvent != null &&
        !container.TransferMoneyEvent.IsNew)
      {
        containerResult.SavedTransferMoneyId = container.TransferMoneyEvent.Id;
        containerResult.SavedTransferMoneyEventId = container.TransferMoneyEvent.EventId;
      }

      result = containerResult;
    }

    /// <summary>
    /// Returns ProcessContainer's boolean and passes the validation results back in the result
    /// object. The ids are filled under the same not-new rule as the other overload.
    /// </summary>
    public bool ProcessContainerTransferMoney(ITransferMoneyEventContainer container, out ITransferMoneyEventContainerResultWithValidation result)
    {
      IEnumerable<IValidationResult> validationResults;
      var returnResult = ProcessContainer(container, out validationResults);

      var containerResult = new TransferMoneyEventContainerResultWithValidation()
                              {
                                ValidationResults = validationResults
                              };

      if (container.TransferMoneyEvent != null && !container.TransferMoneyEvent.IsNew)
      {
        containerResult.SavedTransferMoneyId = container.TransferMoneyEvent.Id;
        containerResult.SavedTransferMoneyEventId = container.TransferMoneyEvent.EventId;
      }

      result = containerResult;

      return returnResult;
    }

    /// <summary>
    /// The out action lets callers tell a missing action (action null) from a missing template
    /// (action set, template null).
    /// </summary>
    private ITransferMoneyEventTemplate GetTransferEventTemplate(int actionId,
      out ICreateFromTemplateAction action)
    {
      action = GetCreateFromTemplateActionService().GetItemById(actionId);

      if (action != null)
      {
        return GetTransferMoneyTemplateService().GetItemById(action.TemplateId);
      }

      return null;
    }

    /// <summary>
    /// Copies the event into the template and validates the template. It applies the same error and
    /// warning gate as PerformProcessing before updating.
    /// </summary>
    private IEnumerable<IValidationResult> UpdateTemplateObjects(
      IDataContext session,
      IValidationContext context,
      ITransferMoneyEvent transferMoneyEvent,
      ref ITransferMoneyEventTemplate template,
      bool ignoreWarnings)
    {
      var transferMoneyTemplateService = CreateService<ITransferMoneyTemplateService>();
      transferMoneyTemplateService.CopyEventToTemplate(transferMoneyEvent, template);
      var validationErrors = ValidateObject(template, session, context).ToList();

      if (validationErrors.Any(x => x.Severity == Severity.Error))
      {
        return validationErrors;
      }

      if (!ignoreWarnings)
      {
        if (validationErrors.Any(x => x.Severity == Severity.Warning))
        {
          return validationErrors;
        }
      }

      // The template is updated only when no errors are present, and no warnings either unless
      // ignoreWarnings is true.
      transferMoneyTemplateService.UpdateItem(template);

      return validationErrors;
    }
  }
}
