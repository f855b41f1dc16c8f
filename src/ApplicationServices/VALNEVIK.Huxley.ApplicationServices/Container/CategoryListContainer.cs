/*
 * Serializable holder for a category summary list, which CategoryListContainerService fills while
 * setting up the composite object.
 */
using System;
using System.Collections.Generic;

using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.Logging;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
  [Serializable]
  public class CategoryListContainer : ICategoryListContainer
  {
    public IEnumerable<ICategorySummary> Categories { get; set; }
  }
}
