// Stand-in for the product's validation framework (VALNEVIK.Huxley.ValidationFramework): the validation result this layer builds.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.ValidationFramework
{
    public class ValidationResult : IValidationResult
    {
        public ValidationResult()
        {
        }

        public ValidationResult(ValidationCodes code, Severity severity)
        {
            Code = code;
            Severity = severity;
        }

        public ValidationCodes Code { get; set; }
        public Severity Severity { get; set; }
        public object BusinessObject { get; set; }
        public string PropertyName { get; set; }
        public object[] Parameters { get; set; }
    }

    /// <summary>A rule that checks one property of an object.</summary>
    public interface IBusinessRule
    {
        string PropertyName { get; }
        IEnumerable<IValidationResult> ValidateRule(object businessObject, ICompanyFile companyFile, IDataSession dataSession);
    }

    /// <summary>Describes a rule to the client: which type and property it checks.</summary>
    public class BusinessRuleDescriptor : IBusinessRuleDescriptor
    {
        public BusinessRuleDescriptor(Type forType, IBusinessRule rule)
        {
            ForType = forType;
            PropertyName = rule.PropertyName;
        }

        public Type ForType { get; private set; }
        public string PropertyName { get; private set; }
    }
}
