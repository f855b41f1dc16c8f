using System;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API.Events
{
    /// <summary>
    /// A processed container that is published as a business event of the company file: its event's identifier, type and date.
    /// </summary>
    public interface IPublishableBusinessEventContainer
    {
        string EventIdentifier { get; }
        string CompanyFileEventType { get; }
        DateTime? DateOccurred { get; }
        bool? IsNew { get; }
    }
}
