using System;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API.Events
{
    /// <summary>
    /// Publishes a processed container, with the company file it belongs to, to whoever listens for container changes.
    /// </summary>
    public interface IContainerEventPublisher
    {
        void Publish(IObjectContainer container, Guid companyGuid, int uiAccessFlags);
    }
}
