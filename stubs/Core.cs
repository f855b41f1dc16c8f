// Stand-in for the product's text resources (VALNEVIK.Huxley.Core.Languages): the messages of the rules this layer checks.

namespace VALNEVIK.Huxley.Core.Languages
{
    public static class Rs
    {
        public const string EmployeeSelfOnboarding_UserId_Required = "The user id is required.";
        public const string EmployeeSelfOnboarding_UserToken_Required = "The user token is required.";
        public const string EmployeeSelfOnboarding_FirstName_Required = "The first name is required.";
        public const string EmployeeSelfOnboarding_LastName_Required = "The last name is required.";
        public const string EmployeeSelfOnboarding_FirstName_MaxLength = "The first name can be at most 20 characters.";
        public const string EmployeeSelfOnboarding_LastName_MaxLength = "The last name can be at most 30 characters.";
        public const string EmployeeSelfOnboarding_FirstName_FormatInvalid = "The first name can hold only letters, spaces, hyphens and apostrophes.";
        public const string EmployeeSelfOnboarding_LastName_FormatInvalid = "The last name can hold only letters, spaces, hyphens and apostrophes.";
        public const string EmployeeSelfOnboarding_Email_Required = "The email address is required.";
        public const string EmployeeSelfOnboarding_Email_FormatInvalid = "The email address is not valid.";
        public const string EmployeeSelfOnboarding_EmailAddress_MaxLength = "The email address can be at most 60 characters.";
        public const string EmployeeSelfOnboarding_MobilePhone_FormatInvalid = "The mobile phone number is not a valid Australian mobile number.";
    }
}
