/*
 * Declares a container that holds one profit split, which callers may replace.
 */
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.ProfitSplit;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IProfitSplitContainer : IObjectContainer
    {
        IProfitSplit ProfitSplit { get; set; }
    }
}
