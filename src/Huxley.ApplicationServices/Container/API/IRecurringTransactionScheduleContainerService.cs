/*
 * Declares the service that loads an existing schedule container by id or a new one, with the
 * container type choosing the kind of transaction.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IRecurringTransactionScheduleContainerService : IObjectContainerBusinessService<IRecurringTransactionScheduleContainerBase>
    {
        ICompositeObject<IRecurringTransactionScheduleContainerBase> GetCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id, RecurringTransactionContainerType containerType);
        /// <summary>
        /// Takes no id and builds a fresh container of the given type.
        /// </summary>
        ICompositeObject<IRecurringTransactionScheduleContainerBase> GetCompositeObjectNewContainer(IEnumerable<IObjectSetVersion> objectSetVersions, RecurringTransactionContainerType containerType);
    }
}
