/*
 * Serializable data holder for a list of auto-build item summaries; the list can be set only
 * within this assembly, where AutoBuildItemContainerService fills it.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	[Serializable]
	public class AutoBuildItemContainer : IAutoBuildItemContainer
	{
		public IList<IAutoBuildItemSummary> AutoBuildItemList { get; internal set; }
	}
}
