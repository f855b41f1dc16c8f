/*
 * A read-only service that builds the register list for a date window and optional item, with no
 * process calls.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IItemRegisterContainerService : IObjectContainerService<IItemRegisterContainer>
    {
        ICompositeObject<IItemRegisterContainer> GetItemRegisterList(IEnumerable<IObjectSetVersion> objectSetVersions, DateTime currentDate, DateTime fromDate, DateTime toDate, int? itemId);
    }
}
