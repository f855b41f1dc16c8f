/*
 * Serializable container holding a single shipping method entity, which its container service
 * reads and replaces.
 */
using System;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class ShippingMethodContainer : IShippingMethodContainer
    {
        public IShippingMethod ShippingMethod { get; set; }
    }
}
