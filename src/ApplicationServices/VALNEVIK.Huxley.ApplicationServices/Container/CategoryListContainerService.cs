/*
 * Service endpoint that delivers the category list. When a composite object is set up, the
 * override first runs the inherited setup. It then sets the container's Categories to the
 * presentation service's category summary.
 */
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Logging;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.ApplicationServices.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
  [RegisterProfiledType(typeof(ICategoryListContainerService), ProductCode.Default, ComplianceRegion.Default)]
  [EndpointContract(typeof(ICategoryListContainerService))]
  public class CategoryListContainerService : ObjectContainerBusinessServiceBase<CategoryListContainer, ICategoryListContainer>, ICategoryListContainerService
  {
    public CategoryListContainerService(ICompanyFile cf)
      : base(cf)
    {
    }

    private IPresentationService GetPresentationService()
    {
      // A presentation service is requested on every call rather than cached in a field.
      return CreateService<IPresentationService>();
    }

    protected override void SetupCompositeObject(
      CompositeObjectBase<CategoryListContainer> composite)
    {
      // Runs the inherited composite setup before the category list is added on top of it.
      base.SetupCompositeObject(composite);

      var presentationService = GetPresentationService();

      composite.ObjectContainer.Categories = presentationService.GetCategorySummary();
    }
  }
}
