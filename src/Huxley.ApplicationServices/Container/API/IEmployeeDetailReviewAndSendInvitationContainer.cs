/*
 * Extends the self-onboarding invitation data with the employee's personal, address,
 * superannuation, tax-check and payment details, so one object carries both who is invited and
 * what was reviewed. The onboarding service's ReviewAndSendInvitation calls take this type, while
 * SendInvitationV2 takes only the base type.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>An employee's details, reviewed by the employer, sent with the onboarding invitation.</summary>
    public interface IEmployeeDetailReviewAndSendInvitationContainer : IEmployeeSelfOnboardingContainer
    {
        int EmployeeId { get; set; }
        /// <summary>
        /// Nullable, so the container may hold the integer EmployeeId with no UID set.
        /// </summary>
        Guid? EmployeeUID { get; set; }
        Gender Gender { get; set; }
        DateTime? DateOfBirth { get; set; }
        string AddressLine { get; set; }
        string City { get; set; }
        string State { get; set; }
        string PostCode { get; set; }
        string Country { get; set; }
        SuperannuationType? SuperannuationType { get; set; }
        string EmployerMembershipNumber { get; set; }
        string SuperProductId { get; set; }
        string SuperProductAbn { get; set; }
        string SuperProductName { get; set; }
        string ElectronicServiceAddress { get; set; }
        string SuperBankNumber { get; set; }
        string SuperAccountNumber { get; set; }
        bool IsTfnValid { get; set; }
        PayMethod PaymentMethod { get; set; }
        /// <summary>
        /// Several pay accounts can be listed, each with its own allocation.
        /// </summary>
        IList<IEmployeeOnboardingBankAccount> BankAccounts { get; set; }
    }
}
