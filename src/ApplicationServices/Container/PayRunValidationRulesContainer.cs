/*
 * Wraps a single Type value so it can be passed as an IPayRunValidationRulesContainer and
 * serialized.
 */
using System;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class PayRunValidationRulesContainer : IPayRunValidationRulesContainer
    {
        public Type ValidationRulesForType { get; set; }
    }
}
