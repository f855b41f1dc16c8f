// Stand-in for the presentation layer's export services of transactions (VALNEVIK.Huxley.Presentation.API.Export): sales, purchases,
// spend and receive money a row per line, activity slips and timesheet entries a row each, as Presentation.API.Export.cs lays out the other kinds of data. A line's account and job are written by number (as
// the general journal's are), its tax code by code, its card by name.
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities.Export;

namespace VALNEVIK.Huxley.Presentation.API.Export
{
    /// <summary>The lookups of a transaction's export: the text of what a transaction refers to by id.</summary>
    public abstract class TransactionPresentationExportService<TView, TEntity> : PresentationExportService<TView, TEntity>
        where TView : class
        where TEntity : class, IEntity
    {
        protected TransactionPresentationExportService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        protected override void Fill(TEntity entity, TView view)
        {
        }

        protected string AccountIdentifier(int? accountId)
        {
            var account = Stored<IAccount>(accountId);
            return account == null ? string.Empty : account.Identifier;
        }

        protected string JobIdentifier(int? jobId)
        {
            var job = Stored<IJob>(jobId);
            return job == null ? string.Empty : job.Identifier;
        }

        protected string TaxCode(ITaxTransaction tax)
        {
            var taxCode = tax == null ? null : Stored<ITaxCode>(tax.TaxCodeId);
            return taxCode == null ? string.Empty : taxCode.Code;
        }

        protected static decimal TaxAmount(ITaxTransaction tax)
        {
            return tax == null || tax.EffectiveTaxAmount == null ? 0m : tax.EffectiveTaxAmount.Value;
        }

        protected static decimal Value(IMutableAmount amount)
        {
            return amount == null ? 0m : amount.Value;
        }

        /// <summary>The card's name as the imports read it: a company's name, or a person's last name, and the person's first name.</summary>
        protected (string Name, string Name2) CardName(int? cardId)
        {
            var card = Stored<ICard>(cardId);
            if (card == null)
            {
                return (string.Empty, string.Empty);
            }
            return (card.IsIndividual || string.IsNullOrEmpty(card.CompanyName) ? card.Name : card.CompanyName, card.Name2);
        }

        protected string CardIdentifier(int? cardId)
        {
            var card = Stored<ICard>(cardId);
            return card == null ? string.Empty : card.Identifier;
        }

        protected string PayrollCategoryName(int? payrollCategoryId)
        {
            var category = Stored<IPayrollCategoryBase>(payrollCategoryId);
            return category == null ? string.Empty : category.Description;
        }

        protected string ItemNumber(int? itemId)
        {
            var item = Stored<IItem>(itemId);
            return item == null ? string.Empty : item.ItemNumber;
        }

        protected string ActivityIdentifier(int? activityId)
        {
            var activity = Stored<IActivity>(activityId);
            return activity == null ? string.Empty : activity.Identifier;
        }
    }

    /// <summary>
    /// Sales, a row per line but the freight line: the customer's name and the sale's address, number, date and delivery status, the line's
    /// account, job, tax code and amounts, the sale's freight and amount paid; an item line's item, units, price and discount, a time billing
    /// line's activity, date, units and rate, a professional line's date.
    /// </summary>
    [RegisterProfiledType(typeof(ISalePresentationExportService))]
    public class SalePresentationExportService : TransactionPresentationExportService<ISaleDetail, ISaleEvent>, ISalePresentationExportService
    {
        public SalePresentationExportService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        protected override IEnumerable<ISaleDetail> Views(ISaleEvent entity)
        {
            var freight = entity.Lines.OfType<ISaleEventFreightLine>().FirstOrDefault();
            return entity.Lines.OfType<ISaleEventFinancialLine>().Where(line => !(line is ISaleEventFreightLine)).Select(line =>
            {
                var view = ToView(entity);
                view.EventRecordId = entity.Id;
                (view.Name, view.Name2) = CardName(entity.CardId);
                view.Address1 = view.Address2 = view.Address3 = view.Address4 = entity.Address;
                view.DeliveryIntention = (int)entity.DocumentActionIntended;
                view.Description = line.Description;
                view.AccountId = AccountIdentifier(line.AccountId);
                view.Amount = Value(line.Amount);
                view.JobId = JobIdentifier(line.JobId);
                view.TaxCodeId = TaxCode(line.TaxTransaction);
                view.EffectiveTaxAmount = TaxAmount(line.TaxTransaction);
                view.FreightAmount = freight == null ? 0m : Value(freight.Amount);
                view.FreightTaxAmount = freight == null ? 0m : TaxAmount(freight.TaxTransaction);
                view.CurrencyId = entity.ForeignCurrencyId.HasValue ? entity.ForeignCurrencyId.ToString() : string.Empty;
                view.PaidToDate = Value(entity.PaidToDate);
                switch (line)
                {
                    case ISaleEventItemLine item:
                        view.ItemNumber = ItemNumber(item.ItemId);
                        view.DetailDate = item.Date;
                        view.UnitCount = item.UnitCount;
                        view.UnitAmount = Value(item.UnitAmount);
                        view.PercentDiscount = item.PercentDiscount;
                        break;
                    case ISaleEventTimeBillingLine timeBilling:
                        view.ActivityId = ActivityIdentifier(timeBilling.ActivityId);
                        view.DetailDate = timeBilling.Date;
                        view.UnitCount = timeBilling.UnitCount;
                        view.UnitAmount = Value(timeBilling.UnitAmount);
                        break;
                    case ISaleEventProfessionalLine professional:
                        view.DetailDate = professional.Date;
                        break;
                }
                return view;
            }).ToList();
        }
    }

