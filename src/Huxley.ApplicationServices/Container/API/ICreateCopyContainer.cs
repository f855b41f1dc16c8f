/*
 * Holds a settable list of copy items, and an Add method that takes a template, its
 * create-from-template action and its periodic schedule.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ICreateCopyContainer : IObjectContainer
    {
        List<ICreateCopyContainerItem> CreateCopyItems { get; set; }
        
        void Add(IAggregateRoot template, ICreateFromTemplateAction createFromTemplateAction, IPeriodicSchedule periodicSchedule);
    }
}
