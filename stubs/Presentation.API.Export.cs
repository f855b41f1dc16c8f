// Stand-in for the presentation layer's export services (VALNEVIK.Huxley.Presentation.API.Export): each lists the stored entities of
// its kind in its export view (Presentation.API.PresentationEntities.Export). A view property takes the entity's property of the same
// name and type; where the view shows a field otherwise (a job's parent by its number, its customer by name) the service of that kind
// fills it: that is the presentation layer's export logic, rebuilt here only as far as the exports show it.
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.TimeBilling;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Utilities.ARLive.Account;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities.Export;

namespace VALNEVIK.Huxley.Presentation.API.Export
{
    public interface IPresentationExportService<T> : IService where T : class
    {
        IEnumerable<T> GetAllItems();
        IEnumerable<T> GetItems(params object[] criterias);
    }

    public interface IJobPresentationExportService : IPresentationExportService<IJobDetail> { }
    public interface IInventoryAdjustmentPresentationExportService : IPresentationExportService<IInventoryAdjustmentDetail> { }
    public interface IAccountPresentationExportService : IPresentationExportService<IAccountDetails> { }
    public interface IActivityPresentationExportService : IPresentationExportService<IActivityDetail> { }
    public interface IItemPresentationExportService : IPresentationExportService<IItemDetail> { }
    public interface IAccountBudgetPresentationExportService : IPresentationExportService<IAccountBudgetDetails> { }
    public interface ICustomListPresentationExportService : IPresentationExportService<ICustomListDetails> { }
    public interface ITaxCodePresentationExportService : IPresentationExportService<ITaxCodeDetail> { }
    public interface IGeneralJournalPresentationExportService : IPresentationExportService<IGeneralJournalDetail> { }
    public interface IPurchasePresentationExportService : IPresentationExportService<IPurchaseDetail> { }
    public interface ITimeSheetPresentationExportService : IPresentationExportService<ITimeSheetDetail> { }
    public interface IActivitySlipPresentationExportService : IPresentationExportService<IActivitySlipDetail> { }
    public interface ICashPaymentPresentationExportService : IPresentationExportService<ICashPaymentDetail> { }
    public interface ICashReceiptPresentationExportService : IPresentationExportService<ICashReceiptDetail> { }
    public interface ISalePresentationExportService : IPresentationExportService<ISaleDetail> { }
    public interface ITransactionJournalPresentationExportService : IPresentationExportService<ITransactionJournalDetail> { }
    public interface ICardPresentationExportService : IPresentationExportService<ICardDetail> { }
    public interface IContactLogPresentationExportService : IPresentationExportService<IContactLogDetail> { }

    public abstract class PresentationExportService<TView, TEntity> : IPresentationExportService<TView>
        where TView : class
        where TEntity : class, IEntity
    {
        protected PresentationExportService(ICompanyFile companyFile)
        {
            CompanyFile = companyFile;
        }

        public ICompanyFile CompanyFile { get; private set; }

        public IApplication Application
        {
            get { return CompanyFile.Application; }
        }

        public IEnumerable<TView> GetAllItems()
        {
            return Stored<TEntity>().SelectMany(Views).ToList();
        }

        public virtual IEnumerable<TView> GetItems(params object[] criterias)
        {
            return GetAllItems();
        }

        protected IEnumerable<T> Stored<T>() where T : class, IEntity
        {
            return ((CompanyFile)CompanyFile).Entities(typeof(T)).Cast<T>();
        }

        protected T Stored<T>(int? id) where T : class, IEntity
        {
            return id == null ? null : Stored<T>().FirstOrDefault(e => e.Id == id);
        }

        protected abstract void Fill(TEntity entity, TView view);

        /// <summary>An account's number as the imports read it: without its dash (an alphanumeric identifier as it is).</summary>
        protected static string AccountNumber(IAccount account)
        {
            if (account == null)
            {
                return string.Empty;
            }
            return AccountUtility.IsValidAccountNumber(account.Identifier) ? account.Identifier.Replace("-", string.Empty) : account.Identifier;
        }

        /// <summary>The entity's rows in the export view: one, unless the kind of data lays an entity out on several lines.</summary>
        protected virtual IEnumerable<TView> Views(TEntity entity)
        {
            yield return ToView(entity);
        }

        protected TView ToView(TEntity entity)
        {
            var view = GenericEntity.Create<TView>();
            var sources = entity.GetType().GetInterfaces().SelectMany(t => t.GetProperties()).ToList();
            foreach (var property in typeof(TView).GetProperties().Where(p => p.CanWrite))
            {
                var source = sources.FirstOrDefault(p => p.Name == property.Name && property.PropertyType.IsAssignableFrom(p.PropertyType));
                if (source != null)
                {
                    property.SetValue(view, source.GetValue(entity));
                }
            }
            Fill(entity, view);
            return view;
        }
    }

