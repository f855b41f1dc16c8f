/*
 * Builds a new composite object and fills its container with auto-build item summaries from the
 * presentation inventory service, either all of them or only those for a given list of item ids.
 * Both overloads return null when the base yields no composite or when its container is not an
 * AutoBuildItemContainer. The inventory service is created on first use and reused by later calls
 * on the same instance.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Utilities.Context;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	[RegisterProfiledType(typeof(IAutoBuildItemContainerService))]
	[EndpointContract(typeof(IAutoBuildItemContainerService))]
	public class AutoBuildItemContainerService : ObjectContainerBusinessServiceBase<AutoBuildItemContainer, IAutoBuildItemContainer>,
		IAutoBuildItemContainerService
	{
		public AutoBuildItemContainerService(ICompanyFile cf) : base(cf)
		{
		}

		/// <summary>
		/// Cached by GetPresentationInventoryService; stays null until either overload first needs
		/// it.
		/// </summary>
		private IPresentationInventoryService _presentationInventoryService;

		public ICompositeObject<IAutoBuildItemContainer> GetAutoBuildItemCompositeObject(IEnumerable<IObjectSetVersion> objectSetVersions)
		{
			var composite = base.GetCompositeObjectNewContainer(objectSetVersions);
			if (composite == null) return null;
			// The as-cast gives null for any other container type, and the caller then receives
			// null rather than a composite without a list.
			var container = composite.ObjectContainer as AutoBuildItemContainer;
			if (container == null) return null;

			container.AutoBuildItemList = GetPresentationInventoryService().GetAutoBuildItemSummary().ToList();

			return composite;
		}

		/// <summary>
		/// Same steps as the overload above, except that the summaries are requested for the ids in
		/// itemIdList.
		/// </summary>
		public ICompositeObject<IAutoBuildItemContainer> GetAutoBuildItemCompositeObject(IEnumerable<IObjectSetVersion> objectSetVersions, IList<int> itemIdList)
		{
			var composite = base.GetCompositeObjectNewContainer(objectSetVersions);
			if (composite == null) return null;
			var container = composite.ObjectContainer as AutoBuildItemContainer;
			if (container == null) return null;

			container.AutoBuildItemList = GetPresentationInventoryService().GetAutoBuildItemSummary(itemIdList).ToList();
				
			return composite;
		}

		private IPresentationInventoryService GetPresentationInventoryService()
		{
			return _presentationInventoryService ?? (_presentationInventoryService = CreateService<IPresentationInventoryService>());
		}
	}
}
