/*
 * Onboarding check result: whether Flare onboarding is done, when the employee was created, and
 * whether a snapshot was created.
 */
using System;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    public interface IEmployeeSelfOnboardingCheckOnboardedContainerResult
    {
        bool FlareOnboarded { get; set; }

        DateTime EmployeeCreatedOn { get; set; }

        bool SnapshotCreated { get; set; }
    }
}