    /// <summary>Inventory adjustments, a row per line: its item, location, account and job by number.</summary>
    [RegisterProfiledType(typeof(IInventoryAdjustmentPresentationExportService))]
    public class InventoryAdjustmentPresentationExportService : PresentationExportService<IInventoryAdjustmentDetail, IInventoryAdjustmentEvent>, IInventoryAdjustmentPresentationExportService
    {
        public InventoryAdjustmentPresentationExportService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        protected override IEnumerable<IInventoryAdjustmentDetail> Views(IInventoryAdjustmentEvent entity)
        {
            return entity.Lines.Select(line =>
            {
                var view = ToView(entity);
                var item = Stored<IItem>(line.ItemId);
                var location = Stored<ILocation>(line.LocationId);
                var account = Stored<IAccount>(line.AccountId);
                var job = Stored<IJob>(line.JobId);
                view.EventRecordId = entity.Id;
                view.ItemId = item == null ? string.Empty : item.ItemNumber;
                view.LocationId = location == null ? string.Empty : location.Identifier;
                view.Quantity = line.UnitCount;
                view.UnitAmount = line.UnitAmount;
                view.Amount = line.TotalAmount;
                view.AccountId = account == null ? string.Empty : account.Identifier;
                view.JobId = job == null ? string.Empty : job.Identifier;
                view.Description = line.Description;
                return view;
            }).ToList();
        }

        protected override void Fill(IInventoryAdjustmentEvent entity, IInventoryAdjustmentDetail view)
        {
        }
    }

    [RegisterProfiledType(typeof(IJobPresentationExportService))]
    public class JobPresentationExportService : PresentationExportService<IJobDetail, IJob>, IJobPresentationExportService
    {
        public JobPresentationExportService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        protected override void Fill(IJob entity, IJobDetail view)
        {
            var parent = Stored<IJob>(entity.ParentJobId);
            var customer = Stored<ICard>(entity.CustomerCardId);
            view.IsHeader = entity.IsHeader ? "H" : "D";
            view.ParentJobId = parent == null ? string.Empty : parent.Identifier;
            view.IsInActive = !entity.IsVisible;
            view.PercentCompleted = (double)entity.PercentCompleted;
            view.CustomerCardId = customer == null ? string.Empty : customer.IsIndividual ? customer.Name + ", " + customer.Name2 : customer.CompanyName;
        }
    }

    [RegisterProfiledType(typeof(ICustomListPresentationExportService))]
    public class CustomListPresentationExportService : PresentationExportService<ICustomListDetails, ICustomListValue>, ICustomListPresentationExportService
    {
        public CustomListPresentationExportService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        protected override void Fill(ICustomListValue entity, ICustomListDetails view)
        {
            var list = Stored<ICustomList>(entity.CustomListId);
            view.Type = list.Type.ToString();
            view.ListIndex = list.Index + 1;
        }
    }

