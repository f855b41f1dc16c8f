/*
 * Front end for pay-run validation that packs each request into a container and runs it on a new
 * stack under a named operation. Every Validate overload and ValidateAggregate ends in the private
 * Validate(container). It rejects a null container or an entity that is not an IDomainObject, then
 * returns the ValidationResults of the PayRunValidationContainerReturn. The public overloads
 * differ only in the property names, the reference data and the aggregate flag they set.
 * GetValidationRules sends the requested type the same way under its own operation name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.ApplicationServices.Rules;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Pay;
using VALNEVIK.Huxley.API.Projections;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Payroll;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.ARLiveBridge;

namespace VALNEVIK.Huxley.ApplicationServices.Payroll
{
    [RegisterProfiledType(typeof(IPayRunValidationService))]
    [EndpointContract(typeof(IPayRunValidationService))]
    public class PayRunValidationService : ApplicationServiceBase, IPayRunValidationService
    {
        /// <summary>
        /// default constructor
        /// </summary>
        /// <param name="cf"></param>
        public PayRunValidationService(ICompanyFile cf) : base(cf)
        {
        }
        #region APIs

        /// <summary>
        /// Get Validation Rules
        /// </summary>
        /// <param name="rulesForType">type</param>
        /// <returns>validation rules</returns>
        public IEnumerable<IBusinessRuleDescriptor> GetValidationRules(Type rulesForType)
        {
            // The requested type is the only input the rules operation receives.
            var container = new PayRunValidationRulesContainer { ValidationRulesForType = rulesForType };

            return RunNewStack.Execute<IEnumerable<IBusinessRuleDescriptor>>(
                "InvokeGetValidationRulesInNewStack",
                CompanyFile,
                container);
        }

        public IEnumerable<IValidationResult> Validate(object entity)
        {
            // The single-entity overloads chain down to the property-list overload; this one
            // passes an empty list.
            return Validate(entity, Enumerable.Empty<string>());
        }

        public IEnumerable<IValidationResult> Validate(object entity, string propertyName)
        {
            return Validate(entity, new[] { propertyName });
        }

        public IEnumerable<IValidationResult> Validate(object entity, IEnumerable<string> propertyNames)
        {
            // The "as" cast turns any object that is not an IDomainObject into null, which the
            // private Validate then rejects just like a null argument.
            var container = new PayRunValidationContainer { Entity = entity as IDomainObject, PropertyNames = propertyNames };

            return Validate(container);
        }

        public IEnumerable<IValidationResult> ValidateAggregate(object entity, IPayRunValidationReferenceData referenceData)
        {
            // Same as the reference-data overload below, except that ValidateAggregate is set to
            // true.
            var container = new PayRunValidationContainer
            {
                Entity = entity as IDomainObject,
                PropertyNames = Enumerable.Empty<string>(),
                ValidateAggregate = true,
                ReferenceData = referenceData
            };

            return Validate(container);
        }

        public IEnumerable<IValidationResult> Validate(object entity, IPayRunValidationReferenceData referenceData)
        {
            var container = new PayRunValidationContainer
            {
                Entity = entity as IDomainObject,
                PropertyNames = Enumerable.Empty<string>(),
                ReferenceData = referenceData
            };

            return Validate(container);
        }

        private IEnumerable<IValidationResult> Validate(PayRunValidationContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }

            // Raised for both a null entity and an entity of the wrong type, because the cast
            // happens before this check.
            if (container.Entity == null)
            {
                throw new NullReferenceException("entity");
            }

            // The container type decides which payload the named operation receives, and only the
            // result list is handed back to the caller.
            return RunNewStack.Execute<PayRunValidationContainerReturn>(
                "InvokePayRunValidationContainerValidation",
                CompanyFile,
                container).ValidationResults;
        }
        #endregion

        #region Internal
        /// <summary>
        /// The constructor sets ValidationResults to an empty sequence, so a returned object whose
        /// list was never assigned gives callers an empty result instead of null.
        /// </summary>
        public class PayRunValidationContainerReturn
        {
            public PayRunValidationContainerReturn()
            {
                ValidationResults = Enumerable.Empty<IValidationResult>();
            }

            public IEnumerable<IValidationResult> ValidationResults { get; set; }
        }

        #endregion
    }
}
