/*
 * Input for validating one domain object: the entity, the property names to check, whether to
 * validate the whole aggregate, and reference data.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Projections;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IValidationContainer
    {
        IDomainObject Entity { get; set; }
        IEnumerable<string> PropertyNames { get; set; }
        bool ValidateAggregate { get; set; }
        IValidationReferenceData ReferenceData { get; set; }
    }
}