    /// <summary>Tax codes with their accounts by number and linked supplier by name; a consolidated code takes a row for each code it includes.</summary>
    [RegisterProfiledType(typeof(ITaxCodePresentationExportService))]
    public class TaxCodePresentationExportService : PresentationExportService<ITaxCodeDetail, ITaxCode>, ITaxCodePresentationExportService
    {
        public TaxCodePresentationExportService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        protected override IEnumerable<ITaxCodeDetail> Views(ITaxCode entity)
        {
            if (entity.CodeType != TaxCodeType.Consolidated)
            {
                return base.Views(entity);
            }
            return entity.Children.Select(child =>
            {
                var view = ToView(entity);
                view.Children = Stored<ITaxCode>(child).Code;
                return view;
            }).ToList();
        }

        protected override void Fill(ITaxCode entity, ITaxCodeDetail view)
        {
            var collected = Stored<IAccount>(entity.CollectedAccountId);
            var paid = Stored<IAccount>(entity.PaidAccountId);
            var card = Stored<ICard>(entity.LinkedCardId);
            view.CodeType = (int)entity.CodeType;
            view.CollectedAccountId = collected == null ? string.Empty : collected.Identifier;
            view.PaidAccountId = paid == null ? string.Empty : paid.Identifier;
            view.LinkedCardId = card == null ? string.Empty : card.IsIndividual ? card.Name + ", " + card.Name2 : card.CompanyName;
        }
    }

    /// <summary>
    /// Accounts by number (as the import reads it, without its dash), with their type coded as the account export reads it ("1" and the account type for a header, "0" and the
    /// detailed type for a detail account), tax code by code, parent by number and cash flow classification by its number.
    /// </summary>
    [RegisterProfiledType(typeof(IAccountPresentationExportService))]
    public class AccountPresentationExportService : PresentationExportService<IAccountDetails, IAccount>, IAccountPresentationExportService
    {
        public AccountPresentationExportService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        protected override void Fill(IAccount entity, IAccountDetails view)
        {
            var taxCode = Stored<ITaxCode>(entity.TaxCodeId);
            var parent = Stored<IAccount>(entity.ParentAccountId);
            view.AccountNumber = AccountNumber(entity);
            view.IsHeader = entity.IsHeader ? "H" : string.Empty;
            view.OpeningBalance = entity.OpeningBalance.Value;
            view.AccountType = entity.IsHeader ? "1" + (int)entity.AccountType : "0" + (int)entity.SubType;
            view.TaxCodeId = taxCode == null ? string.Empty : taxCode.Code;
            view.IsInActive = !entity.IsVisible;
            view.ParentAccountIdentifier = parent == null ? string.Empty : parent.Identifier;
            view.ClassificationForStatementOfCashFlow = entity.IsHeader ? string.Empty : ((int)entity.ClassificationForStatementOfCashFlow).ToString();
            if (entity.BankingDetails != null)
            {
                view.CreateBankFile = entity.BankingDetails.CreateBankFile;
                view.CompanyTradingName = entity.BankingDetails.CompanyTradingName;
                view.BankCode = entity.BankingDetails.BankCode;
                view.DirectEntryUserId = entity.BankingDetails.DirectEntryUserId;
                view.IncludeSelfBalancingTransaction = entity.BankingDetails.IncludeSelfBalancingTransaction;
                view.BankNumber = entity.BankingDetails.BankDetails.BankNumber;
                view.BankAccountNumber = entity.BankingDetails.BankDetails.AccountNumber;
                view.BankAccountName = entity.BankingDetails.BankDetails.AccountName;
            }
        }
    }

    /// <summary>Each account by number (as the import reads it), with its budget for each month of this financial year and the next.</summary>
    [RegisterProfiledType(typeof(IAccountBudgetPresentationExportService))]
    public class AccountBudgetPresentationExportService : PresentationExportService<IAccountBudgetDetails, IAccount>, IAccountBudgetPresentationExportService
    {
        public AccountBudgetPresentationExportService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        protected override void Fill(IAccount entity, IAccountBudgetDetails view)
        {
            view.AccountNumber = AccountNumber(entity);
            var start = CompanyFile.AccountingProperties.StartOfFinancialYear;
            var budgets = Stored<IAccountBudget>().Where(b => b.Key.AccountId == entity.Id).ToList();
            for (var period = 1; period <= 24; period++)
            {
                var month = start.AddMonths(period - 1);
                var budget = budgets.FirstOrDefault(b => b.Key.Year == month.Year && b.Key.Month == month.Month);
                var name = (period <= 12 ? "ThisYearPeriod" : "NextYearPeriod") + ((period - 1) % 12 + 1);
                typeof(IAccountBudgetDetails).GetProperty(name).SetValue(view, budget == null ? 0m : budget.Amount);
            }
        }
    }

