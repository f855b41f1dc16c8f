namespace VALNEVIK.Huxley.Services.ImportExport.Import.Entities
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using VALNEVIK.Huxley.API.Core;
    using VALNEVIK.Huxley.API.Entities;
    using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
    using VALNEVIK.Huxley.API.Services.Core;
    using VALNEVIK.Huxley.API.Services.Entities;
    using VALNEVIK.Huxley.ApplicationServices.ImportExport.Import;
    using VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities;
    using VALNEVIK.Huxley.Utilities.ARLive.Account;

    using ServiceModelAccountType = VALNEVIK.Huxley.API.Entities.AccountType;

    using Account = VALNEVIK.Huxley.BusinessLayer.Entities.Account;
    using API = VALNEVIK.Huxley.API;

    /// <summary>
    /// AU Account formatter
    /// </summary>
    internal class AUAccountFormatter : LineImportFormatter<IAccount>
    {
        private bool? _useAlphaAccountidentifier;
        private IDictionary<string, IAccount> _accountMap;
        private IDictionary<ServiceModelAccountType, IAccount> _systemHeaderAccounts;

        /// <summary>
        /// Initialises a new instance of the AUAccountFormatter class
        /// </summary>
        /// <param name="dataCache">Data Cache</param>
        public AUAccountFormatter(IDataCache dataCache)
            : base(dataCache)
        {
        }

        /// <summary>
        /// Sets the data into the entity.
        /// </summary>
        /// <param name="entity">
        /// The entity to which we will set data.
        /// </param>
        /// <param name="data">
        /// The data.
        /// </param>
        /// <param name="mappings">
        /// The field mappings.
        /// </param>
        /// <param name="mode">
        /// The mode.
        /// </param>
        /// <param name="companyFile">
        /// The company File
        /// </param>
        /// <returns>
        /// The entity with all data set.
        /// </returns>
        public override IAccount SetEntity(
            IAccount entity, 
            IEnumerable<IRecord> data, 
            IEnumerable<PropertyMapping> mappings, 
            DuplicateCheckMode mode, 
            ICompanyFile companyFile)
        {
            var record = data.FirstOrDefault();

            foreach (var mapping in mappings)
            {
                decimal tempVal;

                var value = record.Fields[mapping.ColumnNumber];

                switch (mapping.Property)
                {
                    case "AccountNumber":
                        if (value.Length > 0)
                        {
                            entity.Identifier = this.UseAlphaAccountidentifier(companyFile) || value.Length == 1
                                                ? value
                                                : AccountUtility.GetFormattedAccountNumber(value);
                        }

                        break;
                    case "IsHeader":
                        entity.IsHeader = !string.IsNullOrEmpty(value);
                        break;
                    case "OpeningBalance":
                        if (!decimal.TryParse(value, System.Globalization.NumberStyles.Currency, null, out tempVal))
                        {
                            continue;
                        }

                        entity.OpeningBalance.Value = tempVal;
                        break;
                    case "AccountType":
                        if (string.IsNullOrEmpty(value))
                        {
                            continue;
                        }

                        API.Entities.SubAccountType subAccountType = SubAccountType.Asset;
                        var itemName = Enum.GetNames(typeof(SubAccountType)).Contains(value);
                        var isParsed = Enum.TryParse(value, out subAccountType);
                        if (!itemName || !isParsed)
                        {
                            continue;
                        }

                        entity.SubType = subAccountType;
                        break;
                    case "IsInActive":
                        // Allow empty value as default state is visible
                        entity.IsVisible = value.Length == 0 || value == "N";
                        break;
                    case "BankingDetails.CreateBankFile":
                        if (entity.BankingDetails == null)
                        {
                            continue;
                        }

                        entity.BankingDetails.CreateBankFile = value.Length > 0 && value != "N";
                        break;
                    case "BankingDetails.BankCode":
                        if (entity.BankingDetails == null)
                        {
                            continue;
                        }

                        entity.BankingDetails.BankCode = value;
                        break;
                    case "BankingDetails.BankDetails.BankAccountNumber":
                        if (entity.BankingDetails == null)
                        {
                            continue;
                        }

                        entity.BankingDetails.BankDetails.AccountNumber = value;
                        break;
                    case "BankingDetails.BankDetails.BankAccountName":
                        if (string.IsNullOrEmpty(value))
                        {
                            continue;
                        }

                        value = value.ToUpper();

                        if (entity.BankingDetails == null)
                        {
                            continue;
                        }

                        entity.BankingDetails.BankDetails.AccountName = value;
                        break;
                    case "BankingDetails.IncludeSelfBalancingTransaction":
                        if (entity.BankingDetails == null)
                        {
                            continue;
                        }

                        entity.BankingDetails.IncludeSelfBalancingTransaction = value.Length > 0 && value != "N";
                        break;
                    case "ReportSubtotal":
                        entity.ReportSubtotal = value.Length > 0 && value != "N";
                        break;
                    case "ClassificationForStatementOfCashFlow":
                        var classification = this.CashFlowClassificationParse(value);
                        if (!classification.HasValue
                            || entity.IsHeader
                            || entity.SubType == API.Entities.SubAccountType.Equity
                            || entity.SubType == API.Entities.SubAccountType.GST
                            || entity.SubType == API.Entities.SubAccountType.PAYG
                            || entity.SubType == API.Entities.SubAccountType.PAYGWHT
                            ||  this.IsCurrentEarningsAccount(entity, companyFile))
                        {
                            // skip
                            continue;
                        }

                        entity.ClassificationForStatementOfCashFlow = classification.Value;
                        break;
                    case "TaxCodeId":
                        if (value.Length == 0)
                        {
                            continue;
                        }

                        var taxHelper = new TaxCodeHelper(this.Cache.GetItemMap<API.Entities.ITaxCode>());
                        var taxCode = taxHelper.GetTaxCodeByCode(value);
                        if (taxCode == null)
                        {
                            continue;
                        }

                        entity.TaxCodeId = taxCode.Id;
                        break;
                    case "BankingDetails.CompanyTradingName":
                        if (string.IsNullOrEmpty(value))
                        {
                            continue;
                        }

                        value = value.ToUpper();

                        SetProperty(entity, mapping.Property, value);
                        break;
                    case "ParentAccountIdentifier":
                        if (!this.UseAlphaAccountidentifier(companyFile))
                        {
                            continue;
                        }

                        entity = this.SetParentAndLevel(entity, value);
                        break;
                    case "LastChequeNumber":
                        break;
                    case "CurrencyId":
                        break;
                    default:
                        SetProperty(entity, mapping.Property, value);
                        break;
                }
            }

            // Using a alpha account identifier set..
            if (this.UseAlphaAccountidentifier(companyFile) && entity.IsNew)
            {
                // .if there is no parent account id...
                if (!entity.ParentAccountId.HasValue)
                {
                    // ..set the parent to one of the system header accounts
                    entity = this.SetParentAndLevel(entity);
                }
            }

            return entity;
        }

        private bool IsCurrentEarningsAccount(IAccount account, ICompanyFile companyFile)
        {
            var currentEarningAccountSetting = companyFile.DefaultAccountSettingsService.GetDefaultAccounts()
                .FirstOrDefault(x => x.SettingType == DefaultAccountSettingType.CurrentEarningsAccount);
            if (currentEarningAccountSetting != null && currentEarningAccountSetting.AccountId != null)
            {
                var currentEarningAccount = companyFile.Application.CreateService<IAccountService>(companyFile).GetItemById((int)currentEarningAccountSetting.AccountId);
                return account.Identifier == currentEarningAccount.Identifier;
            }

            return false;
        }

        private CashFlowClassification? CashFlowClassificationParse(string value)
        {
            switch (value.ToUpper())
            {
                case "O":
                    return CashFlowClassification.OperatingActivities;
                case "I":
                    return CashFlowClassification.InvestingActivities;
                case "F":
                    return CashFlowClassification.FinancingActivities;
                default:
                    return null;
            }
        }

        /// <summary>
        /// The Use alpha account identifier.
        /// </summary>
        /// <param name="cf">
        /// The company file.
        /// </param>
        /// <returns>
        /// If using Alpha Account Identifier then true, otherwise false.
        /// </returns>
        protected bool UseAlphaAccountidentifier(ICompanyFile cf)
        {
            if (!this._useAlphaAccountidentifier.HasValue)
            {
                var cpService = cf.Application.CreateService<ICompanyPreferencesService>(cf);

                this._useAlphaAccountidentifier = cpService.GetPreferences().UseAlphaAccountIdentifier;
            }

            return this._useAlphaAccountidentifier.Value;
        }

        /// <summary>
        /// Gets AccountMap.
        /// </summary>
        private IDictionary<string, IAccount> AccountMap
        {
            get
            {
                if (this._accountMap == null)
                {
                    this._accountMap = this.Cache.GetItemList<IAccount>().Where(a => !string.IsNullOrEmpty(a.Identifier) && a.Level < 4).ToDictionary(a => a.Identifier, a => a); ;
                }

                return this._accountMap;
            }
        }

        /// <summary>
        /// This is a mapping of System account type to 
        /// immutable system account 
        /// </summary>
        private IDictionary<ServiceModelAccountType, IAccount> SystemHeaderAccounts
        {
            get
            {
                if (this._systemHeaderAccounts == null)
                {
                    this._systemHeaderAccounts = this.Cache.GetItemList<IAccount>().Where(a => a.IsSystem && a.IsImmutable && a.Level == 1).ToDictionary(a => a.AccountType, a => a);
                }

                return this._systemHeaderAccounts;
            }
        }

        private IAccount SetParentAndLevel(IAccount entity, string parentAccountIdentifier = "")
        {
            var parentAccount = this.AccountMap.ContainsKey(parentAccountIdentifier) ? this.AccountMap[parentAccountIdentifier] : this.SystemHeaderAccounts[entity.AccountType];
            var account = (Account)entity;
            account.ParentPtr = parentAccount.Id;
            account.ChartLevel = (short)(parentAccount.Level + 1);
            return entity;
        }

        /// <summary>
        /// Updates the account to identifier
        /// </summary>
        /// <param name="acc">the account to add</param>
        public void AddOrUpdateAccountToIdentifilerMapping(IAccount acc)
        {
            this.AccountMap[acc.Identifier] = acc;
            this.Cache.AddOrUpdateItem(acc);
        }
    }
}
