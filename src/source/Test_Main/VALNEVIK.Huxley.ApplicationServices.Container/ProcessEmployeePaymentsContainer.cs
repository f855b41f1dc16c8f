/*
 * Carries the inputs for processing a pay run's employee payments and also acts as a publishable
 * business event. Three event fields are derived rather than stored: EventIdentifier is UserId as
 * text, or null when there is no user; CompanyFileEventType is always "ProcessPayroll"; IsNew is
 * always null. The event interface's nullable DateOccurred is implemented explicitly by returning
 * the non-nullable property, so a read through that interface never gives null.
 */
using System;
using VALNEVIK.Huxley.API.DTO;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums.Payroll;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class ProcessEmployeePaymentsContainer : IProcessEmployeePaymentsContainer, API.Events.IPublishableBusinessEventContainer
    {
        public IPayRun PayRun { get; set; }

        public System.Collections.Generic.IEnumerable<IEmployeePaymentTemplate> EmployeePaymentTemplates { get; set; }

        public EmployeePaymentFrequency PaymentFrequency { get; set; }

        public bool MultipleEmployees { get; set; }

        public bool IgnoreWarnings { get; set; }

        public DateTime DateOccurred { get; set; }

        public string AuthToken { get; set; }

        public string Username { get; set; }

        public Guid? UserId { get; set; }

        public string EventIdentifier
        {
            get { return UserId?.ToString(); }
        }

        public bool IsStpRegistered { get; set; }

        public Guid PayrunId { get; set; }

        public string CompanyFileEventType
        {
            get { return "ProcessPayroll"; }
        }

        public bool? IsNew
        {
            get { return null; }
        }

        public bool IsAdjustment { get; set; }

        public bool IsAutoSendingZeroPayRun { get; set; }

        DateTime? API.Events.IPublishableBusinessEventContainer.DateOccurred
        {
            get { return DateOccurred; }
        }
    }
}
