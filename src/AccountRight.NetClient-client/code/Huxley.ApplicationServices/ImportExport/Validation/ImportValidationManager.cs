using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Diagnostics;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.Services.API.Configuration;
using VALNEVIK.Huxley.ValidationFramework;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation
{
    /// <summary>
    /// Holds the rules for one entity type and runs them. Business rules validate the whole object,
    /// and import rules validate one raw field value. A rule appears in BusinessRules or
    /// ImportRules according to which of its handlers is non-null.
    /// </summary>
    public class ImportValidationManager<T> where T : IDomainObject
    {
        ICompanyFile _companyFile;
        IList<ImportRule> _ruleList;

        public IEnumerable<ImportRule> Rules
        {
            // Evaluated lazily on every access, so IsActive changes made after a rule is added,
            // such as by the BRV policy, are picked up.
            get { return _ruleList.Where(r => r.IsActive); }
        }

        public IEnumerable<ImportRule> BusinessRules
        {
            get { return _ruleList.Where(r => r.IsActive && r.BusinessRuleHandler != null); }
        }

        public IEnumerable<ImportRule> ImportRules
        {
            get { return _ruleList.Where(r => r.IsActive && r.ImportRuleHandler != null); }
        }

        protected ISAPIBRVPolicy BrvPolicy { get; private set; }

        /// <summary>
        /// A null company file is allowed. BrvPolicy then stays null, and rules keep the settings
        /// given when they were built.
        /// </summary>
        public ImportValidationManager(ICompanyFile companyFile)
        {
            _companyFile = companyFile;
            _ruleList = new List<ImportRule>();

            if (companyFile != null)
            {
                // The direct cast throws InvalidCastException if the company file's policy is not
                // an ISAPIBRVPolicy.
                BrvPolicy = (ISAPIBRVPolicy)companyFile.BRVPolicy;
            }
        }

        /// <summary>
        /// Add multiple import rule
        /// </summary>
        public void AddImportRules(IEnumerable<ImportRule> rules)
        {
            foreach(var r in rules)
            {
                AddImportRule(r);
            }
        }

        /// <summary>
        /// Clear all import rules
        /// </summary>
        public void ClearImportRules()
        {
            _ruleList.Clear();
        }

        /// <summary>
        /// Add a rule object to validation manager, copy any params
        /// defined in the brv file for the rule by name to the rule object
        /// </summary>
        public void AddImportRule(ImportRule newRule)
        {
            // There is no duplicate check. Adding the same rule twice runs it twice and, when a
            // policy is set, appends its BRV parameters twice.
            _ruleList.Add(newRule);

            // Refresh rule if params change
            UpdateRuleWithParams(newRule);
        }

        /// <summary>
        /// Add an import rule handler to the manager, this will copy
        /// any params defined in the brv file for the rule by name to the
        /// rule object
        /// </summary>
        public void AddImportRule(ImportRuleHandler ruleHandler, Severity severity, string propertyName)
        {
            // The shorter overloads fill in General as the action, 0 as the validation code and
            // false for useHandlerSeverity.
            AddImportRule(ruleHandler, severity, propertyName, ImportAction.General);
        }

        /// <summary>
        /// Add an import rule handler and associated validation code to the manager,
        /// this will copy any params defined in the brv file for the rule by name to
        /// the rule object
        /// </summary>
        public void AddImportRule(ImportRuleHandler ruleHandler, Severity severity, string propertyName, ValidationCodes validationCode)
        {
            AddImportRule(ruleHandler, severity, propertyName, ImportAction.General, validationCode);
        }

        /// <summary>
        /// Add an import rule handler, this will copy any params defined in the brv
        /// file for the rule by name while instructing the rule to disregard its defined
        /// severity level in favour of the validation results severity level
        /// </summary>
        public void AddImportRule(ImportRuleHandler ruleHandler, Severity severity, string propertyName, bool useHandlerSeverity)
        {
            AddImportRule(ruleHandler, severity, propertyName, ImportAction.General, 0, useHandlerSeverity);
        }

        /// <summary>
        /// Add an import rule handler to the manager taking an import action as an additional
        /// delimiter, this allows the rule to apply to conditional modes (i.e. import validation
        /// rules only rather than shared validation rules) - this will copy any params defined
        /// in the brv file for the rule by name to the rule object
        /// </summary>
        public void AddImportRule(ImportRuleHandler ruleHandler, Severity severity, string propertyName, ImportAction action)
        {
            AddImportRule(ruleHandler, severity, propertyName, action, 0);
        }

        /// <summary>
        /// Add an import rule handler to the manager taking an import action as an additional
        /// delimiter, and instructing the rule to disregard the rule's defined severity level
        /// in favour of the validation results severity level - this allows us to inherit rules
        /// from share business rules but applies to import actions and applies a custom severity
        /// level
        /// </summary>
        public void AddImportRule(ImportRuleHandler ruleHandler, Severity severity, string propertyName, ImportAction action, bool useHandlerSeverity)
        {
            AddImportRule(ruleHandler, severity, propertyName, action, 0, useHandlerSeverity);
        }

        /// <summary>
        /// Add an import rule handler to the manager taking an import action as an additional
        /// delimiter, this allows the rule to apply to conditional modes (i.e. import validation
        /// rules only rather than shared validation rules) - this will copy any params defined
        /// in the brv file for the rule by name to the rule object - this override will also take
        /// an additional parameter for defining the validation result code
        /// </summary>
        public void AddImportRule(ImportRuleHandler ruleHandler, Severity severity, string propertyName, ImportAction action, ValidationCodes validationCode)
        {
            AddImportRule(ruleHandler, severity, propertyName, action, validationCode, false);
        }

        /// <summary>
        /// Add an import rule handler to the manager taking an import action as an additional
        /// delimiter, as well as the ability to inherit severity from the validation results severity
        /// level - this allows the rule to apply to conditional modes (i.e. import validation
        /// rules only rather than shared validation rules) - this will copy any params defined
        /// in the brv file for the rule by name to the rule object while this override allows the
        /// rule to disregard the rule's defined severity level in favour of the validation results
        /// severity level
        /// </summary>
        public void AddImportRule(ImportRuleHandler ruleHandler, Severity severity, string propertyName, ImportAction action, ValidationCodes validationCode, bool useHandlerSeverity)
        {
            var r = new ImportRule(ruleHandler, severity, propertyName, action, validationCode, useHandlerSeverity);
            AddImportRule(r);
        }

        /// <summary>
        /// Add a business rule handler to the manager, this will copy
        /// any params defined in the brv file for the rule by name to the
        /// rule object
        /// </summary>
        public void AddImportRule(BusinessRuleHandler ruleHandler, Severity severity, string propertyName)
        {
            AddImportRule(ruleHandler, severity, propertyName, ImportAction.General);
        }

        /// <summary>
        /// Add a business rule handler to the manager, this will copy
        /// any params defined in the brv file for the rule by name to the
        /// rule object while also passing through a preset validation code
        /// </summary>
        public void AddImportRule(BusinessRuleHandler ruleHandler, Severity severity, string propertyName, ValidationCodes validationCode)
        {
            AddImportRule(ruleHandler, severity, propertyName, ImportAction.General, validationCode);
        }

        /// <summary>
        /// Add a business rule handler to the manager, this will copy any params defined
        /// in the brv file for the rule by name while instructing the rule to disregard its
        /// defined severity level in favour of the validation results severity level
        /// </summary>
        public void AddImportRule(BusinessRuleHandler ruleHandler, Severity severity, string propertyName, bool useHandlerSeverity)
        {
            AddImportRule(ruleHandler, severity, propertyName, ImportAction.General, 0, useHandlerSeverity);
        }

        /// <summary>
        /// Add a business rule handler to the manager taking an import action as an additional
        /// delimiter, this allows the rule to apply to conditional modes (i.e. import validation
        /// rules only rather than shared validation rules) - this will copy any params defined
        /// in the brv file for the rule by name to the rule object
        /// </summary>
        public void AddImportRule(BusinessRuleHandler ruleHandler, Severity severity, string propertyName, ImportAction action)
        {
            AddImportRule(ruleHandler, severity, propertyName, action, 0);
        }

        /// <summary>
        /// Add a business rule handler to the manager taking an import action as an additional
        /// delimiter, this allows the rule to apply to conditional modes (i.e. import validation
        /// rules only rather than shared validation rules) - this will copy any params defined
        /// in the brv file for the rule by name to the rule object while also setting the ability
        /// to disregard the rule's defined severity level in favour of the validation results
        /// severity level - this allows us to inherit rules from share business rules but applies
        /// to import actions and applies a custom severity level
        /// </summary>
        public void AddImportRule(BusinessRuleHandler ruleHandler, Severity severity, string propertyName, ImportAction action, bool useHandlerSeverity)
        {
            AddImportRule(ruleHandler, severity, propertyName, action, 0, useHandlerSeverity);
        }

        /// <summary>
        /// Add a business rule handler to the manager taking an import action as an additional
        /// delimiter, this allows the rule to apply to conditional modes (i.e. import validation
        /// rules only rather than shared validation rules) - this will copy any params defined
        /// in the brv file for the rule by name to the rule object and also passes through a
        /// predefined validation code
        /// </summary>
        public void AddImportRule(BusinessRuleHandler ruleHandler, Severity severity, string propertyName, ImportAction action, ValidationCodes validationCode)
        {
            AddImportRule(ruleHandler, severity, propertyName, action, validationCode, false);
        }

        /// <summary>
        /// Add a business rule handler to the manager taking an import action as an additional
        /// delimiter, this allows the rule to apply to conditional modes (i.e. import validation
        /// rules only rather than shared validation rules) - this will copy any params defined
        /// in the brv file for the rule by name to the rule object and also passes through a
        /// predefined validation code while also setting the ability to disregard the rule's
        /// defined severity level in favour of the validation results severity level - this allows
        /// us to inherit rules from share business rules but applies to import actions and applies
        /// a custom severity level
        /// </summary>
        public void AddImportRule(BusinessRuleHandler ruleHandler, Severity severity, string propertyName, ImportAction action, ValidationCodes validationCode, bool useHandlerSeverity)
        {
            var r = new ImportRule(ruleHandler, severity, propertyName, action, validationCode, useHandlerSeverity);
            AddImportRule(r);
        }

        /// <summary>
        /// Validate the entity against all import rules
        /// </summary>
        public IEnumerable<IValidationResult> Validate(ImportAction action, T businessObject)
        {
            return Validate(action, businessObject, string.Empty);
        }

        /// <summary>
        /// Validate the entity against all import rules related to
        /// the provided property name
        /// </summary>
        public IEnumerable<IValidationResult> Validate(ImportAction action, T businessObject, string propertyName)
        {
            if (businessObject == null)
            {
                // A null object is rejected up front rather than being handed to each rule.
                throw new HuxleyApplicationException(ExceptionCodes.ImportGeneralRuleCalledWithNullBusinessObject);
            }

            // An empty property name selects every business rule that matches the action, not
            // none.
            IEnumerable<ImportRule> rules = GetBusinessRules(action, propertyName);

            var results = new List<IValidationResult>();

            foreach (ImportRule r in rules)
            {
                // Results with no code or with informational severity are dropped, so callers only
                // see warnings and errors.
                IEnumerable<IValidationResult> vr = r.ValidateRule(businessObject, _companyFile, null).Where(p => p.Code != ValidationCodes.None && p.Severity != Severity.Informational);
                results.AddRange(vr);
            }

            return results;
        }

        /// <summary>
        /// Validate the entity value against all import rules associate to a specified
        /// file field name
        /// </summary>
        public IEnumerable<IValidationResult> Validate(ImportAction action, ref string value, string propertyName, IDomainObject existingEntity, bool header, int recordIndex)
        {
            // Rules run in the order they were added and share the same ref value. A rule that
            // rewrites the value passes the rewritten text on to the next rule and back to the
            // caller.
            IEnumerable<ImportRule> rules = GetImportRules(action, propertyName);

            var results = new List<IValidationResult>();

            foreach (ImportRule r in rules)
            {
                IEnumerable<IValidationResult> vr = r.ValidateRule(ref value, existingEntity, _companyFile, header, recordIndex).Where(p => p.Code != ValidationCodes.None && p.Severity != Severity.Informational);
                results.AddRange(vr);
            }

            return results;
        }

        protected IEnumerable<ImportRule> GetBusinessRules(ImportAction action, string property)
        {
            IEnumerable<ImportRule> rules = null;

            // Insert runs General and Insert rules, and Update runs General and Update rules. Any
            // other action, including General itself, runs General rules only.
            switch (action)
            {
                case ImportAction.Insert:
                    rules = BusinessRules.Where(r => r.Action != ImportAction.Update);
                    break;
                case ImportAction.Update:
                    rules = BusinessRules.Where(r => r.Action != ImportAction.Insert);
                    break;
                default:
                    rules = BusinessRules.Where(r => r.Action == ImportAction.General);
                    break;
            }

            if (!string.IsNullOrEmpty(property))
            {
                // This is an exact, case-sensitive match on the rule's PropertyName.
                rules = rules.Where(r => r.PropertyName == property);
            }

            // Returned as a deferred query, so the filters are applied only when the caller
            // enumerates it.
            return rules;
        }

        /// <summary>
        /// Same action and property filtering as GetBusinessRules, applied to rules that have an
        /// import handler.
        /// </summary>
        protected IEnumerable<ImportRule> GetImportRules(ImportAction action, string property)
        {
            IEnumerable<ImportRule> rules = null;

            switch (action)
            {
                case ImportAction.Insert:
                    rules = ImportRules.Where(r => r.Action != ImportAction.Update);
                    break;
                case ImportAction.Update:
                    rules = ImportRules.Where(r => r.Action != ImportAction.Insert);
                    break;
                default:
                    rules = ImportRules.Where(r => r.Action == ImportAction.General);
                    break;
            }

            if (!string.IsNullOrEmpty(property))
            {
                rules = rules.Where(r => r.PropertyName == property);
            }

            return rules;
        }

        /// <summary>
        /// Refresh a rule that has associated params with the parameters from
        /// BRV file as the BRV file may have overriden the base values in the
        /// software specific BRV and thus supercedes the defaults provided in the
        /// rule constructor
        /// </summary>
        protected void UpdateRuleWithParams(ImportRule rule)
        {
            // Update any params if the business rules policy is set - this
            // method may be called before the company file has been bound and thus
            // the policy has not yet been resolved, policy will be resolved after binding
            // and after import function has been called so all rules needed in the import
            // function (ie: InitialiseValidationRules() method) will have associated params
            // set
            if (BrvPolicy != null)
            {
                // The lookup key is the rule name plus the simple name of the entity type, such as
                // "ISaleEvent" for ImportValidationManager<ISaleEvent>. The result is used without
                // a null check.
                RuleInfo ri = BrvPolicy.GetRuleInfo(rule.Name, typeof(T).Name);
                // The policy can switch a rule off. Inactive rules stay in the list but are
                // skipped by every rule query.
                rule.IsActive = ri.IsActive;
                if (ri.Parameters != null)
                {
                    // BRV parameters are appended after any parameters the rule already holds
                    // rather than replacing them.
                    rule.Params.AddRange(ri.Parameters);
                }
            }
        }
    }
}