    /// <summary>Activities with their unit (0 for one billed otherwise than by the hour) and the rate they use (0 employee, 1 card, 2 activity).</summary>
    [RegisterProfiledType(typeof(IActivityPresentationExportService))]
    public class ActivityPresentationExportService : PresentationExportService<IActivityDetail, IActivity>, IActivityPresentationExportService
    {
        public ActivityPresentationExportService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        protected override void Fill(IActivity entity, IActivityDetail view)
        {
            view.UnitType = entity.ActivityUnitType == ActivityUnit.NonHourly ? 0 : 1;
            view.RateToUse = (int)entity.ActivityRateType;
            view.Rate = entity.Rate.GetValueOrDefault();
        }
    }

    /// <summary>General journal entries, a row per line: its account and job by number.</summary>
    [RegisterProfiledType(typeof(IGeneralJournalPresentationExportService))]
    public class GeneralJournalPresentationExportService : PresentationExportService<IGeneralJournalDetail, IGeneralAccountingEvent>, IGeneralJournalPresentationExportService
    {
        public GeneralJournalPresentationExportService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        protected override IEnumerable<IGeneralJournalDetail> Views(IGeneralAccountingEvent entity)
        {
            return entity.Lines.Select(line =>
            {
                var view = ToView(entity);
                view.Id = entity.Id;
                view.AccountId = Identifier(Stored<IAccount>(line.AccountId));
                view.Amount = line.Amount.Value;
                view.IsCredit = line.IsCredit;
                view.JobId = Identifier(Stored<IJob>(line.JobId));
                view.Description = line.Description;
                return view;
            }).ToList();
        }

        protected override void Fill(IGeneralAccountingEvent entity, IGeneralJournalDetail view)
        {
        }

        private static string Identifier(IAccount account)
        {
            return account == null ? string.Empty : account.Identifier;
        }

        private static string Identifier(IJob job)
        {
            return job == null ? string.Empty : job.Identifier;
        }
    }

    /// <summary>
    /// The journal transactions, a row per line: its account by number without the dash (the export to CeeData puts it back), its job by
    /// number, the transaction's memo. GetItems(start, end, journalType) gives those of the days from start to end, of the journal type named (any, for a name of none: ALL).
    /// </summary>
    [RegisterProfiledType(typeof(ITransactionJournalPresentationExportService))]
    public class TransactionJournalPresentationExportService : PresentationExportService<ITransactionJournalDetail, IJournalTransaction>, ITransactionJournalPresentationExportService
    {
        public TransactionJournalPresentationExportService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        protected override IEnumerable<ITransactionJournalDetail> Views(IJournalTransaction entity)
        {
            return entity.JournalLines.Select(line =>
            {
                var view = ToView(entity);
                var account = Stored<IAccount>(line.AccountId);
                var job = Stored<IJob>(line.JobId);
                view.EventRecordId = entity.Id;
                view.JournalLineId = line.Id;
                view.EventId = entity.EventIdentifier;
                view.DateOccurred = entity.DateOccurred.GetValueOrDefault();
                view.AccountId = AccountNumber(account);
                view.Amount = line.Amount.Value;
                view.IsCredit = line.IsCredit ? "Y" : "N";
                view.JobId = job == null ? string.Empty : job.Identifier;
                return view;
            }).ToList();
        }

        protected override void Fill(IJournalTransaction entity, ITransactionJournalDetail view)
        {
        }

