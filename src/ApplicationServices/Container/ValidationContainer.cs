/*
 * Serializable data holders for validation requests: ValidationContainer carries an entity, the
 * property names to check, an aggregate flag and reference data, and ValidationRulesContainer
 * names the type whose rules are wanted.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.API.Projections;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class ValidationContainer : IValidationContainer
    {
        public VALNEVIK.Huxley.API.Core.IDomainObject Entity { get; set; }

        public IEnumerable<string> PropertyNames { get; set; }

        public bool ValidateAggregate { get; set; }

        public IValidationReferenceData ReferenceData { get; set; }
    }

    [Serializable]
    public class ValidationRulesContainer : IValidationRulesContainer
    {
        public Type ValidationRulesForType { get; set; }
    }
}
