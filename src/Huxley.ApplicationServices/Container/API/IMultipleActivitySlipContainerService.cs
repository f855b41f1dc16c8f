/*
 * Adds a composite object lookup narrowed to a card id and a from and to date.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IMultipleActivitySlipContainerService : IObjectContainerBusinessService<IMultipleActivitySlipContainer>
    {
        ICompositeObject<IMultipleActivitySlipContainer> GetCompositeOject(IEnumerable<IObjectSetVersion> objectSetVersions, int cardId, DateTime dateFrom, DateTime dateTo);
    }
}
