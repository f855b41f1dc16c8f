// Stand-in for the business layer's entity validation (VALNEVIK.Huxley.Services.Validation.EntityValidation): its rules are not
// rebuilt (as the validation stand-in, they find nothing wrong).
using VALNEVIK.Huxley.ValidationFramework;

namespace VALNEVIK.Huxley.Services.Validation.EntityValidation
{
    public static class AccountValidation
    {
        public static bool ValidationOpeningBalance(object businessObject, BusinessRuleArgs e)
        {
            return true;
        }
    }
}
