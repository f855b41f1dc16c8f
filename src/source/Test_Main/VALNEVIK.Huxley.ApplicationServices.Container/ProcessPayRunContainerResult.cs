/*
 * Serialisable result type for a pay run process, with no members of its own.
 */
using System;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class ProcessPayRunContainerResult : IProcessPayRunContainerResult
    {
    }
}
