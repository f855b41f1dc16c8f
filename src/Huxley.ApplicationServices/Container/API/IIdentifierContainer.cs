/*
 * Get-only tag list: it cannot be replaced, though IList lets callers change its entries.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IIdentifierContainer : IObjectContainer
    {
        IList<ITag> IdentifierList { get; }
    }
}
