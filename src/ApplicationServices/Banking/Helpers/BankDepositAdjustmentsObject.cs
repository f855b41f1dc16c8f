/*
 * Holds the editable fee and adjustment parts of a bank deposit. The mapping attributes tie the
 * fee fields to a cash payment event and its line, and the adjustment fields to a cash receipt
 * event and its line. Values arrive either through the setters or through the three-argument
 * constructor, which copies the header fields and the first line of each event. Setters raise a
 * property-changed notification only when the value actually changes. Amounts are exposed as
 * lazily created IMutableAmount wrappers over decimal backing fields. After deserialization, the
 * tax transactions are reread from the stored event lines.
 */
namespace VALNEVIK.Huxley.ApplicationServices.Banking.Helpers
{
	#region namespaces

	using Core;

	using VALNEVIK.Huxley.API.Core;
	using VALNEVIK.Huxley.API.Entities;
	using VALNEVIK.Huxley.API.Entities.Lines;
	using VALNEVIK.Huxley.BusinessLayer.Utilities;
	using VALNEVIK.Huxley.Utilities.Attributes;

	using System;
	using System.Linq;

	using DateTimeEx = System.DateTime;
	using Runtime = System.Runtime;
	using Serialization = System.Runtime.Serialization;
	using ComponentModel = System.ComponentModel;

	#endregion namespaces

	[Serializable]
	public class BankDepositAdjustmentsObject : HelperObjectBase, IBankDepositAdjustments
	{
		/// <summary>
		/// Set only by the constructors that take an account id; the parameterless constructor
		/// leaves it at 0, and there is no setter.
		/// </summary>
		private readonly int _adjustmentsAccountId;
		/// <summary>
		/// The wrapper is not serialized; the fee amount survives serialization only through
		/// _feeAmountD, which the lazy getter's delegates read and write.
		/// </summary>
		[NonSerialized]
		private IMutableAmount _feeAmount;
		private string _feeEventId;
		private DateTimeEx _feeDateOccurred;
		private string _feeMemo;
		private string _feeText01;
		private int? _feeCategoryId;
		private int? _expenseAccountId;
		private int? _feeJobId;
		private ITaxTransaction _feeTaxTransaction;
		/// <summary>
		/// Plain flag with no change notification and no mapping attribute, unlike the mapped
		/// fields.
		/// </summary>
		private bool _validateFeesSection;
		[NonSerialized]
		private IMutableAmount _adjustmentAmount;
		private string _adjustmentEventId;
		private DateTimeEx _adjustmentDateOccurred;
		private string _adjustmentMemo;
		private int? _adjustmentCategoryId;
		private int? _incomeAccountId;
		private ITaxTransaction _adjustmentTaxTransaction;
		private int? _adjustmentJobId;
		private bool _validateAdjustmentSection;
		/// <summary>
		/// Decimal backing values behind the default amount wrappers; these, not the wrappers,
		/// carry the amounts through serialization.
		/// </summary>
		private decimal _feeAmountD;
		private decimal _adjustmentAmountD;
		/// <summary>
		/// First event lines kept by the three-argument constructor so OnDeserialized can reread
		/// their tax transactions; they stay null for the other constructors.
		/// </summary>
		private ICashReceiptEventLineBase _cashReceiptLine;
		private ICashPaymentEventLineBase _cashPaymentLine;

		#region Fee

		[MapPropertyFrom("AdjustmentsAccountId")]
		[HelperPropertyMapping("ICashReceiptEvent.AccountId")]
		public int AdjustmentsAccountId
		{
			get { return _adjustmentsAccountId; }
		}

		[MapPropertyFrom("FeeAmount")]
		[HelperPropertyMapping("ICashPaymentEvent.Amount")]
		public IMutableAmount FeeAmount
		{
			get	
			{
				// After deserialization _feeAmount is null, so the first read builds a fresh
				// wrapper over the restored _feeAmountD, e.g. returning 12.50 if that was
				// serialized.
				return _feeAmount ?? (_feeAmount = new MutableAmount(() => _feeAmountD, _v => _feeAmountD = _v));
			}
			set
			{
				// Both operands are typed as an interface, so this is a reference comparison. A
				// wrapper assigned here replaces the lazy one, and its value is not kept in
				// _feeAmountD.
				if (_feeAmount == value)
				{
					return;
				}

				_feeAmount = value;
				OnPropertyChangedEvent(this, new ComponentModel.PropertyChangedEventArgs("FeeAmount"));
			}
		}

