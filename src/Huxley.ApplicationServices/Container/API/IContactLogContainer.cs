/*
 * Holds one contact log, readable and replaceable through a settable property.
 */
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IContactLogContainer : IObjectContainer
    {
        IContactLog ContactLog { get; set; }
    }
}
