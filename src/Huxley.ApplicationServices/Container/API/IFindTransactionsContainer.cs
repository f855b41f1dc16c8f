/*
 * Marker container for finding transactions; it declares no members of its own.
 */
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IFindTransactionsContainer : IObjectContainer
    {
    }
}
