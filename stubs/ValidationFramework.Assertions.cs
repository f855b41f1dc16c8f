// Stand-in for the validation framework's strategies (VALNEVIK.Huxley.ValidationFramework.Assertions): results fail on an error, and on a warning unless warnings are ignored.
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.ValidationFramework.Assertions
{
    public interface ICheckValidationResults
    {
        bool Failed(IEnumerable<IValidationResult> results);
    }

    public static class ValidationStrategyFactory
    {
        public static ICheckValidationResults Create(bool ignoreWarnings)
        {
            return new CheckValidationResults(ignoreWarnings);
        }

        private class CheckValidationResults : ICheckValidationResults
        {
            private readonly bool _ignoreWarnings;

            public CheckValidationResults(bool ignoreWarnings)
            {
                _ignoreWarnings = ignoreWarnings;
            }

            public bool Failed(IEnumerable<IValidationResult> results)
            {
                return results.Any(r => r.Severity == Severity.Error || (!_ignoreWarnings && r.Severity == Severity.Warning));
            }
        }
    }
}
