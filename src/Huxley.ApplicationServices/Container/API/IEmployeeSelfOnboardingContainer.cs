/*
 * Holds the invitee's name and contacts, the inviting user's token, id and email, the benefits
 * flag, and the journey and employment classification; the review container extends it.
 */
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>A new employee to invite to onboard themselves, and who invites them.</summary>
    public interface IEmployeeSelfOnboardingContainer : IObjectContainer
    {
        string FirstName { get; set; }
        string FamilyName { get; set; }
        string EmailAddress { get; set; }
        string UserToken { get; set; }
        string UserId { get; set; }
        string UserEmail { get; set; }
        string MobilePhone { get; set; }
        bool IsBenefitEnabled { get; set; }
        string EmploymentBasis { get; set; }
        FlareOnboardingJourneyType Type { get; set; }
        FlareOnboardingJourneyCategory Category { get; set; }
        /// <summary>
        /// Nullable, unlike Type and Category, so no employment category need be chosen.
        /// </summary>
        EmploymentCategory? EmploymentCategory { get; set; }
    }
}
