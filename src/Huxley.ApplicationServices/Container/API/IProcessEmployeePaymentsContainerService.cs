/*
 * Declares the service that processes employee payments, validates pay run data, and finds and
 * sends unsent pay events.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities.PayrollAU;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IProcessEmployeePaymentsContainerService : IObjectContainerBusinessService<IProcessEmployeePaymentsContainer>
    {
        IProcessEmployeePaymentsContainerResult ProcessEmployeePayments(IProcessEmployeePaymentsContainer container);
        /// <summary>
        /// Takes the same container as ProcessEmployeePayments but returns a single touch payroll
        /// validation result instead.
        /// </summary>
        ISingleTouchPayrollDataValidationResult ProcessPayRunDataValidation(IProcessEmployeePaymentsContainer container);
        IEnumerable<IEmployeePayEvent> GetUnsentPayEvents();
        ISendAllPayEventsContainerResult ProcessSendAllPayEvents(ISendAllPayEventsContainer container);
    }
}
