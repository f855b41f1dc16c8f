// Stand-in for the validation framework's strategies (VALNEVIK.Huxley.ValidationFramework.Assertions).

namespace VALNEVIK.Huxley.ValidationFramework.Assertions
{
    public interface ICheckValidationResults
    {
    }

    public static class ValidationStrategyFactory
    {
        public static ICheckValidationResults Create(bool ignoreWarnings)
        {
            return new CheckValidationResults();
        }

        private class CheckValidationResults : ICheckValidationResults
        {
        }
    }
}
