/*
 * Holds whether sales use separate numbering, and the display id sequence for each event type.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ISalesNumberingContainer : IObjectContainer
    {
        bool UseSeparateNumbering { get; set; }
        IEnumerable<ISalesSequence> Sequences { get; set; }
    }
}