		[MapPropertyFrom("FeeEventId")]
		[HelperPropertyMapping("ICashPaymentEvent.EventId")]
		public string FeeEventId
		{
			get { return _feeEventId; }
			set
			{
				// String equality compares by value, so assigning identical text raises no
				// notification.
				if (_feeEventId == value)
				{
					return;
				}

				_feeEventId = value;
				OnPropertyChangedEvent(this, new ComponentModel.PropertyChangedEventArgs("FeeEventId"));
			}
		}

		[MapPropertyFrom("FeeDateOccurred")]
		[HelperPropertyMapping("ICashPaymentEvent.DateOccurred")]
		public DateTimeEx FeeDateOccurred
		{
			get { return _feeDateOccurred; }
			set
			{
				// DateTime equality compares ticks only, so a value differing only in Kind is
				// treated as unchanged.
				if (_feeDateOccurred == value)
				{
					return;
				}

				_feeDateOccurred = value;
				OnPropertyChangedEvent(this, new ComponentModel.PropertyChangedEventArgs("FeeDateOccurred"));
			}
		}

		[MapPropertyFrom("FeeMemo")]
		[HelperPropertyMapping("ICashPaymentEvent.Memo")]
		public string FeeMemo
		{
			get { return _feeMemo; }
			set
			{
				if (_feeMemo == value)
				{
					return;
				}

				_feeMemo = value;

				OnPropertyChangedEvent(this, new ComponentModel.PropertyChangedEventArgs("FeeMemo"));
			}
		}

		[MapPropertyFrom("FeeText01")]
		[HelperPropertyMapping("ICashPaymentEvent.Text01")]
		public string FeeText01
		{
			get { return _feeText01; }
			set
			{
				if (_feeText01 == value)
				{
					return;
				}

				_feeText01 = value;
				OnPropertyChangedEvent(this, new ComponentModel.PropertyChangedEventArgs("FeeText01"));
			}
		}

		[MapPropertyFrom("FeeCategoryId")]
		[HelperPropertyMapping("ICashPaymentEvent.CategoryId")]
		public int? FeeCategoryId
		{
			get { return _feeCategoryId; }
			set
			{
				// Nullable comparison: null to null counts as equal and returns early, while null
				// to 5 is a change.
				if (_feeCategoryId == value)
				{
					return;
				}

				_feeCategoryId = value;
				OnPropertyChangedEvent(this, new ComponentModel.PropertyChangedEventArgs("FeeCategoryId"));
			}
		}

		public bool ValidateFeesSection
		{
			get { return _validateFeesSection; }
			set
			{
				if (_validateFeesSection == value)
				{
					return;
				}

				_validateFeesSection = value;
			}
		}

		[MapPropertyFrom("ExpenseAccountId")]
		[HelperPropertyMapping("ICashPaymentEventLine.AccountId")]
		public int? ExpenseAccountId
		{
			get { return _expenseAccountId; }
			set
			{
				if (_expenseAccountId == value)
				{
					return;
				}

				_expenseAccountId = value;
				OnPropertyChangedEvent(this, new ComponentModel.PropertyChangedEventArgs("ExpenseAccountId"));
			}
		}

		[MapPropertyFrom("FeeJobId")]
		[HelperPropertyMapping("ICashPaymentEventLine.JobId")]
		public int? FeeJobId
		{
			get { return _feeJobId; }
			set
			{
				if (_feeJobId == value)
				{
					return;
				}

				_feeJobId = value;
				OnPropertyChangedEvent(this, new ComponentModel.PropertyChangedEventArgs("FeeJobId"));
			}
		}

		/// <summary>
		/// Mapped to the line's TaxCodeId even though the property holds a whole ITaxTransaction.
		/// </summary>
		[MapPropertyFrom("FeeTaxTransaction")]
		[HelperPropertyMapping("ICashPaymentEventLine.TaxCodeId")]
		public ITaxTransaction FeeTaxTransaction
		{
			get { return _feeTaxTransaction; }
			set
			{
				if (_feeTaxTransaction == value)
				{
					return;
				}

				_feeTaxTransaction = value;
				OnPropertyChangedEvent(this, new ComponentModel.PropertyChangedEventArgs("FeeTaxTransaction"));
			}
		}

