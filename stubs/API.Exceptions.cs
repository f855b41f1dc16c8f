// Stand-in for the product's API model (VALNEVIK.Huxley.API.Exceptions): the exceptions this layer catches.
using System;

namespace VALNEVIK.Huxley.API.Exceptions
{
    /// <summary>A call to the product's online (M-Powered) services failed.</summary>
    public class HuxleyMPoweredServicesException : Exception
    {
        public HuxleyMPoweredServicesException(string message) : base(message)
        {
        }
    }

    public class HuxleyDataNotFoundException : Exception
    {
        public HuxleyDataNotFoundException() : base("The record was not found.")
        {
        }
    }
}
