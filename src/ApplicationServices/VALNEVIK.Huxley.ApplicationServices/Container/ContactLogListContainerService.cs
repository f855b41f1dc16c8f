/*
 * Service endpoint for the contact log list. It derives from ObjectContainerServiceBase rather
 * than the business-service base that the editing services use. Its one override fills the
 * composite with contact-log lookup values.
 */
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Logging;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
  [RegisterProfiledType(typeof(IContactLogListContainerService), ProductCode.Default, ComplianceRegion.Default)]
  [EndpointContract(typeof(IContactLogListContainerService))]
  public class ContactLogListContainerService :
    ObjectContainerServiceBase<ContactLogListContainer, IContactLogListContainer>,
    IContactLogListContainerService
  {
    public ContactLogListContainerService(ICompanyFile cf)
      : base(cf)
    {
    }

    protected override void SetupCompositeObject(
      CompositeObjectBase<ContactLogListContainer> composite)
    {
      // The base SetupCompositeObject is not called here, so whatever it would add is skipped and
      // only these lookup values are set.
      SetLookupValues(composite, SetType.ContactLog);
    }
  }
}