		/// <summary>
		/// Filled from the payment event's Id by the three-argument constructor; only code in the
		/// same assembly can set it.
		/// </summary>
		public int? FeeCPEId
		{
			get;
			internal set;
		}

		#endregion Fee

		#region Adjustment

		[MapPropertyFrom("AdjustmentAmount")]
		[HelperPropertyMapping("ICashReceiptEvent.Amount")]
		public IMutableAmount AdjustmentAmount
		{
			get
			{
				// Same lazy pattern as FeeAmount, backed by _adjustmentAmountD.
				return _adjustmentAmount ?? (_adjustmentAmount = new MutableAmount(() => _adjustmentAmountD, _v => _adjustmentAmountD = _v));
			}
			set
			{
				if (_adjustmentAmount == value)
				{
					return;
				}

				_adjustmentAmount = value;
				OnPropertyChangedEvent(this, new ComponentModel.PropertyChangedEventArgs("AdjustmentAmount"));
			}
		}

		[MapPropertyFrom("AdjustmentEventId")]
		[HelperPropertyMapping("ICashReceiptEvent.EventId")]
		public string AdjustmentEventId
		{
			get { return _adjustmentEventId; }
			set
			{
				if (_adjustmentEventId == value)
				{
					return;
				}

				_adjustmentEventId = value;
				OnPropertyChangedEvent(this, new ComponentModel.PropertyChangedEventArgs("AdjustmentEventId"));
			}
		}

		[MapPropertyFrom("AdjustmentDateOccurred")]
		[HelperPropertyMapping("ICashReceiptEvent.DateOccurred")]
		public DateTimeEx AdjustmentDateOccurred
		{
			get { return _adjustmentDateOccurred; }
			set
			{
				if (_adjustmentDateOccurred == value)
				{
					return;
				}

				_adjustmentDateOccurred = value;
				OnPropertyChangedEvent(this, new ComponentModel.PropertyChangedEventArgs("AdjustmentDateOccurred"));
			}
		}

		[MapPropertyFrom("AdjustmentMemo")]
		[HelperPropertyMapping("ICashReceiptEvent.Memo")]
		public string AdjustmentMemo
		{
			get { return _adjustmentMemo; }
			set
			{
				if (_adjustmentMemo == value)
				{
					return;
				}

				_adjustmentMemo = value;
				OnPropertyChangedEvent(this, new ComponentModel.PropertyChangedEventArgs("AdjustmentMemo"));
			}
		}

		[MapPropertyFrom("AdjustmentCategoryId")]
		[HelperPropertyMapping("ICashReceiptEvent.CategoryId")]
		public int? AdjustmentCategoryId
		{
			get { return _adjustmentCategoryId; }
			set
			{
				if (_adjustmentCategoryId == value)
				{
					return;
				}

				_adjustmentCategoryId = value;
				OnPropertyChangedEvent(this, new ComponentModel.PropertyChangedEventArgs("AdjustmentCategoryId"));
			}
		}

		[MapPropertyFrom("IncomeAccountId")]
		[HelperPropertyMapping("ICashReceiptEventLine.AccountId")]
		public int? IncomeAccountId
		{
			get { return _incomeAccountId; }
			set
			{
				if (_incomeAccountId == value)
				{
					return;
				}

				_incomeAccountId = value;
				OnPropertyChangedEvent(this, new ComponentModel.PropertyChangedEventArgs("IncomeAccountId"));
			}
		}

		[MapPropertyFrom("AdjustmentTaxTransaction")]
		[HelperPropertyMapping("ICashReceiptEventLine.TaxCodeId")]
		public ITaxTransaction AdjustmentTaxTransaction
		{
			get { return _adjustmentTaxTransaction; }
			set
			{
				if (_adjustmentTaxTransaction == value)
				{
					return;
				}

				_adjustmentTaxTransaction = value;
				OnPropertyChangedEvent(this, new ComponentModel.PropertyChangedEventArgs("AdjustmentTaxTransaction"));
			}
		}

