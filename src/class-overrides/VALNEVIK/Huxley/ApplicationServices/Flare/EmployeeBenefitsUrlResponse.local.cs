/*
 * Holds the benefits URL returned by the service and a Success flag that stays null when omitted.
 */
using System.Runtime.Serialization;
using VALNEVIK.Huxley.API.Entities.Flare;
using VALNEVIK.Huxley.Utilities.Serializers;

namespace VALNEVIK.Huxley.ApplicationServices.Flare;

public class EmployeeBenefitsUrlResponse : IEmployeeBenefitsUrl
{
    [DataMember(Name = "BenefitsUrl")] public string BenefitsUrl { get; set; }
    [DataMember(Name = "Success")] public bool? Success { get; set; }
}
