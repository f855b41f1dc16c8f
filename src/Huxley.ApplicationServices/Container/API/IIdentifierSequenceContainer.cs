/*
 * Holds identifier sequences; a plain holder outside the IObjectContainer family.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IIdentifierSequenceContainer
    {
        IEnumerable<IIdentifierSequence> IdentifierSequences { get; set; }
    }
}
