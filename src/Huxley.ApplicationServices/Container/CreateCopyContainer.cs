/*
 * Holds a list of template copy requests for the copy container services to process. Each request
 * pairs a template aggregate with its create-from-template action and its periodic schedule.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;


namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class CreateCopyContainer : ICreateCopyContainer
    {
        public CreateCopyContainer()
        {
            // The list starts empty so Add can append at once, and a caller can replace the whole
            // list through the setter.
            this.CreateCopyItems = new List<ICreateCopyContainerItem>();
        }

        public List<ICreateCopyContainerItem> CreateCopyItems { get; set; }
        public void Add(IAggregateRoot template, ICreateFromTemplateAction createFromTemplateAction, IPeriodicSchedule periodicSchedule)
        {
            this.CreateCopyItems.Add(new CreateCopyContainerItem() { Template = template, CreateFromTemplateAction = createFromTemplateAction, PeriodicSchedule = periodicSchedule });
        }
    }
}
