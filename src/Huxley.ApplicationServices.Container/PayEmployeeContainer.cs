namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    using System;

    using API;
    using VALNEVIK.Huxley.API.Core;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.Entities.PayrollAU;
    using VALNEVIK.Huxley.API.Enums;
    using VALNEVIK.Huxley.API.ValueObjects;

    using Events;

    using Container.API;
    using Container.API.Events;

    /// <summary>
    /// The pay employee container.
    /// </summary>
    [Serializable] 
    public class PayEmployeeContainer : IPayEmployeeContainer
    {
        /// <summary>
        /// Gets or sets the employee payment event.
        /// </summary>
        /// <value>
        /// The employee payment event.
        /// </value>
        public IEmployeePaymentEvent EmployeePaymentEvent { get; set; }

        /// <summary>
        /// Gets the employee.
        /// </summary>
        /// <value>
        /// The employee.
        /// </value>
        public ICard Employee { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether IsFinancialEditable.
        /// </summary>
        /// <value>
        /// <c>true</c> if [is financial editable]; otherwise, <c>false</c>.
        /// </value>
        public bool IsFinancialEditable { get; internal set; }

        /// <summary>
        /// Gets the NextEventId.
        /// </summary>
        /// <value>
        /// The NextEventId.
        /// </value>
        public string NextEventId { get; internal set; }

        /// <summary>
        /// The account balance.
        /// </summary>
        /// <value>
        /// The account balance.
        /// </value>
        public IAccountBalance AccountBalance { get; internal set; }

        /// <summary>
        /// The is journal transactions of business event has reconciled.
        /// </summary>
        public bool IsJournalTransactionHasReconciled { get; internal set; }

        /// <summary>
        /// Gets the employee payroll details.
        /// </summary>
        /// <value>The employee payroll details.</value>
        public IEmployeePayrollDetails EmployeePayrollDetails { get; internal set; }

        /// <summary>
        /// Gets the Event Identifier
        /// </summary>
        /// <value>
        /// The Event Identifier
        /// </value>
        public string EventIdentifier { get { return this.EmployeePaymentEvent.EventId; } }

        /// <summary>
        /// Gets the Company File Event Type
        /// </summary>
        /// <value>
        /// The Company File Event Type
        /// </value>
        public string CompanyFileEventType { get { return BusinessEventOfType.EmployeePaymentEvent.ToString(); } }

        /// <summary>
        /// Gets the DateOccurred
        /// </summary>
        /// <value>
        /// The DateOccurred
        /// </value>
        public DateTime? DateOccurred { get { return this.EmployeePaymentEvent.DateOccurred; } }

        /// <summary>
        /// Gets the IsNew
        /// </summary>
        /// <value>
        /// The IsNew
        /// </value>
        public bool? IsNew { get { return this.EmployeePaymentEvent.IsNew; }}

        /// <summary>
        /// Gets or sets the AuthToken
        /// </summary>
        /// <value>
        /// The AuthToken
        /// </value> 
        public string AuthToken { get; set; }

        /// <summary>
        /// Gets or sets the code for the reason for termination or payment summary.
        /// </summary>
        /// <value>
        /// The code for the reason for termination or payment summary.
        /// </value>
        public EtpCodeType? EtpReasonCode { get; set; }
    }
}
