/*
 * Each call takes a container sized to its need: invitations take the invitee data, per-employee
 * lookups of onboarding state, snapshot, super form and invite take an employee id with user token
 * and id, cancellation takes the invite's profile and instance ids, benefits take only the user,
 * and the Fair Work statement calls share one settings container. The service is also an
 * IValidator.
 */
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>Employee self-onboarding through the online onboarding service: invitations, their status, and the forms employees fill in.</summary>
    public interface IEmployeeSelfOnboardingContainerService : IService, IValidator
    {
        /// <summary>
        /// Takes the reviewed employee details; the V2 call below takes the same container and
        /// returns the same result type.
        /// </summary>
        IEmployeeFlareOnboardingContainerResult ReviewAndSendInvitation(IEmployeeDetailReviewAndSendInvitationContainer container);
        IEmployeeSelfOnboardingCheckOnboardedContainerResult CheckOnboarded(IEmployeeSelfOnboardedContainer container);
        IEmployeeSelfOnboardingSnapshotPdfContainerResult RetrieveEmployeeSnapshotPdf(IEmployeeSelfOnboardedContainer container);
        IEmployeeSelfOnboardingSuperFormPdfContainerResult RetrieveEmployeeSuperFormPdf(IEmployeeSelfOnboardedContainer container);
        IOnboardingInviteStatusContainerResult RetrieveOnboardingInviteStatus(IEmployeeSelfOnboardedContainer container);
        IOnboardingEmployeeInviteContainerResult RetrieveOnboardingInvite(IEmployeeSelfOnboardedContainer container);
        IEmployeeSelfOnboardingCancelInviteResult CancelInvite(IEmployeeSelfOnboardedInviteContainer container);
        IOnboardingBenefitsStatusResult RetrieveBenefitsSignedUpStatus(IEmployeeBenefitContainer container);
        IFairWorkInformationStatementSettingResult RetrieveFairWorkInformationStatementSetting(IFairWorkInfoStatementSettingContainer container);
        /// <summary>
        /// Uses the same container and result type as the retrieve call above, so a fetched setting
        /// can be changed and sent back.
        /// </summary>
        IFairWorkInformationStatementSettingResult SaveFairWorkInformationStatementSetting(IFairWorkInfoStatementSettingContainer container);
        ICheckPartnerResult CheckPartner(IFairWorkInfoStatementSettingContainer container);
        /// <summary>
        /// Takes only the base invitation data; a review container can also be passed, since it
        /// extends that type.
        /// </summary>
        IEmployeeFlareOnboardingContainerResult SendInvitationV2(IEmployeeSelfOnboardingContainer container);
        IEmployeeFlareOnboardingContainerResult ReviewAndSendInvitationV2(IEmployeeDetailReviewAndSendInvitationContainer container);
    }
}
