// Stand-in for the product's validation framework (VALNEVIK.Huxley.ValidationFramework): the validation result this layer builds,
// and the business rule base, its handler and arguments, on which this layer's import rules are built.
using System;
using System.Collections.Generic;
using System.Linq;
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

        public ValidationResult(ValidationCodes code) : this(code, Severity.Error)
        {
        }

        public ValidationResult(ValidationCodes code, Severity severity)
        {
            Code = code;
            Severity = severity;
        }

        /// <summary>A result with the values its message names (an unexpected error's message, code and stack).</summary>
        public ValidationResult(ValidationCodes code, Severity severity, params object[] parameters)
            : this(code, severity)
        {
            Parameters = parameters;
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
        IEnumerable<IValidationResult> ValidateRule(object businessObject);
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

        /// <summary>Describes a rule of another type's property as the rule of the given type's property (a helper object's).</summary>
        public BusinessRuleDescriptor(IBusinessRuleDescriptor descriptor, Type forType, string propertyName)
        {
            ForType = forType;
            PropertyName = propertyName;
        }

        public Type ForType { get; private set; }
        public string PropertyName { get; private set; }
    }

    /// <summary>A named value a rule reads (a maximum length, a pattern, a default), set for the rule in the business rule values.</summary>
    [Serializable]
    public struct RuleParameter
    {
        public RuleParameter(string name, string value)
            : this()
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public string Value { get; set; }
    }

    public delegate bool BusinessRuleHandler(object businessObject, BusinessRuleArgs e);

    /// <summary>When a rule runs: as a field changes, or when the object is saved.</summary>
    public enum RuleType
    {
        OnSave,
        Onchange
    }

    /// <summary>A rule on one property of an entity, with its severity, its result code and its parameters.</summary>
    public class BusinessRule : IBusinessRule
    {
        private readonly BusinessRuleHandler _handler;

        public BusinessRule()
        {
        }

        /// <summary>A rule that runs a check on an object; a failed check gives the result the check filled, of the rule's severity and property.</summary>
        public BusinessRule(BusinessRuleHandler handler, Severity severity, string propertyName, string description)
        {
            _handler = handler;
            Severity = severity;
            PropertyName = propertyName;
            Description = description;
            IsActive = true;
        }

        public BusinessRule(BusinessRuleHandler handler, Severity severity, string propertyName, string description, RuleType ruleType)
            : this(handler, severity, propertyName, description)
        {
            RuleType = ruleType;
        }

        public RuleType RuleType { get; set; }

        public string Description { get; set; }

        public IEnumerable<IValidationResult> ValidateRule(object businessObject)
        {
            return ValidateRule(businessObject, null, null);
        }

        public IEnumerable<IValidationResult> ValidateRule(object businessObject, ICompanyFile companyFile, IDataSession dataSession)
        {
            var e = new BusinessRuleArgs(this, companyFile, dataSession, null);
            e.Result.Severity = Severity;
            e.Result.PropertyName = PropertyName;
            e.Result.BusinessObject = businessObject;
            e.Result.Parameters = new object[] { Description };
            return _handler == null || _handler(businessObject, e) ? new IValidationResult[0] : e.Results.ToArray();
        }

        public virtual string Name { get { return PropertyName; } }
        public string PropertyName { get; set; }
        public Severity Severity { get; set; }
        public bool IsActive { get; set; }
        public ValidationCodes ValidationCode { get; set; }
        public List<RuleParameter> Params { get; set; }

        public IEnumerable<RuleParameter> Parameters
        {
            get { return Params ?? Enumerable.Empty<RuleParameter>(); }
        }
    }

    /// <summary>What a business rule handler is given: the rule, the company file, and the results it fills (the first is Result).</summary>
    public class BusinessRuleArgs
    {
        public BusinessRuleArgs(BusinessRule rule, ICompanyFile companyFile, IDataSession dataSession, object context)
        {
            Rule = rule;
            CompanyFile = companyFile;
            DataSession = dataSession;
            Results = new List<IValidationResult> { new ValidationResult() };
        }

        public BusinessRule Rule { get; private set; }
        public ICompanyFile CompanyFile { get; private set; }
        public IDataSession DataSession { get; private set; }
        public IList<IValidationResult> Results { get; private set; }

        public IValidationResult Result
        {
            get { return Results.FirstOrDefault(); }
        }
    }

    /// <summary>Rules the validation framework offers every entity.</summary>
    public static class CommonBusinessRules
    {
        /// <summary>The rule's property must hold text; the result takes the rule's own code.</summary>
        public static bool StringRequired(object target, BusinessRuleArgs e)
        {
            var value = target.GetType().GetInterfaces().Select(t => t.GetProperty(e.Rule.PropertyName)).FirstOrDefault(p => p != null);
            if (string.IsNullOrEmpty(value == null ? null : value.GetValue(target, null) as string))
            {
                e.Result.Code = e.Rule.ValidationCode;
                return false;
            }
            return true;
        }
    }
}