        public override IEnumerable<ITransactionJournalDetail> GetItems(params object[] criterias)
        {
            if (criterias.Length < 2 || !(criterias[0] is System.DateTime) || !(criterias[1] is System.DateTime))
            {
                return GetAllItems();
            }
            var (start, end) = (((System.DateTime)criterias[0]).Date, ((System.DateTime)criterias[1]).Date);
            var type = default(VALNEVIK.Huxley.API.SourceJournalType);
            var typed = criterias.Length > 2 && System.Enum.TryParse(criterias[2] as string, out type);
            return Stored<IJournalTransaction>().Where(t => !typed || t.SourceJournalType == type).SelectMany(Views)
                .Where(view => view.DateOccurred.Date >= start && view.DateOccurred.Date <= end).ToList();
        }
    }

    /// <summary>
    /// Items with what they are (bought, sold, inventoried) marked as the import reads it (any text), their accounts by number and tax
    /// codes by code, supplier by name, how sales tax is worked out coded as the import reads it (0 wholesale, 3 retail, 3 and the level for a
    /// price level), and the price matrix as quantity breaks and the price of each level at each break.
    /// </summary>
    [RegisterProfiledType(typeof(IItemPresentationExportService))]
    public class ItemPresentationExportService : PresentationExportService<IItemDetail, IItem>, IItemPresentationExportService
    {
        public ItemPresentationExportService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        protected override void Fill(IItem entity, IItemDetail view)
        {
            view.IsPurchased = entity.IsPurchased ? "Y" : string.Empty;
            view.IsSold = entity.IsSold ? "Y" : string.Empty;
            view.IsInventoried = entity.IsInventoried ? "Y" : string.Empty;
            view.UseItemDescriptionOnSalesPurchases = entity.UseItemDescriptionOnSalesPurchases ? "Y" : string.Empty;
            view.AssetAccountId = AccountNumber(Stored<IAccount>(entity.InventoriedAcctId));
            view.IncomeAccountId = AccountNumber(Stored<IAccount>(entity.SellAcctId));
            view.CostOfSalesAccountId = AccountNumber(Stored<IAccount>(entity.BuyAcctId));
            if (entity.IsPurchased)
            {
                var purchased = entity.PurchasedItem;
                view.BuyingUnitOfMeasure = purchased.BuyingUnitOfMeasure;
                view.NumberItemsPerBuyingUnit = purchased.NumberItemsPerBuyingUnit;
                view.DefaultReorderQuantity = purchased.DefaultReorderQuantity.GetValueOrDefault();
                view.RestockingAlertLevel = purchased.RestockingAlertLevel;
                view.StandardCost = purchased.StandardCost;
                view.BuyTaxCodeId = Code(purchased.BuyTaxCodeId);
                view.SupplierItemNumber = purchased.SupplierItemNumber;
                var supplier = Stored<ICard>(purchased.SupplierId);
                view.SupplierId = supplier == null ? string.Empty : supplier.IsIndividual ? supplier.Name + ", " + supplier.Name2 : supplier.CompanyName;
            }
            if (entity.IsSold)
            {
                var sold = entity.SoldItem;
                view.BaseSellingPrice = sold.BaseSellingPrice;
                view.SellingUnitOfMeasure = sold.SellingUnitOfMeasure;
                view.NumberItemsPerSellingUnit = sold.NumberItemsPerSellingUnit;
                view.SellTaxCodeId = Code(sold.SellTaxCodeId);
                view.IsInclusive = sold.IsInclusive;
                view.CalcSalesTaxOn = sold.CalcSalesTaxOn == CalculateSalesTaxOn.Wholesale ? 0 : 3 + sold.TaxBasisPriceLevelId.GetValueOrDefault();
                var quantities = sold.PriceMatrix.Select(line => line.Quantity).Distinct().OrderBy(q => q).Take(5).ToList();
                for (var quantityBreak = 1; quantityBreak <= quantities.Count; quantityBreak++)
                {
                    typeof(IItemDetail).GetProperty("QuantityBreak" + quantityBreak).SetValue(view, quantities[quantityBreak - 1]);
                    foreach (var line in sold.PriceMatrix.Where(l => l.Quantity == quantities[quantityBreak - 1] && l.PriceLevelId >= 1 && l.PriceLevelId <= 6))
                    {
                        typeof(IItemDetail).GetProperty("PriceLevel" + (char)('A' + line.PriceLevelId - 1) + "Break" + quantityBreak).SetValue(view, line.PriceForQuantity);
                    }
                }
            }
        }

