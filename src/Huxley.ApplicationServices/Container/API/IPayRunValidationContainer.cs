/*
 * Declares a request to validate one domain object, optionally limited to named properties, with a
 * flag for validating the whole aggregate and pay run reference data.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Projections;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPayRunValidationContainer
    {
        IDomainObject Entity { get; set; }
        IEnumerable<string> PropertyNames { get; set; }
        bool ValidateAggregate { get; set; }
        IPayRunValidationReferenceData ReferenceData { get; set; }
    }
}
