// Stand-in for the service host (VALNEVIK.Huxley.ServiceModel).
using System;

namespace VALNEVIK.Huxley.ServiceModel
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, AllowMultiple = true)]
    public sealed class EndpointContractAttribute : Attribute
    {
        public EndpointContractAttribute(Type contract)
        {
            Contract = contract;
        }

        public Type Contract { get; private set; }
    }
}
