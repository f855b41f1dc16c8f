/*
 * Pairs an event type with the display id its numbering uses.
 */
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ISalesSequence
    {
        IdentifierSequenceEventType Type { get; set; }
        string DisplayID { get; set; }
    }
}
