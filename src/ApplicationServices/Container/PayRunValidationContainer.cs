/*
 * Bundles the inputs for validating part of a pay run: the domain object, the property names to
 * check, a ValidateAggregate flag and the validation reference data.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Projections;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class PayRunValidationContainer : IPayRunValidationContainer
    {
        public IDomainObject Entity { get; set; }
        public IEnumerable<string> PropertyNames { get; set; }
        public bool ValidateAggregate { get; set; }
        public IPayRunValidationReferenceData ReferenceData { get; set; }
    }
}
