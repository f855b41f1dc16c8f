/*
 * Declares a container for the superannuation choice form that exposes only a read-only sequence
 * of custom lists.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPrintSuperannuationChoiceFormContainer : IObjectContainer
    {
        IEnumerable<ICustomList> CustomList { get; }
    }
}
