/*
 * Holds the three values that ICreateCopyContainer.Add takes: a template aggregate root, a
 * create-from-template action and a periodic schedule, all settable.
 */
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ICreateCopyContainerItem
    {
        IAggregateRoot Template { get; set; }
        ICreateFromTemplateAction CreateFromTemplateAction { get; set; }
        IPeriodicSchedule PeriodicSchedule { get; set; }
    }
}
