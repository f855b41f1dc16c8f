using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums.Payroll;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// One row the user ticked on the pay liabilities screen: a payroll category's liability (for superannuation, of a fund's card
    /// and a kind) and the employee payments, by id, whose amounts it pays.
    /// </summary>
    [Serializable]
    public class PayLiabilitiesContainerRow
    {
        public PayLiabilitiesContainerRow()
        {
            ListOfEmployeePayments = new List<IEmployeePaymentEvent>();
            ListOfEmployeePaymentsId = new List<int>();
        }

        public PayLiabilityType LiabilityType { get; set; }
        public int PayrollCategoryId { get; set; }
        public int CardId { get; set; }
        public SuperannuationType? SuperannuationType { get; set; }
        public IList<int> ListOfEmployeePaymentsId { get; set; }
        public ICollection<IEmployeePaymentEvent> ListOfEmployeePayments { get; set; }
    }
}
