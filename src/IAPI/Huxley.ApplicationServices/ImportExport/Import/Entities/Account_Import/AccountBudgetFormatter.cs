/*
 * Turns one import record's mapped budget columns into monthly budget entries for an account, for
 * both the current and the next financial year. SetEntity reads the financial year's start from
 * the company file and calls SetAccountBudgetValues once per year prefix. That method gets
 * period-to-amount pairs from ParseMappedBudgetValues, maps each period to a calendar year and
 * month, and saves the amount through the budget service. HasMappedValues uses the same parsing to
 * report whether a record holds any nonzero budget amount.
 */
namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Linq;
	using API;
	using API.Core;
	using API.ImportExport;
	using API.Services.Core;
	using API.Services.CompanyFile.ImportExport;
	using API.Services.Entities;
	using API.Entities;

    internal class AccountBudgetFormatter : LineImportFormatter<IAccount>
    {
		public static readonly string PROPERTY_PREFIX_THISYEAR = "Budgets.ThisYearPeriod";
		public static readonly string PROPERTY_PREFIX_NEXTYEAR = "Budgets.NextYearPeriod";

		public AccountBudgetFormatter( IDataCache dataCache ) : base( dataCache )
		{
		}

        public override IAccount SetEntity(IAccount account, IEnumerable<IRecord> data, IEnumerable<PropertyMapping> mappings, DuplicateCheckMode mode, ICompanyFile companyFile)
        {
            // Only the first record is read; any further records in data are ignored.
            var firstRecord = data.FirstOrDefault();

            int financialYear = companyFile.AccountingProperties.StartOfFinancialYear.Year;
			int firstMonthofFY = companyFile.AccountingProperties.StartOfFinancialYear.Month;

			var accountBudgetService = companyFile.Application.CreateService<IAccountBudgetService>( companyFile );

			SetAccountBudgetValues( firstRecord, mappings, mode, account, accountBudgetService, financialYear, PROPERTY_PREFIX_THISYEAR, firstMonthofFY );
			// Next year's periods count from the same start month, one calendar year later.
			SetAccountBudgetValues( firstRecord, mappings, mode, account, accountBudgetService, financialYear + 1, PROPERTY_PREFIX_NEXTYEAR, firstMonthofFY );

            return account;
        }

		private void SetAccountBudgetValues( IRecord record, IEnumerable<PropertyMapping> mappings, DuplicateCheckMode mode, IAccount account, IAccountBudgetService accountBudgetService, int year, string yearPrefix, int firstMonthofFY )
		{
			foreach ( KeyValuePair<int, decimal> valuePair in ParseMappedBudgetValues( mappings, record, yearPrefix ) )
			{
                // A period whose month (startFYMonth+periodNumber-1) runs past December
                // falls into the following calendar year.
				bool addBudgetToNextYear = firstMonthofFY - 1 + valuePair.Key > 12;

                int currentFYear = addBudgetToNextYear ? year + 1 : year;

                // Example: with a July start (7) and period 8, 7 - 1 + 8 = 14, which is past 12,
                // so the entry lands in February (14 - 12 = 2) of year + 1.
                int currentMonth = addBudgetToNextYear ? firstMonthofFY - 1 + valuePair.Key - 12 : firstMonthofFY - 1 + valuePair.Key;

				var accountBudget = accountBudgetService.GetItemByKey( new AccountBudgetKey( account.Id, currentFYear, currentMonth ) );

				// An existing budget is replaced only in Overwrite mode; in any other mode it is
				// left as is. A new one is always written.
				if ( !accountBudget.IsNew )
				{
					if ( mode == DuplicateCheckMode.Overwrite )
					{
						accountBudget.Amount = valuePair.Value;
						accountBudgetService.Update( accountBudget );
					}
				}
				else
				{
					accountBudget.Amount = valuePair.Value;
					accountBudgetService.Update( accountBudget );
				}
			}
		}


        private static Dictionary<int, decimal> ParseMappedBudgetValues( IEnumerable<PropertyMapping> mappings, IRecord record, string yearPrefix )
        {
            var valuePairs = new Dictionary<int, decimal>();

            foreach ( var mapping in mappings.Where( m => m.Property.StartsWith( yearPrefix ) ) )
            {
                int period = 0;
                decimal amount;

                // The text after the prefix must parse as an int, so "Budgets.ThisYearPeriod3"
                // gives period 3. The amount is parsed with currency style in the current culture.
                // A mapping that fails either parse is skipped without error.
                if ( int.TryParse( mapping.Property.Substring( yearPrefix.Length ), out period ) && decimal.TryParse( record.Fields[mapping.ColumnNumber], NumberStyles.Currency, null, out amount ) )
                {
					// Two mappings that yield the same period number make Add throw an
					// ArgumentException.
					valuePairs.Add( period, amount );
                }
            }

			return valuePairs;
        }

		public static bool HasMappedValues( IEnumerable<PropertyMapping> mappings, IRecord record, string yearPrefix )
		{
			Dictionary<int, decimal> valuePairs = ParseMappedBudgetValues( mappings, record, yearPrefix );

			if ( valuePairs.Count > 0 )
			{
				// A record whose parsed amounts are all zero counts as having no budget values.
				return valuePairs.Any( x => x.Value != 0M );
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Checks this year's columns first and then next year's, returning true if either has a
		/// nonzero amount.
		/// </summary>
		public static bool HasMappedValues( IEnumerable<PropertyMapping> mappings, IRecord record )
		{
			Dictionary<int, decimal> valuePairs = ParseMappedBudgetValues( mappings, record, PROPERTY_PREFIX_THISYEAR );

			if ( valuePairs.Count > 0 )
			{
				if ( valuePairs.Any( x => x.Value != 0M ) )
				{
					return true;
				}
			}

			valuePairs = ParseMappedBudgetValues( mappings, record, PROPERTY_PREFIX_NEXTYEAR );

			if ( valuePairs.Count > 0 )
			{
				return valuePairs.Any( x => x.Value != 0M );
			}

			return false;
		}
    }
}
