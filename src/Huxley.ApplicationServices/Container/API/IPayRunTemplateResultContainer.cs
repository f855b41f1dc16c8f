/*
 * Declares what CreateEmployeeTemplates returns: the templates built and a flag for checking the
 * SG amount of employees under eighteen.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities.PayrollAU;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPayRunTemplateResultContainer
    {
        IList<IEmployeePaymentTemplate> EmployeePaymentTemplates { get; set; }
        bool NeedCheckSGAmountForUnderEighteenEmployee { get; set; }
    }
}
