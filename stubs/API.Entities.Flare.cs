// Stand-in for the product's API model (VALNEVIK.Huxley.API.Entities.Flare): what the online employee benefits (Flare) service answers.
using System.Collections.Generic;

namespace VALNEVIK.Huxley.API.Entities.Flare
{
    public interface IEmployeeBenefitsConsentState
    {
        bool? BenefitsEnabled { get; }
        bool? Success { get; }
    }

    public interface IEmployeeBenefitsUrl
    {
        string BenefitsUrl { get; }
        bool? Success { get; }
    }

    public interface IEmployeeBenefitsEmployeeCheck
    {
        List<Dictionary<string, string>> DuplicateEmails { get; }
        List<Dictionary<string, string>> InvalidEmails { get; }
        bool? Success { get; }
    }

    public interface IEmployeeBenefitsBackfill
    {
        int? EmployeesBackfilled { get; }
        bool? Success { get; }
    }

    public interface IEmployeeBenefitsTaskSummary
    {
        int TaskCount { get; }
        string TaskDescription { get; }
        string TaskAction { get; }
        bool Success { get; }
        string ErrorMessage { get; }
    }
}
