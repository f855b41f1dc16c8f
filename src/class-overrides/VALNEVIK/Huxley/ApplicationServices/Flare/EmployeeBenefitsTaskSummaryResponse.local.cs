/*
 * Holds the task-summary result; TaskCount and Success are not nullable, so fields missing from
 * the response deserialize as 0 and false rather than null.
 */
using System.Runtime.Serialization;
using VALNEVIK.Huxley.API.Entities.Flare;
using VALNEVIK.Huxley.Utilities.Serializers;

namespace VALNEVIK.Huxley.ApplicationServices.Flare;

public class EmployeeBenefitsTaskSummaryResponse : IEmployeeBenefitsTaskSummary
{
    [DataMember(Name = "TaskCount")] public int TaskCount { get; set; }
    [DataMember(Name = "TaskDescription")] public string TaskDescription { get; set; }
    [DataMember(Name = "TaskAction")] public string TaskAction { get; set; }
    [DataMember(Name = "Success")] public bool Success { get; set; }
    [DataMember(Name = "ErrorMessage")] public string ErrorMessage { get; set; }
}