    /// <summary>
    /// Spend money transactions, a row per allocation line: the bank account and allocation account by number (as the import reads them),
    /// the payee's name and the transaction's address, the line's job and tax code and amounts (the export writes the transaction's own row).
    /// </summary>
    [RegisterProfiledType(typeof(ICashPaymentPresentationExportService))]
    public class CashPaymentPresentationExportService : TransactionPresentationExportService<ICashPaymentDetail, ICashPaymentEvent>, ICashPaymentPresentationExportService
    {
        public CashPaymentPresentationExportService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        protected override IEnumerable<ICashPaymentDetail> Views(ICashPaymentEvent entity)
        {
            return entity.Lines.Select(line =>
            {
                var view = ToView(entity);
                view.EventRecordId = entity.Id;
                view.AccountId = AccountNumber(Stored<IAccount>(entity.AccountId));
                (view.LastName, view.FirstName) = CardName(entity.CardId);
                view.Address1 = view.Address2 = view.Address3 = view.Address4 = entity.Address;
                view.DeliveryIntention = (int)entity.DocumentActionIntended;
                view.AllocationAccountId = AccountNumber(Stored<IAccount>(line.AccountId));
                view.Amount = Value(line.Amount);
                view.JobId = JobIdentifier(line.JobId);
                view.TaxCodeId = TaxCode(line.TaxTransaction);
                view.EffectiveTaxAmount = TaxAmount(line.TaxTransaction);
                view.CurrencyId = entity.ForeignCurrencyId.HasValue ? entity.ForeignCurrencyId.ToString() : string.Empty;
                return view;
            }).ToList();
        }
    }

    /// <summary>Receive money transactions, a row per allocation line, written as spend money's are.</summary>
    [RegisterProfiledType(typeof(ICashReceiptPresentationExportService))]
    public class CashReceiptPresentationExportService : TransactionPresentationExportService<ICashReceiptDetail, ICashReceiptEvent>, ICashReceiptPresentationExportService
    {
        public CashReceiptPresentationExportService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        protected override IEnumerable<ICashReceiptDetail> Views(ICashReceiptEvent entity)
        {
            return entity.Lines.Select(line =>
            {
                var view = ToView(entity);
                view.EventRecordId = entity.Id;
                view.AccountId = AccountNumber(Stored<IAccount>(entity.AccountId));
                (view.LastName, view.FirstName) = CardName(entity.CardId);
                view.AllocationAccountId = AccountNumber(Stored<IAccount>(line.AccountId));
                view.Amount = Value(line.Amount);
                view.JobId = JobIdentifier(line.JobId);
                view.TaxCodeId = TaxCode(line.TaxTransaction);
                view.EffectiveTaxAmount = TaxAmount(line.TaxTransaction);
                view.CurrencyId = entity.ForeignCurrencyId.HasValue ? entity.ForeignCurrencyId.ToString() : string.Empty;
                return view;
            }).ToList();
        }
    }