        private string Code(int? taxCodeId)
        {
            var taxCode = Stored<ITaxCode>(taxCodeId);
            return taxCode == null ? string.Empty : taxCode.Code;
        }
    }

    /// <summary>
    /// Cards in the card file's layout: the company's name or the person's last name, the card ID, Inactive (Y/N), the first two addresses
    /// (each line column the whole street, which the export splits), custom fields, and the customer's or supplier's selling or buying
    /// details (tax codes by code, income account by number, payment method by name, delivery and remittance as the export codes them:
    /// 0 none, 1 print, 2 email, 3 both) and an employee's payment method (1 cash, 2 cheque, 3 electronic).
    /// </summary>
    [RegisterProfiledType(typeof(ICardPresentationExportService))]
    public class CardPresentationExportService : PresentationExportService<ICardDetail, ICard>, ICardPresentationExportService
    {
        public CardPresentationExportService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        protected override void Fill(ICard entity, ICardDetail view)
        {
            view.Name = entity.IsIndividual ? entity.Name : entity.CompanyName;
            view.CardId = entity.Identifier;
            view.IsVisible = !entity.IsVisible;
            view.RecordId = entity.Id.ToString();
            foreach (var address in entity.Addresses.Where(a => a.Key <= 2 && a.Value != null))
            {
                var prefix = "Address" + address.Key;
                foreach (var line in new[] { "Line1", "Line2", "Line3", "Line4" })
                {
                    Set(view, prefix + line, address.Value.Street);
                }
                Set(view, prefix + "City", address.Value.City);
                Set(view, prefix + "State", address.Value.State);
                Set(view, prefix + "Postcode", address.Value.PostalCode);
                Set(view, prefix + "Country", address.Value.Country);
                Set(view, prefix + "Phone01", address.Value.Phone01);
                Set(view, prefix + "Phone02", address.Value.Phone02);
                Set(view, prefix + "Phone03", address.Value.Phone03);
                Set(view, prefix + "Fax", address.Value.Fax);
                Set(view, prefix + "Email", address.Value.Email);
                Set(view, prefix + "WebAddress", address.Value.WebAddress);
                Set(view, prefix + "Salutation", address.Value.Salutation);
            }
            foreach (var field in entity.CustomFieldValues)
            {
                Set(view, "CustomField" + (field.Index + 1), field.Value);
            }
            var customer = entity as ICustomer;
            if (customer != null && entity.Type == CardType.Customer)
            {
                var selling = customer.SellingDetails;
                view.TaxCodeId = Code(selling.TaxCodeId);
                view.FreightTaxCodeId = Code(selling.FreightTaxCodeId);
                view.UseTaxCode = selling.UseCustomerTaxCode ? "Y" : "N";
                view.ABNNumber = selling.ABN.Number;
                view.ABNBranch = selling.ABN.Branch;
                view.TaxIDNumber = selling.TaxIdNumber;
                view.Memo = selling.Memo;
                view.AccountId = Number(Stored<IAccount>(selling.IncomeAccountId));
                view.BillingRate = selling.BillingRate.ToString();
                view.PriceLevelId = selling.PriceLevelId.ToString();
                view.DeliveryType = Delivery(selling.InvoiceDelivery);
                Terms(view, selling.CreditTerms);
                view.ChargeForLatePayment = selling.CreditTerms.ChargeForLatePayment.ToString();
                var method = Stored<IPaymentMethod>(customer.PaymentDetails.PaymentMethodId);
                view.PaymentMethodId = method == null ? string.Empty : method.Description;
                view.PaymentNotes = customer.PaymentDetails.Notes;
                var bank = customer.PaymentDetails as IBankPaymentDetails;
                if (bank != null)
                {
                    view.BankNumber = bank.BankNumber;
                    view.AccountNumber = bank.AccountNumber;
                    view.AccountName = bank.AccountName;
                }
            }
            var supplier = entity as ISupplier;
            if (supplier != null && entity.Type == CardType.Supplier)
            {
                var buying = supplier.BuyingDetails;
                view.TaxCodeId = Code(buying.TaxCodeId);
                view.FreightTaxCodeId = Code(buying.FreightTaxCodeId);
                view.UseTaxCode = buying.UseSupplierTaxCode ? "Y" : "N";
                view.ABNNumber = buying.ABN.Number;
                view.ABNBranch = buying.ABN.Branch;
                view.TaxIDNumber = buying.TaxIdNumber;
                view.Memo = buying.Memo;
                view.CostPerHour = buying.CostPerHour.Value.ToString();
                view.ReportTaxablePayments = buying.TaxablePaymentsReporting ? "Y" : "N";
                Terms(view, buying.CreditTerms);
                view.RemittanceMethod = Delivery(supplier.PaymentDetails.RemittanceMethod);
                view.RemittanceAddress = supplier.PaymentDetails.Email;
                if (supplier.PaymentDetails.BankDetails != null)
                {
                    view.BankNumber = supplier.PaymentDetails.BankDetails.BankNumber;
                    view.AccountNumber = supplier.PaymentDetails.BankDetails.AccountNumber;
                    view.AccountName = supplier.PaymentDetails.BankDetails.AccountName;
                    view.Detail1 = supplier.PaymentDetails.BankDetails.Detail1;
                }
            }
            var employee = entity as IEmployee;
            if (employee != null && entity.Type == CardType.Employee)
            {
                view.EmployeePaymentMethod = ((int)employee.PaymentMethod + 1).ToString();
            }
        }

