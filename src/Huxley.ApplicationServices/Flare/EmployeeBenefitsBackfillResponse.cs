/*
 * Carries an employee benefits backfill result: how many employees were backfilled and whether it
 * succeeded, both nullable.
 */
using System.Runtime.Serialization;
using VALNEVIK.Huxley.API.Entities.Flare;

namespace VALNEVIK.Huxley.ApplicationServices.Flare
{
    public class EmployeeBenefitsBackfillResponse : IEmployeeBenefitsBackfill
    {
        [DataMember(Name = "EmployeesBackfilled")]
        public int? EmployeesBackfilled { get; set; }

        [DataMember(Name = "Success")]
        public bool? Success { get; set; }
    }
}
