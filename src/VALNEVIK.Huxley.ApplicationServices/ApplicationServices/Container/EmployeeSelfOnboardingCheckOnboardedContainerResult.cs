/*
 * Reports an employee onboarding check: whether onboarding finished, when the employee record was
 * created, and whether a snapshot was created.
 */
using System;
using VALNEVIK.Huxley.API.ApplicationServices.Container;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    public class EmployeeSelfOnboardingCheckOnboardedContainerResult : IEmployeeSelfOnboardingCheckOnboardedContainerResult
    {
        public bool FlareOnboarded { get; set; }
        public DateTime EmployeeCreatedOn { get; set; }
        public bool SnapshotCreated { get; set; }
    }
}