        private static void Terms(ICardDetail view, ICreditTerms terms)
        {
            view.PaymentType = terms.PaymentType.HasValue ? ((int)terms.PaymentType.Value).ToString() : string.Empty;
            view.NumberOfDaysForDiscount = terms.NumberOfDaysForDiscount.ToString();
            view.NumberOfDaysForBalanceDue = terms.NumberOfDaysForBalanceDue.ToString();
            view.DiscountForEarlyPayment = terms.DiscountForEarlyPayment.ToString();
        }

        private static string Delivery(DocumentAction action)
        {
            return action == DocumentAction.Both || action == DocumentAction.PrintAndEmail ? "3" : ((int)action).ToString();
        }

        private static void Set(ICardDetail view, string property, string value)
        {
            typeof(ICardDetail).GetProperty(property).SetValue(view, value);
        }

        private static string Number(IAccount account)
        {
            return account == null ? string.Empty : account.Identifier.Replace("-", string.Empty);
        }

        private string Code(int? taxCodeId)
        {
            var taxCode = Stored<ITaxCode>(taxCodeId);
            return taxCode == null ? string.Empty : taxCode.Code;
        }
    }

    /// <summary>Contact log entries with their card's name (the company's, or the person's last and first names) and card ID.</summary>
    [RegisterProfiledType(typeof(IContactLogPresentationExportService))]
    public class ContactLogPresentationExportService : PresentationExportService<IContactLogDetail, IContactLog>, IContactLogPresentationExportService
    {
        public ContactLogPresentationExportService(ICompanyFile companyFile) : base(companyFile)
        {
        }

        protected override void Fill(IContactLog entity, IContactLogDetail view)
        {
            var card = Stored<ICard>(entity.CardId);
            view.RecordId = entity.Id;
            if (card != null)
            {
                view.Name = card.IsIndividual ? card.Name : card.CompanyName;
                view.Name2 = card.Name2;
                view.CardId = card.Identifier;
            }
        }
    }
}
