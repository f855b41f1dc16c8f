/*
 * Serializable data holder that carries a template aggregate root, the create-from-template action
 * to apply to it, and a periodic schedule; it has no behaviour of its own.
 */
using System;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    class CreateCopyContainerItem : ICreateCopyContainerItem
    {
        public IAggregateRoot Template { get; set; }

        public ICreateFromTemplateAction CreateFromTemplateAction { get; set; }

        public IPeriodicSchedule PeriodicSchedule { get; set; }
    }
}
