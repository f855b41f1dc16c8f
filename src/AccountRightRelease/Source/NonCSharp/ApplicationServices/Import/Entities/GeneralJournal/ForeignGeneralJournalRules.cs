using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Cache;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Services.CompanyFile.Accounts;
using VALNEVIK.Huxley.API.Services.CompanyFile.ImportExport;
using VALNEVIK.Huxley.API.Services.CompanyFile.TaxCodes;
using VALNEVIK.Huxley.ApplicationServices.ImportExport.Validation;
using VALNEVIK.Huxley.ValidationFramework;
using VALNEVIK.Huxley.API.Library;
using VALNEVIK.Huxley.API.UI;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities.GeneralJournal
{
	// ReSharper disable once ClassNeverInstantiated.Global
	internal class ForeignGeneralJournalRules<T> : GeneralJournalImportRuleBase<T> where T : class, IAggregateRoot
	{

		public ForeignGeneralJournalRules( ICompanyFile cf,
		                                   GeneralJournalImportService importService)
			: base( cf, importService )
		{
		}

		//////////////////////////////////////////////////////////////////////////////////////
		// Initialisation & Dependency Calculation //////////////////////////////////////////
		/////////////////////////////////////////////////////////////////////////////////////
		public override void InitImportRules()
		{
			base.InitImportRules();
			
			ValidationManager.AddImportRule( ValidationLineAmount, Severity.Error, "AmountForeign", true );
			ValidationManager.AddImportRule( ValidateTaxAmount, Severity.Error, "EffectiveTaxAmountForeign", true );
		}

		protected override bool ValidationLineAmount ( ref string value, ImportRuleArgs e )
		{
			// The balance check covers the whole journal, so it runs only for the header record;
			// line records pass straight through.
			if( !e.IsHeader )
				return true;

			// When the rule is matched to the non-foreign amount field, this foreign-amount check
			// is skipped.
			if( IsMatchedProperty( e, "GeneralJournal_Amount" ) )
				return true;

			// TAX CODE ID
			if( !IsValidTaxCode( e ) )
				return false;

			// Walk through the GJ lines and keep a running total on each side -
			// they should end up equal otherwise report an error.
			decimal debitTotal = 0;
			decimal creditTotal = 0;
			for( int lineIndex = 0; lineIndex < JournalService.GetCount(); lineIndex++ )
			{
				// Any value other than "Y", including an empty one, counts the line as a debit.
				bool isCredit = GetValue( "IsCredit", lineIndex, "" ) == "Y";

				// Make sure that the amount is valid.
				decimal amount;
				string amountStr = GetValue( "AmountForeign", lineIndex, "" );
				// The first unparsable amount stops the walk, and the error names the side the
				// line was on.
				if( ValidateDecimalField( amountStr, out amount ) != FieldStatus.IsValid )
				{
					var errorCode = isCredit ? ValidationCodes.GeneralJournal_Line_CreditAmount : ValidationCodes.GeneralJournal_Line_DebitAmount;
					e.Results.Add( new ValidationResult( errorCode, Severity.Error ) { Severity = Severity.Error} );
					return false;
				}

				var taxAmount = GetDecimalValue( "EffectiveTaxAmountForeign", lineIndex, "0" );
				// Tax is taken off debits and added to credits before comparing. For example, a
				// debit of 110 with tax 10 counts as 100, and a credit of 90 with tax 10 also
				// counts as 100, so they balance.
				debitTotal += isCredit ? decimal.Zero : amount - taxAmount;
				creditTotal += isCredit ? amount + taxAmount : decimal.Zero;
			}

			if( debitTotal != creditTotal )
			{
				e.Results.Add( new ValidationResult( ValidationCodes.GeneralJournal_CreditDebitMismatch, Severity.Error ) { Severity = Severity.Error} );
				return false;
			}

			// Even when the totals balance, the check fails if any result already added carries a
			// code other than None.
			return !e.Results.Any( x => x.Code != ValidationCodes.None );
		}

		protected override Func<int, IList<string>> GetAllAmountValuesFunc
		{
			get { return  c => JournalService.GetAllLineValues( "Amount" ).ToList( c ); }
		}

		/************************************************************************************************/
		/* To override the decimal values check and see what fields are valid or invalid.				*/
		/********************************************************************************************** */
		protected override FieldStatus ValidateDecimalField (string value, out decimal decimalValue)
		{
			// The value must pass the stricter format check before the base parse runs. On failure
			// the output is 0.
			if ( !value.IsValidDecimal( VALID_DECIMAL_FORMAT) )
			{
				decimalValue = 0;
				return FieldStatus.IsInvalid;
			}

			return base.ValidateDecimalField( value, out decimalValue );
		}

		//////////////////////////////////////////////////////////////////////////////////////
		// Validation Rules /////////////////////////////////////////////////////////////////
		/////////////////////////////////////////////////////////////////////////////////////

		//Check that a TaxCode value was imported.
		internal override bool ValidateTaxCodeId(ref string value, ImportRuleArgs e)
		{
			return base.ValidateTaxCodeId(ref value, e);
		}

		// Check the TaxAmount value fits into the correct limits and increment the tax accummulators
		protected override bool ValidateTaxAmount ( ref string value, ImportRuleArgs e )
		{
			if( IsMatchedProperty( e, "GeneralJournal_EffectiveTaxAmount" ) )
				return true;

			if( !IsValidTaxCode( e ) )
				return false;

			// If there's no tax code defined for this line don't process tax amounts
			if ( string.IsNullOrEmpty( GetValue( "TaxCodeId", e.RecordIndex, "" ) ) &&
				string.IsNullOrEmpty( value ) )
			{
				return true;
			}

			return base.ValidateTaxAmount( ref value, e );
		}
	}
}
