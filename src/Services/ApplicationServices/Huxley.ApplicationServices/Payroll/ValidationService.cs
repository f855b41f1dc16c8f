/*
 * General entity validation service that packs each request into a ValidationContainer and runs it
 * on a new stack under a named operation. All Validate overloads and ValidateAggregate end in the
 * private Validate(container). It throws for a null container or a missing IDomainObject entity,
 * then returns the ValidationResults of the ValidationContainerReturn. The overloads vary only in
 * property names, IValidationReferenceData and the aggregate flag. GetValidationRules sends the
 * requested type through the InvokeGetValidationRules operation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.ARLive.GenericStore.Commands.Validation;
using VALNEVIK.ARLive.GenericStore.Queries.Validation;
using VALNEVIK.Huxley.API.ApplicationServices.Rules;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Pay;
using VALNEVIK.Huxley.API.Projections;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Payroll;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Entities.Rules.Employees;
using VALNEVIK.Huxley.BusinessLayer.Entities.Rules.IA;
using VALNEVIK.Huxley.BusinessLayer.Entities.Rules.IA.Conversion;
using VALNEVIK.Huxley.BusinessLayer.Entities.Rules.IA.Group;
using VALNEVIK.Huxley.BusinessLayer.Entities.Rules.IA.Trial;
using VALNEVIK.Huxley.BusinessLayer.Entities.Rules.Locations;
using VALNEVIK.Huxley.BusinessLayer.Entities.Rules.Payroll;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using VALNEVIK.Huxley.ValidationFramework;
using PayrollEntities = VALNEVIK.Huxley.BusinessLayer.Entities.Payroll;

namespace VALNEVIK.Huxley.ApplicationServices.Payroll
{
    [RegisterProfiledType(typeof(IValidationService))]
    [EndpointContract(typeof(IValidationService))]
    public class ValidationService : ApplicationServiceBase, IValidationService
    {
        /// <summary>
        /// default constructor
        /// </summary>
        /// <param name="cf"></param>
        public ValidationService(ICompanyFile cf) : base(cf)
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
            var container = new ValidationRulesContainer { ValidationRulesForType = rulesForType }; 

            return RunNewStack.Execute<IEnumerable<IBusinessRuleDescriptor>>("InvokeGetValidationRules", CompanyFile, container);
        }

        public IEnumerable<IValidationResult> Validate(object entity)
        {
            // An empty property list is passed when no property is named; the single-property
            // overload below wraps its one name in an array.
            return Validate(entity, Enumerable.Empty<string>());
        }

        public IEnumerable<IValidationResult> Validate(object entity, string propertyName)
        {
            // A null name is still wrapped, giving a one-element list that holds null.
            return Validate(entity, new[] { propertyName });
        }

        public IEnumerable<IValidationResult> Validate(object entity, IEnumerable<string> propertyNames)
        {
            // The "as" cast turns any object that is not an IDomainObject into null, so a
            // wrong-typed entity fails the entity check in the private Validate.
            var container = new ValidationContainer { Entity = entity as IDomainObject, PropertyNames = propertyNames };

            return Validate(container);
        }

        public IEnumerable<IValidationResult> ValidateAggregate(object entity, IValidationReferenceData referenceData)
        {
            // Sets ValidateAggregate to true and passes the reference data, with no property
            // names.
            var container = new ValidationContainer { Entity = entity as IDomainObject, PropertyNames = Enumerable.Empty<string>(), ValidateAggregate = true, ReferenceData = referenceData};

            return Validate(container);
        }


        public IEnumerable<IValidationResult> Validate(object entity, IValidationReferenceData referenceData)
        {
            // Like ValidateAggregate, but with the aggregate flag left at its default.
            var container = new ValidationContainer { Entity = entity as IDomainObject, PropertyNames = Enumerable.Empty<string>(), ReferenceData = referenceData };

            return Validate(container);
        }

        private IEnumerable<IValidationResult> Validate(ValidationContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException(nameof(container));
            }
            // Raised for both a null entity and a wrong-typed entity, with "entity" as the
            // message.
            if (container.Entity == null)
            {
                throw new NullReferenceException("entity");
            }

            // Only the result list is returned, and ValidationContainerReturn's constructor makes
            // it default to empty rather than null.
            return RunNewStack.Execute<ValidationContainerReturn>(
                "InvokeValidationContainerValidation",
                CompanyFile,
                container).ValidationResults;
        }
        
        #endregion

        #region Internal

        /// <summary>
        /// Result type of the validation operation; its ValidationResults starts as an empty
        /// sequence until the operation assigns it.
        /// </summary>
        public class ValidationContainerReturn
        {
            public ValidationContainerReturn()
            {
                ValidationResults = Enumerable.Empty<IValidationResult>();
            }

            public IEnumerable<IValidationResult> ValidationResults { get; set; }
        }

        #endregion
    }
}
