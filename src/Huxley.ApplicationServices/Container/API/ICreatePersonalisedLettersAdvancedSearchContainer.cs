/*
 * Exposes four read-only sequences of custom lists, one each for employees, customers, suppliers
 * and personal cards; none can be replaced through this interface.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ICreatePersonalisedLettersAdvancedSearchContainer : IObjectContainer
    {
        IEnumerable<ICustomList> EmployeeCustomLists { get; }
        IEnumerable<ICustomList> CustomerCustomLists { get; }
        IEnumerable<ICustomList> SupplierCustomLists { get; }
        IEnumerable<ICustomList> PersonalCustomLists { get; }
    }
}
