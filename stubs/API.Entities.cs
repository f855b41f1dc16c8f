// Stand-in for the product's API model (VALNEVIK.Huxley.API.Entities): the entity contracts this layer reads and writes.
// Their instances are the generic entity stand-in (GenericEntity) kept in the company file's store.
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.API.Entities
{
    public enum DefaultAccountSettingType
    {
        ExchangeRateVarianceAccountId
    }

    public enum InvoiceLayoutType
    {
    }

    public enum PurchaseLayoutType
    {
    }

    // Numbered as the account number's first digit (EasyAddAccountService reads it from "^[1-68-9]").
    public enum AccountType
    {
        Asset = 1,
        Liability = 2,
        Equity = 3,
        Income = 4,
        CostOfSales = 5,
        Expense = 6,
        OtherIncome = 8,
        OtherExpense = 9
    }

    public enum SubAccountType
    {
        OtherAsset,
        OtherLiability,
        Equity,
        Income,
        CostOfSales,
        Expense,
        OtherIncome,
        OtherExpense
    }

    public interface IAccount : IAggregateRoot
    {
        SubAccountType SubType { get; set; }
        string Identifier { get; set; }
        string AccountName { get; set; }
        bool IsVisible { get; set; }
        int? TaxCodeId { get; set; }
    }

    public interface ITaxCode : IAggregateRoot
    {
    }

    public interface ICard : IAggregateRoot
    {
        string Identifier { get; set; }
        string Name { get; set; }
        string CompanyName { get; set; }
        bool IsIndividual { get; set; }
    }

    public interface ISellingDetails
    {
        int? TaxCodeId { get; set; }
        int? FreightTaxCodeId { get; set; }
        bool UseCustomerTaxCode { get; set; }
        IMutableAmount CreditLimit { get; }
        int? PriceLevelId { get; set; }
        int? IncomeAccountId { get; set; }
        InvoiceLayoutType InvoiceLayout { get; set; }
    }

    public interface IBuyingDetails
    {
        int? TaxCodeId { get; set; }
        int? FreightTaxCodeId { get; set; }
        bool UseSupplierTaxCode { get; set; }
        IMutableAmount CreditLimit { get; }
        PurchaseLayoutType PurchaseLayout { get; set; }
    }

    public interface ICustomer : ICard
    {
        ISellingDetails SellingDetails { get; }
    }

    public interface ISupplier : ICard
    {
        IBuyingDetails BuyingDetails { get; }
    }

    public interface IEmployee : ICard
    {
    }

    public interface IPersonal : ICard
    {
    }

    public interface IPaymentMethod : IAggregateRoot
    {
    }

    public interface ICurrency : IAggregateRoot
    {
    }

    public interface ICompany : IBusinessObject
    {
    }

    public interface ICompanySettings : IBusinessObject
    {
    }

    public interface IIntCompanySettings : ICompanySettings
    {
        int? DefaultCustomerAccountRecordId { get; set; }
        int DefaultSaleLayout { get; set; }
        int DefaultPurchaseLayout { get; set; }
    }

    public interface ICompanyPreferences : IBusinessObject
    {
    }

    public interface IIntCompanyPreferences : ICompanyPreferences
    {
        int? DefaultCustomerTaxStatusTaxCodeId { get; set; }
        int? DefaultCustomerFreightTaxCodeId { get; set; }
        bool CustomerUseCardTaxCode { get; set; }
        decimal DefaultCreditLimitCustomer { get; set; }
        int? DefaultCustomerPriceLevelId { get; set; }
        int? DefaultSupplierTaxStatusTaxCodeId { get; set; }
        decimal DefaultCreditLimitSupplier { get; set; }
        bool VendorUseCardTaxCode { get; set; }
        int? DefaultSupplierFreightTaxCodeId { get; set; }
        bool UseMultiCurrency { get; set; }
        ICompanySendEmailProfile DefaultSendEmailProfile { get; set; }
        bool PrintOnlinePaymentInvoicePdfAppendix { get; set; }
        bool PrintPaymentSchedulesOnInvoicePdf { get; set; }
    }

    public interface ICompanySendEmailProfile : IBusinessObject
    {
    }

    public interface IAccountingProperties : IBusinessObject
    {
    }

    public interface IDefaultAccountSetting : IBusinessObject
    {
        DefaultAccountSettingType SettingType { get; set; }
        int? AccountId { get; set; }
    }

    public interface IUserPreferences : IBusinessObject
    {
    }

    public interface IUserProperty : IBusinessObject
    {
        string Name { get; set; }
        int UserId { get; set; }
    }

    public interface IUserPropertyInt : IUserProperty
    {
        int? Value { get; set; }
    }

    public interface ICategory : IAggregateRoot
    {
        string Identifier { get; set; }
        string Name { get; set; }
    }

    public interface IComment : IAggregateRoot
    {
        string Title { get; set; }
        string Description { get; set; }
    }

    public interface ICustomList : IAggregateRoot
    {
    }

    public interface ICustomField : IAggregateRoot
    {
    }

    public interface ICustomListValue : IAggregateRoot
    {
        int CustomListId { get; set; }
        string Value { get; set; }
    }

    public interface IPriceLevel : IAggregateRoot
    {
    }

    public interface IJob : IAggregateRoot
    {
        string Identifier { get; set; }
        string Name { get; set; }
    }

    public interface ILocation : IAggregateRoot
    {
        string Identifier { get; set; }
        string Name { get; set; }
        bool IsVisible { get; set; }
        bool CanSell { get; set; }
    }

    public interface IReferralSource : IAggregateRoot
    {
        string Description { get; set; }
    }

    public interface IShippingMethod : IAggregateRoot
    {
        string Description { get; set; }
    }

    public interface ITag : IAggregateRoot
    {
        bool IsSystem { get; set; }
    }

    public interface IIdentifierSequence : IAggregateRoot
    {
    }

    public interface IPeriodicSchedule : IAggregateRoot
    {
        IList<int> Actions { get; }
    }

    public interface ISubPeriodicSchedule : IPeriodicSchedule
    {
    }

    public interface ICashPaymentEventTemplate : IAggregateRoot { }
    public interface ICashReceiptEventTemplate : IAggregateRoot { }
    public interface IGeneralAccountingEventTemplate : IAggregateRoot { }
    public interface ITransferMoneyEventTemplate : IAggregateRoot { }
    public interface ISaleEventTemplate : IAggregateRoot { }
    public interface ISaleOrderTemplate : IAggregateRoot { }
    public interface ISaleQuoteTemplate : IAggregateRoot { }
    public interface IPurchaseEventTemplate : IAggregateRoot { }
    public interface IPurchaseOrderTemplate : IAggregateRoot { }
    public interface IPurchaseQuoteTemplate : IAggregateRoot { }

    public interface ICreateCashPaymentEventFromTemplateAction : ICreateFromTemplateAction { }
    public interface ICreateCashReceiptEventFromTemplateAction : ICreateFromTemplateAction { }
    public interface ICreateGeneralAccountingEventFromTemplateAction : ICreateFromTemplateAction { }
    public interface ICreateTransferMoneyFromTemplateAction : ICreateFromTemplateAction { }
    public interface ICreateSaleEventFromTemplateAction : ICreateFromTemplateAction { }
    public interface ICreateSaleOrderFromTemplateAction : ICreateFromTemplateAction { }
    public interface ICreateSaleQuoteFromTemplateAction : ICreateFromTemplateAction { }
    public interface ICreatePurchaseEventFromTemplateAction : ICreateFromTemplateAction { }
    public interface ICreatePurchaseOrderFromTemplateAction : ICreateFromTemplateAction { }
    public interface ICreatePurchaseQuoteFromTemplateAction : ICreateFromTemplateAction { }
    public interface IPromptUserToCreateCashPaymentEventFromTemplateAction : ICreateFromTemplateAction { }
    public interface IPromptUserToCreateCashReceiptEventFromTemplateAction : ICreateFromTemplateAction { }
    public interface IPromptUserToCreateGeneralAccountingEventFromTemplateAction : ICreateFromTemplateAction { }
    public interface IPromptUserToCreateTransferMoneyFromTemplateAction : ICreateFromTemplateAction { }
    public interface IPromptUserToCreateSaleEventFromTemplateAction : ICreateFromTemplateAction { }
    public interface IPromptUserToCreateSaleOrderFromTemplateAction : ICreateFromTemplateAction { }
    public interface IPromptUserToCreateSaleQuoteFromTemplateAction : ICreateFromTemplateAction { }
    public interface IPromptUserToCreatePurchaseEventFromTemplateAction : ICreateFromTemplateAction { }
    public interface IPromptUserToCreatePurchaseOrderFromTemplateAction : ICreateFromTemplateAction { }
    public interface IPromptUserToCreatePurchaseQuoteFromTemplateAction : ICreateFromTemplateAction { }

    public interface ISaleEvent : IAggregateRoot
    {
        string EventId { get; set; }
        Guid? UID { get; set; }
        DateTime DueDate { get; set; }
        int? OnlinePaymentMethod { get; set; }
        bool? CanApplyBPay { get; set; }
        IList<IInvoicePaymentSchedule> PaymentSchedules { get; }
        decimal GetBalanceDue();
    }

    public interface IInvoicePaymentSchedule : IBusinessObject
    {
        int InstallmentNumber { get; set; }
        string Description { get; set; }
        DateTime? DueDate { get; set; }
        InvoicePaymentScheduleStatus ScheduleStatus { get; set; }
        decimal ReceivableAmount { get; set; }
    }
}
