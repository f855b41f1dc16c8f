/*
 * Two overloads save a container: the bool one returns validation results through an out
 * parameter, while the void one gives the caller nothing to check.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>
    /// A container service that also validates and saves its container.
    /// </summary>
    public interface IObjectContainerProcessService<TContainerInterface> : IObjectContainerService<TContainerInterface>
        where TContainerInterface : class, IObjectContainer
    {
        bool ProcessContainer(TContainerInterface container, out IEnumerable<IValidationResult> results);

        void ProcessContainer(TContainerInterface container);
    }
}
