/*
 * Holds two settable sequences, one of custom list values and one of custom lists.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ICustomListsValueContainer : IObjectContainer
    {
        IEnumerable<ICustomListValue> CustomListValue { get; set; }
        IEnumerable<ICustomList> CustomList { get; set; }
    }
}
