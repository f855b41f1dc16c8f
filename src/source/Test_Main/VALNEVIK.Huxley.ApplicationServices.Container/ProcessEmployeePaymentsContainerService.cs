/*
 * Runs the AU flow for processing employee payments and for sending unsent pay events, handing the
 * actual work to RunNewStack.Execute operations. ProcessEmployeePayments first closes any payroll
 * years between the current setting and the payment date's year. It then copies the container into
 * an ExecutePayRunContainer, executes it, publishes the container as an event, and returns the
 * summary and validation results. ProcessPayRunDataValidation builds nearly the same parameters
 * but only runs validation. ProcessSendAllPayEvents groups unsent pay events by PayrunId and sends
 * one per group, but only when the company's STP phase 2 property is on.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.DTO;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.PayrollAU.Services;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using VALNEVIK.Huxley.Utilities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(IProcessEmployeePaymentsContainerService), ProductCode.All, ComplianceRegion.AU)]
    [EndpointContract(typeof(IProcessEmployeePaymentsContainerService))]
    public class ProcessEmployeePaymentsContainerService :
        ObjectContainerBusinessServiceBase<ProcessEmployeePaymentsContainer, IProcessEmployeePaymentsContainer>,
        IProcessEmployeePaymentsContainerService
    {
        /// <summary>
        /// Null until PayrollSettingsService first creates it; after that the same instance is
        /// reused for this service's lifetime.
        /// </summary>
        private IPayrollSettingsService _payrollSettingsService;
        private ICloseAPayrollYearService _closeAPayrollYearService;
        /// <summary>
        /// Reset to false at the start of each ProcessSendAllPayEvents call and set to true only
        /// after every group has been sent. A test can read it to tell whether the sending branch
        /// ran to completion.
        /// </summary>
        private bool _checkIfPayEventIsSentInNewStackForTest;

        public ProcessEmployeePaymentsContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        /// <summary>
        /// Creates the service for this company file on first access and returns that same instance
        /// on later reads.
        /// </summary>
        private IPayrollSettingsService PayrollSettingsService
        {
            get
            {
                if (_payrollSettingsService == null)
                {
                    _payrollSettingsService = Application.CreateService<IPayrollSettingsService>(CompanyFile);
                }

                return _payrollSettingsService;
            }
        }

        private ICloseAPayrollYearService CloseAPayrollYearService
        {
            get
            {
                if (_closeAPayrollYearService == null)
                {
                    _closeAPayrollYearService = Application.CreateService<ICloseAPayrollYearService>(CompanyFile);
                }

                return _closeAPayrollYearService;
            }
        }

        // property for unit test.
        protected bool CheckIfPayEventIsSentInNewStackForTest => _checkIfPayEventIsSentInNewStackForTest;

        public IProcessEmployeePaymentsContainerResult ProcessEmployeePayments(IProcessEmployeePaymentsContainer container)
        {
            // if the payment date falls in a later payroll year than the current one, close the years in between
            // so the pay activity posts to the correct payroll year.
            var lockedPayrollYear = PayrollSettingsService.GetPayrollSettings().CurrentYear;
            // Example: if settings hold year N and the payment date falls in payroll year N+2,
            // years N+1 and N+2 are closed in turn before the pay run executes. An equal or
            // earlier year closes nothing.
            var transactionPayrollYear = DateUtility.GetPayrollYear(container.PayRun.PaymentDate);
            if (transactionPayrollYear > lockedPayrollYear)
            {
                ClosePayrollYears(lockedPayrollYear, transactionPayrollYear);
            }

            // IgnoreWarnings is not copied into the parameters; it travels as a separate argument
            // to ExecutePayRunInNewStack.
            var parameters = new ExecutePayRunContainer
            {
                PayRun = container.PayRun,
                EmployeePaymentTemplates = container.EmployeePaymentTemplates,
                PaymentFrequency = container.PaymentFrequency,
                MultipleEmployees = container.MultipleEmployees,
                DateOccurred = container.DateOccurred,
                AuthToken = container.AuthToken,
                UserId = container.UserId,
                Username = container.Username,
                IsStpRegistered = container.IsStpRegistered,
                PayrunId = container.PayrunId,
                IsAdjustment = container.IsAdjustment,
                IsAutoSendingZeroPayRun = container.IsAutoSendingZeroPayRun
            };
            var result = ExecutePayRunInNewStack(CompanyFile, parameters, container.IgnoreWarnings);
            // Publishing runs after execution returns, whatever validation results came back. If
            // execution throws, nothing is published.
            PublishContainerEvent(container);
            var response = new ProcessEmployeePaymentsContainerResult
            {
                PayRunSummary = result.PayRunSummary,
                ValidationResults = result.ValidationResults
            };

            return response;
        }

        public ISingleTouchPayrollDataValidationResult ProcessPayRunDataValidation(IProcessEmployeePaymentsContainer container)
        {
            // Same mapping as ProcessEmployeePayments, except that IsAutoSendingZeroPayRun keeps
            // its default and no payroll years are closed or event published.
            var parameters = new ExecutePayRunContainer
            {
                PayRun = container.PayRun,
                EmployeePaymentTemplates = container.EmployeePaymentTemplates,
                PaymentFrequency = container.PaymentFrequency,
                MultipleEmployees = container.MultipleEmployees,
                DateOccurred = container.DateOccurred,
                AuthToken = container.AuthToken,
                UserId = container.UserId,
                Username = container.Username,
                IsStpRegistered = container.IsStpRegistered,
                PayrunId = container.PayrunId,
                IsAdjustment = container.IsAdjustment
            };
            return ExecutePayRunDataValidationInNewStack(CompanyFile, parameters, container.IgnoreWarnings);
        }

        /// <summary>
        /// Closes each payroll year after the current one up to and including the actual payroll year.
        /// </summary>
        /// <param name="currentPayrollYear">Current payroll year</param>
        /// <param name="actualPayrollYear">Actual payroll year</param>
        private void ClosePayrollYears(int currentPayrollYear, int actualPayrollYear)
        {
            // Starting one past the current year means the current year itself is never closed.
            // Equal arguments give zero iterations.
            for (var i = currentPayrollYear + 1; i <= actualPayrollYear; i++)
            {
                // delete any pending pay run document before closing the year.
                RunNewStack.Execute<object>("InvokeDeletePayRunDocument", CompanyFile, true);
                CloseAPayrollYearService.CloseAPayrollYear(i);
            }
        }

        public IEnumerable<IEmployeePayEvent> GetUnsentPayEvents()
        {
            IEnumerable<IEmployeePayEvent> unsentPayEvents;
            // ToList runs the query while the unit of work is still open, before the using block
            // disposes it.
            using (var uow = ((ISAPICompanyFile)CompanyFile).GetNewUnitOfWork(false))
            {
                // The explicit cast exposes GetUnsentPayEvents(uow). It throws
                // InvalidCastException if the created service does not implement
                // ISAPIPayRunService.
                var payRunService = (ISAPIPayRunService)CompanyFile.Application.CreateService<IPayRunService>(CompanyFile);
                unsentPayEvents = payRunService.GetUnsentPayEvents(uow).ToList();
            }

            return unsentPayEvents;
        }

        public ISendAllPayEventsContainerResult ProcessSendAllPayEvents(ISendAllPayEventsContainer container)
        {
            _checkIfPayEventIsSentInNewStackForTest = false;

            // group the unsent pay events into one container per PayrunId
            if (IsAllowedToSendAllPayEvents())
            {
                IEnumerable<SendPayEventContainer> payEventContainers;

                using (var uow = ((ISAPICompanyFile)CompanyFile).GetNewUnitOfWork(false))
                {
                    var payRunService = (ISAPIPayRunService)CompanyFile.Application.CreateService<IPayRunService>(CompanyFile);
                    var employeePaymentEventService = CompanyFile.Application.CreateService<IEmployeePaymentEventService>(CompanyFile);
                    // Each group yields one container: the first event supplies PayrunId and the
                    // event id whose DateOccurred becomes PaymentDate. Three events for one pay
                    // run and one for another give two containers. ToList forces the GetItemById
                    // lookups to run while the unit of work is open.
                    payEventContainers = payRunService.GetUnsentPayEvents(uow)
                        .GroupBy(e => e.PayrunId).Select(
                            (payEvents) =>
                            {
                                var employeePaymentEvent = payEvents.First();
                                return new SendPayEventContainer
                                {
                                    AuthToken = container.AuthToken,
                                    UserId = container.UserId,
                                    Username = container.Username,
                                    PayrunId = employeePaymentEvent.PayrunId,
                                    PaymentDate = employeePaymentEventService.GetItemById(employeePaymentEvent.EmployeePaymentEventId).DateOccurred
                                };
                            }).ToList();
                }

                // Each send passes true for ignoreWarnings. If one send throws, later groups are
                // not sent and the test flag stays false.
                foreach (var payEventContainer in payEventContainers)
                {
                    SendPayEventInNewStack(CompanyFile, payEventContainer, true);
                }

                _checkIfPayEventIsSentInNewStackForTest = true;
            }

            // The same result, built from null, is returned whether or not sending was allowed, so
            // it does not show which branch ran.
            return new SendAllPayEventsContainerResult(null);
        }

        /// <summary>
        /// Check the GetStpPhase2 per CF instead of the environment setting
        /// </summary>
        private bool IsAllowedToSendAllPayEvents()
        {
            return GetStpPhase2();
        }

        private bool GetStpPhase2()
        {
            // A null or non-bool property, or a null Value, makes the as-cast chain fall through
            // to false.
            return (CreateService<ICompanyPropertyService>().GetProperty(KnownCompanyProperty.STPPhase2Setting) as ICompanyPropertyBool)?.Value ?? false;
        }

        /// <summary>
        /// Each static helper takes the company file explicitly and names both the operation
        /// RunNewStack executes and the result type it expects.
        /// </summary>
        private static ExecutePayRunContainerResult ExecutePayRunInNewStack(ICompanyFile companyFile, IExecutePayRunContainer parameters, bool ignoreWarnings)
        {
            return RunNewStack.Execute<ExecutePayRunContainerResult>("InvokeExecutePayRunProcess", companyFile, parameters, ignoreWarnings);
        }

        private static ISingleTouchPayrollDataValidationResult ExecutePayRunDataValidationInNewStack(ICompanyFile companyFile, IExecutePayRunContainer parameters, bool ignoreWarnings)
        {
            return RunNewStack.Execute<ISingleTouchPayrollDataValidationResult>("InvokeExecuteSingleTouchPayRunDataValidationProcess", companyFile, parameters, ignoreWarnings);
        }

        private static void SendPayEventInNewStack(ICompanyFile companyFile, ISendPayEventContainer parameters, bool ignoreWarnings)
        {
            // The SendPayEventContainerResult returned by the operation is discarded.
            RunNewStack.Execute<SendPayEventContainerResult>("InvokeSendPayEventProcess", companyFile, parameters, ignoreWarnings);
        }
    }
}
