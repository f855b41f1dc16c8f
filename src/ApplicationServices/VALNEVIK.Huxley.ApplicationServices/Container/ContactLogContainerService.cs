/*
 * Service endpoint for editing one contact log. Composite setup adds contact-log lookup values to
 * the inherited setup. GetCompositeObjectNewContainer builds a composite from the caller's object
 * set versions and places a new log for the given card in it. Setup by id loads an existing log
 * instead. PerformProcessing validates the log and stops on errors, or on warnings unless they are
 * ignored. Otherwise it writes the log through UpdateServiceObject and returns that call's
 * results.
 */
using System.Collections.Generic;
using System.Linq;

using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.DataAccessLayer.Rules.Checks;
using VALNEVIK.Huxley.Logging;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Formatters;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Validation;

using VALNEVIK.Huxley.API.Configuration;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
  [RegisterProfiledType(typeof(IContactLogContainerService), ProductCode.Default, ComplianceRegion.Default)]
  [EndpointContract(typeof(IContactLogContainerService))]
  public class ContactLogContainerService : ObjectContainerBusinessServiceBase<ContactLogContainer, IContactLogContainer>, IContactLogContainerService
  {
    /// <summary>
    /// Created lazily by GetContactLogService and reused for the life of this service object.
    /// </summary>
    private IContactLogService _contactLogService;

    public ContactLogContainerService(ICompanyFile cf)
      : base(cf)
    {
    }

    private IContactLogService GetContactLogService()
    {
      return _contactLogService ??
        (_contactLogService = CreateService<IContactLogService>());
    }

    protected override void SetupCompositeObject(
      CompositeObjectBase<ContactLogContainer> composite)
    {
      base.SetupCompositeObject(composite);

      SetLookupValues(composite, SetType.ContactLog);
    }

    public ICompositeObject<IContactLogContainer>
      GetCompositeObjectNewContainer(
        IEnumerable<IObjectSetVersion> objectSetVersions, int cardId)
    {
      var composite = GetCompositeObject(objectSetVersions);

      // A null composite from the base is handed straight back, and no contact log is created.
      if (composite == null)
      {
        return null;
      }

      // The new log is bound to cardId and stored in the container the base composite already
      // holds.
      composite.ObjectContainer.ContactLog =
        GetContactLogService().GetNewItem(cardId);

      return composite;
    }

    protected override void SetupContainerObjectById(
      ContactLogContainer container, int id)
    {
      // Unlike CommentContainerService, this override does not call the base setup before loading
      // the log.
      container.ContactLog =
        GetContactLogService().GetItemById(id);
    }

    protected override IEnumerable<VALNEVIK.Huxley.API.Core.Validation.IValidationResult>
      PerformProcessing(IDataContext session,
      Services.API.Validation.IValidationContext context,
        IContactLogContainer container, bool ignoreWarnings)
    {
      // ToArray runs validation once, so both severity checks below scan the same materialised
      // results.
      var errors = ValidateObject<IContactLog>(container.ContactLog, session,
        context).ToArray();

      if (errors.Any(v => v.Severity == VALNEVIK.Huxley.API.Core.Validation.Severity.Error))
      {
        return errors;
      }

      // With ignoreWarnings false, warnings alone block the write; with true, processing continues
      // past them.
      if (!ignoreWarnings)
      {
        if (errors.Any(v => v.Severity == VALNEVIK.Huxley.API.Core.Validation.Severity.Warning))
        {
          return errors;
        }
      }

      IContactLog output;

      // The write goes through ISAPIContactLogService rather than the IContactLogService used for
      // loading, and output is not copied back into the container.
      return UpdateServiceObject<ISAPIContactLogService, IContactLog>(
    container.ContactLog, out output, null);
    }
  }
}
