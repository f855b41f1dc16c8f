/*
 * Carries the data for one build-item event: the event itself, its line containers, validation
 * rule descriptors, auto-build components and flags. Every property except BuildItem is set
 * through an internal setter. EventIdentifier, DateOccurred and IsNew read straight through
 * BuildItem, so it must be assigned before they are read.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Container.API.Events;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class BuildItemsContainer : IBuildItemsContainer
    {
        public IBuildItemEvent BuildItem { get; set; }
        public string BuildItemEventId { get; internal set; }
        public IList<IBusinessRuleDescriptor> BuildItemsValidationRule { get; internal set; }
        public bool MultiLocation { get; internal set; }
        public IList<IAutoBuildItemComponent> AutoBuildItemComponents { get; internal set; }
        public bool IsFinanciallyEditable { get; internal set; }
        public IList<IBuildItemLineContainer> BuildItemLineContainers { get; internal set; }
        public string EventIdentifier
        {
            get { return BuildItem.EventId; }
        }
        public string CompanyFileEventType
        {
            // Fixed text taken from the enum member name, so it does not depend on BuildItem.
            get { return BusinessEventOfType.CompanyFile.ToString(); }
        }
        public DateTime? DateOccurred
        {
            get { return BuildItem.DateOccurred; }
        }
        public bool? IsNew
        {
            get { return BuildItem.IsNew; }
        }
    }
}
