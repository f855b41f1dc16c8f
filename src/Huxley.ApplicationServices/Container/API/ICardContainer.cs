using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>A card (customer, supplier, employee or personal) and, for an employee, its payroll details.</summary>
    public interface ICardContainer : IObjectContainer
    {
        ICard Card { get; set; }

        IEmployeePayrollDetails EmployeePayrollDetails { get; set; }
    }
}
