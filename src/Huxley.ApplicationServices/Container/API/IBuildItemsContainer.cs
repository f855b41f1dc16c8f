/*
 * Holds a build item event, whose only settable property is BuildItem; every other member,
 * including the validation rules, auto-build components and the per-item line containers, is
 * read-only.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IBuildItemsContainer : IObjectContainer
    {
        IBuildItemEvent BuildItem { get; set; }
        string BuildItemEventId { get; }
        IList<IBusinessRuleDescriptor> BuildItemsValidationRule { get; }
        bool MultiLocation { get; }
        IList<IAutoBuildItemComponent> AutoBuildItemComponents { get; }
        bool IsFinanciallyEditable { get; }
        IList<IBuildItemLineContainer> BuildItemLineContainers { get; }
    }
}
