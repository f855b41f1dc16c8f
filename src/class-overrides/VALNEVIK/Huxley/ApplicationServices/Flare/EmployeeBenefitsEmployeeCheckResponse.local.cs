/*
 * Holds the employee-check result: lists of string-keyed records for duplicate and invalid emails,
 * and a nullable Success that stays null when the response omits it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using VALNEVIK.Huxley.API.Entities.Flare;
using VALNEVIK.Huxley.Utilities.Serializers;

namespace VALNEVIK.Huxley.ApplicationServices.Flare;

public class EmployeeBenefitsEmployeeCheckResponse : IEmployeeBenefitsEmployeeCheck
{
    [DataMember(Name = "DuplicateEmails")] public List<Dictionary<string, string>> DuplicateEmails { get; set; }
    [DataMember(Name = "InvalidEmails")] public List<Dictionary<string, string>> InvalidEmails { get; set; }
    [DataMember(Name = "Success")] public bool? Success { get; set; }
}