    /// <summary>Activity slips: the provider's and customer's names and card ID, activity and job by identifier, payroll category by name.</summary>
    [RegisterProfiledType(typeof(IActivitySlipPresentationExportService))]
    public class ActivitySlipPresentationExportService : TransactionPresentationExportService<IActivitySlipDetail, IActivitySlip>, IActivitySlipPresentationExportService
    {
        public ActivitySlipPresentationExportService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        protected override void Fill(IActivitySlip entity, IActivitySlipDetail view)
        {
            view.SlipId = entity.Identifier;
            (view.Name, view.Name2) = CardName(entity.ProviderCardId);
            view.CardId = CardIdentifier(entity.ProviderCardId);
            (view.CustName, view.CustName2) = CardName(entity.CustomerId);
            view.ActivityId = ActivityIdentifier(entity.ActivityId);
            view.Job = JobIdentifier(entity.JobId);
            view.PayrollCategory = PayrollCategoryName(entity.HourlySalaryPayrollCategoryId);
            view.Units = entity.UnitCount;
            view.AdjustmentUnits = entity.AdjustmentCount;
            view.AdjustmentDollars = entity.AdjustmentAmount;
            view.AlreadyBilledUnits = entity.AlreadyBilledCount;
            view.AlreadyBilledDollars = entity.AlreadyBilledAmount;
            view.StopTime = entity.EndTime;
        }
    }

    /// <summary>Timesheet entries: the employee's and customer's names and card IDs, payroll category by name, job by number.</summary>
    [RegisterProfiledType(typeof(ITimeSheetPresentationExportService))]
    public class TimeSheetPresentationExportService : TransactionPresentationExportService<ITimeSheetDetail, ITimesheetEntry>, ITimeSheetPresentationExportService
    {
        public TimeSheetPresentationExportService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        protected override void Fill(ITimesheetEntry entity, ITimeSheetDetail view)
        {
            (view.LastName, view.FirstName) = CardName(entity.EmployeeId);
            view.EmployeeCardId = CardIdentifier(entity.EmployeeId);
            (view.CustomerLastName, view.CustomerFirstName) = CardName(entity.CustomerId);
            view.CustomerCardId = CardIdentifier(entity.CustomerId);
            view.PayrollCategory = PayrollCategoryName(entity.HourlyWagesPayrollCategoryId);
            view.Job = JobIdentifier(entity.JobId);
            view.Units = entity.Hours;
            view.StartStopTime = entity.StartStopDescription;
        }
    }

    /// <summary>Bills (their purchase status B), a row per line but the freight line, written as a sale's lines are; an item line's amount is its total (what the item purchase import writes).</summary>
    [RegisterProfiledType(typeof(IPurchasePresentationExportService))]
    public class PurchasePresentationExportService : TransactionPresentationExportService<IPurchaseDetail, IPurchaseEvent>, IPurchasePresentationExportService
    {
        public PurchasePresentationExportService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        protected override IEnumerable<IPurchaseDetail> Views(IPurchaseEvent entity)
        {
            var freight = entity.Lines.OfType<IPurchaseEventFreightLine>().FirstOrDefault();
            return entity.Lines.Where(line => !(line is IPurchaseEventFreightLine)).Select(line =>
            {
                var view = ToView(entity);
                view.EventRecordId = entity.Id;
                view.PurchaseStatus = "B";
                (view.Name, view.Name2) = CardName(entity.CardId);
                view.Address1 = view.Address2 = view.Address3 = view.Address4 = entity.Address;
                view.DeliveryIntention = (int)entity.DocumentActionIntended;
                view.PromisedDate = entity.PromisedDate ?? entity.ShippingDate;
                view.Description = line.Description;
                view.AccountId = AccountIdentifier(line.AccountId);
                view.Amount = BusinessLayer.Services.Figures.LineAmount(line);
                view.JobId = JobIdentifier(line.JobId);
                view.TaxCodeId = TaxCode(line.TaxTransaction);
                view.EffectiveTaxAmount = TaxAmount(line.TaxTransaction);
                view.FreightAmount = freight == null ? 0m : Value(freight.Amount);
                view.FreightTaxAmount = freight == null ? 0m : TaxAmount(freight.TaxTransaction);
                view.CurrencyId = entity.ForeignCurrencyId.HasValue ? entity.ForeignCurrencyId.ToString() : string.Empty;
                view.PaidToDate = Value(entity.PaidToDate);
                switch (line)
                {
                    case IPurchaseEventItemLine item:
                        view.ItemNumber = ItemNumber(item.ItemId);
                        view.UnitCount = item.UnitCount;
                        view.UnitAmount = Value(item.UnitAmount);
                        view.PercentDiscount = item.PercentDiscount;
                        break;
                    case IPurchaseEventProfessionalLine professional:
                        view.DetailDate = professional.Date;
                        break;
                }
                return view;
            }).ToList();
        }
    }
}
