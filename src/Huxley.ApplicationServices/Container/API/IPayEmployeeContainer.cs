/*
 * Declares the employee payment container: a settable payment event, plus a read-only employee
 * card, account balance, payroll details, next event id and two editability flags. It also holds a
 * caller-set auth token and an optional Etp reason code, and it is a publishable business event
 * container.
 */
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.ApplicationServices.Container.API.Events;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPayEmployeeContainer : IObjectContainer, IPublishableBusinessEventContainer
    {
        IEmployeePaymentEvent EmployeePaymentEvent { get; set; }
        ICard Employee { get; }
        bool IsFinancialEditable { get; }
        string NextEventId { get; }
        IAccountBalance AccountBalance { get; }
        bool IsJournalTransactionHasReconciled { get; }
        IEmployeePayrollDetails EmployeePayrollDetails { get; }
        string AuthToken { get; set; }
        EtpCodeType? EtpReasonCode { get; set; }
    }
}
