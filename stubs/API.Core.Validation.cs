// Stand-in for the product's API model (VALNEVIK.Huxley.API.Core.Validation): validation results and rule descriptors.
using System;

namespace VALNEVIK.Huxley.API.Core.Validation
{
    public enum Severity
    {
        None,
        Information,
        Warning,
        Warn = Warning,
        Error,
        Fatal,
        FatalError,
        NormalError,
        Critical,
        Informational,
        Message = Error,
        Validation = Error,
        Blocking = Error,
        Failure = Error,

        // The import rules' severities: a rule that rejects the record is an error, one that requires a changed value a warning,
        // one that only cleanses the value information (reported; the import's validation drops only Informational results).
        Info = Information,
        Reject = Error,
        Require = Warning,
        Cleanse = Information,
        Completion = Information,
        OK = None,
        Optional = Information,
        Required = Warning,
        SkipRecord = Error,
        StopImport = Error
    }

    public interface IValidationResult
    {
        ValidationCodes Code { get; set; }
        Severity Severity { get; set; }
        object BusinessObject { get; set; }
        string PropertyName { get; set; }
        object[] Parameters { get; set; }
    }

    public interface IBusinessRuleDescriptor
    {
        Type ForType { get; }
        string PropertyName { get; }
    }
}