		[MapPropertyFrom("AdjustmentJobId")]
		[HelperPropertyMapping("ICashReceiptEventLine.JobId")]
		public int? AdjustmentJobId
		{
			get { return _adjustmentJobId; }
			set
			{
				if (_adjustmentJobId == value)
				{
					return;
				}

				_adjustmentJobId = value;
				OnPropertyChangedEvent(this, new ComponentModel.PropertyChangedEventArgs("AdjustmentJobId"));
			}
		}

		public bool ValidateAdjustmentSection
		{
			get { return _validateAdjustmentSection; }
			set
			{
				if (_validateAdjustmentSection == value)
				{
					return;
				}

				_validateAdjustmentSection = value;
			}
		}

		/// <summary>
		/// Filled from the receipt event's Id by the three-argument constructor; only code in the
		/// same assembly can set it.
		/// </summary>
		public int? AdjustmentCREId
		{
			get;
			internal set;
		}

		#endregion Adjustment

		/// <summary>
		/// Leaves every field at its default, including an account id of 0.
		/// </summary>
		public BankDepositAdjustmentsObject()
		{
		}

		public BankDepositAdjustmentsObject(int accountId)
		{
			_adjustmentsAccountId = accountId;
		}

		/// <summary>
		/// Both events must be non-null, since their members are read directly. Each assignment
		/// below goes through a setter, so change notifications fire during construction.
		/// FeeText01, FeeCategoryId and AdjustmentCategoryId are not copied and stay null.
		/// </summary>
		public BankDepositAdjustmentsObject(
			int accountId,
			ICashPaymentEvent cashPaymentEvent,
			ICashReceiptEvent cashReceiptEvent)
			:
			this(accountId)
		{
			FeeDateOccurred = cashPaymentEvent.DateOccurred;
			FeeEventId = cashPaymentEvent.EventId;
			FeeMemo = cashPaymentEvent.Memo;
			// The getter creates the default wrapper, whose setter delegate assigns _feeAmountD,
			// so this stores the event's amount in the serialized decimal.
			FeeAmount.Value = cashPaymentEvent.Amount.Value;

			FeeCPEId = cashPaymentEvent.Id;

			// Guards First(), which would throw on an empty collection. With no lines, the expense
			// account, job and tax transaction stay null and _cashPaymentLine is not stored.
			if (cashPaymentEvent.Lines.Count > 0)
			{
				var cashPaymentLine = cashPaymentEvent.Lines.First();
				_cashPaymentLine = cashPaymentLine;

				ExpenseAccountId = cashPaymentLine.AccountId;
				FeeJobId = cashPaymentLine.JobId;
				FeeTaxTransaction = cashPaymentLine.TaxTransaction;
			}

			AdjustmentDateOccurred = cashReceiptEvent.DateOccurred;
			AdjustmentEventId = cashReceiptEvent.EventId;
			AdjustmentMemo = cashReceiptEvent.Memo;
			// As with the fee, this writes through the lazy wrapper into _adjustmentAmountD.
			AdjustmentAmount.Value = cashReceiptEvent.Amount.Value;
			AdjustmentCREId = cashReceiptEvent.Id;

			// Only the first receipt line is used; any later lines are ignored. With no lines, the
			// income side stays null.
			if (cashReceiptEvent.Lines.Count > 0)
			{
				var cashReceiptLine = cashReceiptEvent.Lines.First();
				_cashReceiptLine = cashReceiptLine;

				IncomeAccountId = cashReceiptLine.AccountId;
				AdjustmentJobId = cashReceiptLine.JobId;
				AdjustmentTaxTransaction = cashReceiptLine.TaxTransaction;
			}
		}

		#region serialization

		/// <summary>
		/// Runs once the formatter has rebuilt the object graph, so the stored lines are usable
		/// here. Assigning through the setters raises notifications only where the line's tax
		/// transaction is a different reference from the deserialized field. When a line is null,
		/// that side keeps its deserialized value.
		/// </summary>
		[Serialization.OnDeserialized]
		private void OnDeserialized(Serialization.StreamingContext context)
		{
			if (_cashReceiptLine != null)
			{
				AdjustmentTaxTransaction = _cashReceiptLine.TaxTransaction;
			}

			if (_cashPaymentLine != null)
			{
				FeeTaxTransaction = _cashPaymentLine.TaxTransaction;
			}
		}

		#endregion serialization
	}
}
