// Stand-in for the product's validation framework (VALNEVIK.Huxley.ValidationFramework): the validation result this layer builds.
using VALNEVIK.Huxley.API;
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

        public override string ToString()
        {
            return Severity + ": " + Code + (PropertyName == null ? "" : " (" + PropertyName + ")");
        }
    }
}
