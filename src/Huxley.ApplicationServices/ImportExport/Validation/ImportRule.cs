namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Xml.Serialization;

    using VALNEVIK.Huxley.API;
    using VALNEVIK.Huxley.API.Core;
    using VALNEVIK.Huxley.API.Core.Validation;
    using VALNEVIK.Huxley.ValidationFramework;
    using VALNEVIK.Huxley.Services.API.Validation;
    using VALNEVIK.Huxley.ValidationFramework.Extensions;

    /// <summary>
    /// Defines a rule for use with importing and action responsible for importing or removing the value.
    /// </summary>
    public class ImportRule : BusinessRule
    {
        #region Properties
       
        /// <summary>
        /// Delegates are excluded from XML serialization. The setters are private, so a handler can
        /// only come from a constructor.
        /// </summary>
        [XmlIgnore]
        public ImportRuleHandler ImportRuleHandler { get; private set; }

        [XmlIgnore]
        public BusinessRuleHandler BusinessRuleHandler { get; private set; }

        public ImportAction Action { get; private set; }

        /// <summary>
        /// The name of a unique message resource that describes this rule.
        /// </summary>
        public ValidationCodes RuleKeyName { get; private set; }

        /// <summary>
        /// Whether to use the severity defined by the rule handler rather than the severity on the ImportRule
        /// </summary>
        public bool UseSeverityFromRuleHandler { get; private set; }

        /// <summary>
        /// Gets the name string uniquely identifying the rule.
        /// </summary>
        [ReadOnly(true)]
        public override string Name
        {
            // The name is built from the property and the handler's method name, for example
            // "Code_StringMaxLength". It falls back to _name when there is no property name.
            get
            {
                if (ImportRuleHandler != null && !string.IsNullOrEmpty(PropertyName))
                {
                    return PropertyName + "_" + ImportRuleHandler.Method.Name;
                }

                if (BusinessRuleHandler != null && !string.IsNullOrEmpty(PropertyName))
                {
                    return PropertyName + "_" + BusinessRuleHandler.Method.Name;
                }

                return _name;
            }
        }

        private readonly string _name;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportRule"/> class.
        /// </summary>
        public ImportRule()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportRule" /> class.
        /// </summary>
        /// <param name="ruleHandler">The rule handler.</param>
        /// <param name="severity">The severity.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="action">The import/export action to take.</param>
        public ImportRule(ImportRuleHandler ruleHandler, Severity severity, string propertyName, ImportAction action)
            : this(ruleHandler, severity, propertyName, action, 0)
        { 
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportRule" /> class.
        /// </summary>
        /// <param name="ruleHandler">The rule handler.</param>
        /// <param name="severity">The severity.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="action">The import/export action to take.</param>
        /// <param name="validationCode">If specified, sets the code for returned results in resource form.</param>
        public ImportRule(ImportRuleHandler ruleHandler, Severity severity, string propertyName, ImportAction action, ValidationCodes validationCode)
            : this(ruleHandler, severity, propertyName, action, validationCode, false)
        { 
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ImportRule" /> class.
        /// </summary>
        /// <param name="ruleHandler">The rule handler.</param>
        /// <param name="severity">The severity.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="action">The import/export action to take.</param>
        /// <param name="validationCode">If specified, sets the code for returned results in resource form.</param>
        /// <param name="useHandlerSeverity">Whether to use the severity defined by the rule handler rather than the severity on the ImportRule</param>
        public ImportRule(ImportRuleHandler ruleHandler, Severity severity, string propertyName, ImportAction action, ValidationCodes validationCode, bool useHandlerSeverity)
        {
            // _name is fixed here and stays null when no handler is given.
            if (ruleHandler != null)
            {
                _name = propertyName + "_" + ruleHandler.Method.Name;
            }

            // Each rule gets its own parameter list. Rules are active by default.
            Params = new List<RuleParameter>();
            ImportRuleHandler = ruleHandler;
            Severity = severity;
            PropertyName = propertyName;
            Action = action;
            IsActive = true;
            ValidationCode = validationCode;
            UseSeverityFromRuleHandler = useHandlerSeverity;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportRule"/> class.
        /// </summary>
        /// <param name="ruleHandler">The rule handler.</param>
        /// <param name="severity">The severity.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="action">The action to take.</param>
        public ImportRule(BusinessRuleHandler ruleHandler, Severity severity, string propertyName, ImportAction action)
            : this(ruleHandler, severity, propertyName, action, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ImportRule" /> class.
        /// </summary>
        /// <param name="ruleHandler">The rule handler.</param>
        /// <param name="severity">The severity.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="action">The action to take.</param>
        /// <param name="validationCode">If specified, sets the code for returned results in resource form.</param>
        public ImportRule(BusinessRuleHandler ruleHandler, Severity severity, string propertyName, ImportAction action, ValidationCodes validationCode)
            : this(ruleHandler, severity, propertyName, action, validationCode, false)
        { 
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="ImportRule" /> class.
        /// </summary>
        /// <param name="ruleHandler">The rule handler.</param>
        /// <param name="severity">The severity.</param>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="action">The action to take.</param>
        /// <param name="validationCode">If specified, sets the code for returned results in resource form.</param>
        /// <param name="useHandlerSeverity">Whether to use the severity defined by the rule handler rather than the severity on the ImportRule</param>
        public ImportRule(BusinessRuleHandler ruleHandler, Severity severity, string propertyName, ImportAction action, ValidationCodes validationCode, bool useHandlerSeverity)
        {
            if (ruleHandler != null)
            {
                _name = propertyName + "_" + ruleHandler.Method.Name;
            }

            Params = new List<RuleParameter>();
            BusinessRuleHandler = ruleHandler;
            Severity = severity;
            PropertyName = propertyName;
            Action = action;
            IsActive = true;
            ValidationCode = validationCode;
            UseSeverityFromRuleHandler = useHandlerSeverity;
        }

        /// <summary>
        /// Determines whether [is rule valid].
        /// </summary>
        /// <returns>
        /// 	<c>true</c> if [is rule valid]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsRuleValid()
        {
            // A rule needs a non-blank name, a property name, and at least one handler.
            if ((Name.Trim().Length > 0) &&
                (PropertyName.Trim().Length > 0))
            {
                // The handler must be set.
                if (ImportRuleHandler != null || BusinessRuleHandler != null)
                {
                    return true;
                }
            }

            return false;
        }

        #region ValidateRule

        /// <summary>
        /// Validates the rule. i.e. adds new broken rules to the Business Object.
        /// </summary>
        /// <param name="value">The value to validate.</param>
        /// <param name="existingEntity">The existing Entity that is being wrapped</param>
        /// <param name="companyFile">The relevant Company File.</param>
        /// <param name="header">Whether the rule is part of a header section or not</param>
        /// <param name="recordIndex">The record count for the current file. If the current line/record is the header then return 0</param>
        /// <returns></returns>
        public IEnumerable<IValidationResult> ValidateRule(ref string value, IDomainObject existingEntity, ICompanyFile companyFile, bool header, int recordIndex)
        {
            if (!IsRuleValid())
            {
                throw new HuxleyApplicationException(ExceptionCodes.RuleNotValid, "Invalid Import Rule: " + _name, Array.Empty<object>());
            }

            // Captured before the handler can rewrite value, so results cite the value as
            // imported.
            var origvalue = value;
            
            var args = new ImportRuleArgs(this, companyFile, existingEntity)
            {
                IsHeader = header,
                RecordIndex = recordIndex
            };

            // Seeds the severity before the handler runs, so a handler that keeps or changes it
            // has a starting value. This matters when UseSeverityFromRuleHandler is true.
            args.Result.Severity = Severity;

            // This overload runs only the import handler. The business handler is run by the
            // object overloads below.
            ImportRuleHandler.Invoke(ref value, args);

            foreach (var r in args.Results)
            {
                // Parameters already set by a handler, such as the truncation length, are kept.
                if (r.Parameters == null) r.Parameters = new object[] {origvalue};
                r.BusinessObject = existingEntity;

                if (string.IsNullOrEmpty(r.PropertyName))
                {
                    r.PropertyName = PropertyName;
                }

                // Unless the handler's severity is wanted, the rule's own severity overrides it.
                if (UseSeverityFromRuleHandler == false)
                {
                    r.Severity = Severity;
                }

                // The rule's code replaces only non-zero result codes, so a result left at 0 keeps
                // 0.
                if (r.Code != 0 && ValidationCode != 0)
                {
                    r.Code = ValidationCode;
                }
            }

            // The seeded result is included even when the handler returned true, so callers must
            // check each code.
            return args.Results;
        }

        public IEnumerable<IValidationResult> ValidateRule(object businessObject)
        {
            // Runs with no company file and no data session.
            return ValidateRule(businessObject, null, null);
        }

        public IEnumerable<IValidationResult> ValidateRule(object businessObject, ICompanyFile companyFile, IDataSession dataSession)
        {
            if (!IsRuleValid())
            {
                throw new HuxleyApplicationException(ExceptionCodes.RuleNotValid, "Invalid Business Rule: " + _name, Array.Empty<object>());
            }

            var args = new BusinessRuleArgs(this, companyFile, dataSession, null);
         
            BusinessRuleHandler.Invoke(businessObject, args);

            foreach (var r in args.Results)
            {
                // Results the handler already tied to an object keep their property name and
                // severity unchanged.
                if (r.BusinessObject == null)
                {
                    r.BusinessObject = businessObject;
                    r.PropertyName = PropertyName;
                    
                    if (UseSeverityFromRuleHandler == false)
                    {
                        r.Severity = Severity;
                    }
                }
            }

            return args.Results;
        }

        #endregion
    }
}
