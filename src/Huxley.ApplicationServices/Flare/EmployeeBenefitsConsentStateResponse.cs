/*
 * Carries an employee benefits consent result: whether benefits are enabled and whether the call
 * succeeded, both nullable.
 */
using System.Runtime.Serialization;
using VALNEVIK.Huxley.API.Entities.Flare;

namespace VALNEVIK.Huxley.ApplicationServices.Flare
{
    public class EmployeeBenefitsConsentStateResponse : IEmployeeBenefitsConsentState
    {
        [DataMember(Name = "BenefitsEnabled")]
        public bool? BenefitsEnabled { get; set; }

        [DataMember(Name = "Success")]
        public bool? Success { get; set; }
    }
}
