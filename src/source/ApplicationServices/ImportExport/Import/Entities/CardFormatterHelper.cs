/*
 * Applies one imported row's column values, named by property, to a customer, supplier or employee
 * card. A caller builds the helper around the card, calls SetPropertyValue once per column, then
 * calls UpdateEntityValues. SetPropertyValue tries the columns shared by all card types first,
 * then falls through to a per-type method, which in turn tries the shared selling/buying, payment
 * and bank-detail setters; it returns false when none of them claims the name. Simple values go
 * straight onto the card or its detail objects. Tags, custom lists, custom fields and street lines
 * are held in the helper and reach the card only through UpdateEntityValues, and the name is only
 * held for the caller to read.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.Services.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.ImportExport.Import.Entities
{
	/// <summary>
	/// Holds the per-row state between SetPropertyValue calls and UpdateEntityValues, so one
	/// instance serves exactly one card.
	/// </summary>
	internal class CardFormatterHelper
	{
		private ICard _entity;
		/// <summary>
		/// Five address slots, with slot 0 for address 1; the constructor fills every slot so that
		/// any Address1 to Address5 column has a target.
		/// </summary>
		private List<IAddress> _addresses = new List<IAddress>();
		/// <summary>
		/// Street text per slot, kept as four separate lines and joined into Street only in
		/// SetEntityAddresses.
		/// </summary>
		private List<AddressLine> _addressLines = new List<AddressLine>();
		private readonly Regex _regexAddress = new Regex("^Address(?<index>[1-5])(?<type>[a-zA-Z]+)(?<line>[0-9]{0,2})$");

		private ISAPICompanyFile _companyFile;
		private IIntCardService _cardServ;

		public CardFormatterHelper(ISAPICompanyFile companyFile, ICard entity)
			: this(companyFile, entity, null)
		{
		}

		/// <summary>
		/// Seeds every buffer from the card's current values, so columns missing from the import
		/// leave existing data in place when UpdateEntityValues writes the buffers back.
		/// </summary>
		public CardFormatterHelper(ISAPICompanyFile companyFile, ICard entity, IIntCardService cardServ)
		{
			_entity = entity;
			_cardServ = cardServ;
			_companyFile = companyFile;
			// When no card service is passed in, one is created from the company file; it supplies
			// blank addresses, images, pay allocations and custom field values.
			if (_cardServ == null)
				_cardServ = companyFile.Application.CreateService<IIntCardService>(companyFile);

			int counter = 0;
			// Custom list values are copied in the card's own order; the CustomList1-3 columns
			// later overwrite these positions.
			PropertyValueCustomList = new string[3] { "", "", "" };
			foreach (var key in entity.CustomListValues)
				PropertyValueCustomList[counter++] = key.ToString();

			PropertyValueCustomField = new string[3] { "", "", "" };
			// Custom field values are placed by their own Index, so a field with Index 2 fills the
			// third slot whatever its order in the collection.
			foreach (var customFieldValue in entity.CustomFieldValues)
				PropertyValueCustomField[customFieldValue.Index] = customFieldValue.Value;

			// Always builds five slots. Existing addresses are taken by position; any position
			// beyond the card's count, or holding null, gets a blank address from the service.
			for (int counter1 = 0; counter1 <= 4; counter1++)
			{
				IAddress add = null;
				var addressLine = new AddressLine();

				if (entity.Addresses.Count > counter1)
				{
					add = entity.Addresses.ElementAt(counter1).Value;
					if (add != null && !String.IsNullOrEmpty(add.Street))
					{
						string[] linesInAdd = add.Street.Split('\n');
						int counterAdd = 1;
						foreach (var lineInAdd in linesInAdd)
						{
							addressLine.SetAddressLine(counterAdd++, lineInAdd.TrimEnd('\r'));
						}
					}


				}
				if (add == null)
				{
					add = _cardServ.GetNewAddress();
					addressLine = new AddressLine();
				}
				_addresses.Add(add);
				_addressLines.Add(addressLine);
			}
		}

		/// <summary>
		/// Set from the Name column but not written to the card by this helper; callers read it
		/// themselves.
		/// </summary>
		public string PropertyValueName
		{
			get;
			private set;
		}

		/// <summary>
		/// Raw Tags column text, resolved against the tag service in SetEntityTag.
		/// </summary>
		public string PropertyValueTag
		{
			get;
			private set;
		}

		public string[] PropertyValueCustomList
		{
			get;
			private set;
		}

		public string[] PropertyValueCustomField
		{
			get;
			private set;
		}

		public IEnumerable<IAddress> PropertyValueAddresses
		{
			get { return _addresses; }
		}

		/// <summary>
		/// Returns true when some setter recognised the column, even if its value was blank or
		/// unparsable and nothing changed. Common columns are checked before type-specific ones, so
		/// a shared name never reaches the per-type methods.
		/// </summary>
		public bool SetPropertyValue(string propertyName, string value)
		{
			if (SetCommonPropertyValue(propertyName, value))
				return true;

			switch (_entity.Type)
			{
				case CardType.Customer:
					return SetCustomerPropertyValue(propertyName, value);
				case CardType.Supplier:
					return SetSupplierPropertyValue(propertyName, value);
				case CardType.Employee:
					return SetEmployeePropertyValue(propertyName, value);
				default:
					return false;
			}
		}

		private bool SetCommonPropertyValue(string propertyName, string value)
		{
			switch (propertyName)
			{
				case "Name":
					PropertyValueName = value;
					return true;
				case "Name2":
					_entity.Name2 = value;
					return true;
				case "CardId":
					SetStringValue(value, v => _entity.Identifier = v);
					return true;
				case "IsVisible":
					// The converter returns false for "Y", so a trimmed, case-insensitive "y"
					// hides the card and any other non-empty text makes it visible; an empty value
					// leaves visibility unchanged.
					SetBoolValue(value, s => s.ToUpper().Trim() != "Y", v => _entity.IsVisible = v);
					return true;
				case "CardImage":
					// Images are stored only for cards that already have an id. The file is loaded
					// from the path given in the value, and any load failure is ignored.
					if (!_entity.IsNew)
					{
						ICardImage cardImage = _cardServ.GetNewCardImage(_entity.Id);
						if (TryGetImage(value, cardImage))
							_cardServ.SetCardImage(cardImage);
					}
					return true;
				case "Notes":
					_entity.Notes = value;
					return true;
				case "AssignedCurrencyId":
					if (!string.IsNullOrEmpty(value))
						_entity.AssignedCurrencyId = value.ToInteger();
					return true; //Leave assigned currency to company file if we have not imported this value.
				// Accepted so it counts as handled, but the value is never applied.
				case "RecordId":
					return true;
				case "Tags":
					PropertyValueTag = value;
					return true;
				case "CustomList1":
					PropertyValueCustomList[0] = value;
					return true;
				case "CustomList2":
					PropertyValueCustomList[1] = value;
					return true;
				case "CustomList3":
					PropertyValueCustomList[2] = value;
					return true;
				case "CustomField1":
					PropertyValueCustomField[0] = value;
					return true;
				case "CustomField2":
					PropertyValueCustomField[1] = value;
					return true;
				case "CustomField3":
					PropertyValueCustomField[2] = value;
					return true;
				default:
					// Any other name is tried as an address column; a name that does not match the
					// pattern is reported as unhandled.
					int addressIndex;
					string addressType;
					int addressLine;
					if (ParseAddressProperty(propertyName, out addressIndex, out addressType, out addressLine))
					{
						SetAddressProperty(value, addressIndex, addressType, addressLine);
						return true;
					}
					return false;
			}
		}

		private bool SetCustomerPropertyValue(string propertyName, string value)
		{
			// Casts to ICustomer because SetPropertyValue only routes here for customer cards.
			var sellingDetails = (_entity as ICustomer).SellingDetails;
			switch (propertyName)
			{
				case "ChargeForLatePayment":
					SetDoubleValue(value, x => sellingDetails.CreditTerms.ChargeForLatePayment = x);
					return true;
				case "PriceLevelId":
					SetIntValue(value, x =>
						{
							// Only price levels 1 to 6 are applied; 0, 7 or a negative number is
							// silently ignored.
							if ((x > 0) && (x <= 6))
								sellingDetails.PriceLevelId = x;
						});
					return true;
				case "SalesPersonId":
				// Both column names are parsed as a numeric id, so a non-numeric salesperson name
				// leaves the value unchanged.
				case "SalesPersonName":
					SetIntValue(value, x => sellingDetails.SalesPersonId = x);
					return true;
				case "AccountId":
					SetIntValue(value, x => sellingDetails.IncomeAccountId = x);
					return true;
				case "UseTaxCode":
					SetBoolValue(value, s => s == "Y", v => sellingDetails.UseCustomerTaxCode = v);
					return true;
				case "Comment":
					SetIntValue(value, x => sellingDetails.SaleCommentId = x);
					return true;
				case "LayoutType":
					SetIntValue(value, x => sellingDetails.InvoiceLayout = (InvoiceLayoutType)x);
					return true;
				case "DeliveryType":
					SetIntValue(value, x => sellingDetails.InvoiceDelivery = (DocumentAction)x);
					return true;
				default:
					// Falls through the shared setters in turn: credit and tax terms first, then
					// payment details, then bank details read from the same payment details
					// object.
					if (SetSellingBuyingDetailsPropertyValue(sellingDetails, propertyName, value))
						return true;
					if (SetPaymentDetailsPropertyValue((_entity as ICustomer).PaymentDetails, propertyName, value))
						return true;
					if (SetBankDetailsPropertyValue((_entity as ICustomer).PaymentDetails, propertyName, value))
						return true;
					return false;
			}
		}

		private bool SetSupplierPropertyValue(string propertyName, string value)
		{
			var buyingDetails = (_entity as ISupplier).BuyingDetails;
			var paymentDetails = (_entity as ISupplier).PaymentDetails;
			switch (propertyName)
			{
				case "AccountId":
					SetIntValue(value, x => buyingDetails.ExpenseAccountId = x);
					return true;
				case "UseTaxCode":
					SetBoolValue(value, s => s == "Y", v => buyingDetails.UseSupplierTaxCode = v);
					return true;
				case "Comment":
					SetIntValue(value, x => buyingDetails.PurchaseCommentId = x);
					return true;
				case "LayoutType":
					SetIntValue(value, x => buyingDetails.PurchaseLayout = (PurchaseLayoutType)x);
					return true;
				case "DeliveryType":
					SetIntValue(value, x => buyingDetails.PurchaseDelivery = (DocumentAction)x);
					return true;
				case "CostPerHour":
					SetDecimalValue(value, x => buyingDetails.CostPerHour.Value = x);
					return true;
				case "RemittanceMethod":
					// Single-letter codes: P print, E email, B both, A none. Any other letter is
					// ignored but still reported as handled.
					if (!string.IsNullOrEmpty(value) && paymentDetails != null)
					{
						switch (value)
						{
							case "P":
								paymentDetails.RemittanceMethod = DocumentAction.Print;
								break;
							case "E":
								paymentDetails.RemittanceMethod = DocumentAction.Email;
								break;
							case "B":
								paymentDetails.RemittanceMethod = DocumentAction.Both;
								break;
							case "A":
								paymentDetails.RemittanceMethod = DocumentAction.None;
								break;
						}
					}
					return true;
				case "RemittanceAddress":
					SetStringValue(value, x =>
									      	{
												// Uses the remittance method already on the card, so
												// when RemittanceMethod and RemittanceAddress arrive
												// in the same row, the method column must be applied
												// first for the address to take effect.
												DocumentAction rm = paymentDetails.RemittanceMethod;
												if ((rm == DocumentAction.Email) || (rm == DocumentAction.Both))
													paymentDetails.Email = x;
									      	});
					return true;
				default:
					if (SetSellingBuyingDetailsPropertyValue(buyingDetails, propertyName, value))
						return true;
					if (SetPaymentDetailsPropertyValue((_entity as ISupplier).RefundDetails, propertyName, value))
						return true;
					if (SetBankDetailsPropertyValue((_entity as ISupplier).PaymentDetails.BankDetails, propertyName, value))
						return true;
					return false;
			}
		}

		private bool SetEmployeePropertyValue(string propertyName, string value)
		{
			IEmployeePayAllocation empPayAllocation = null;
			var employee = _entity as IEmployee;
			// Banking details live on the first pay allocation. When the employee has none, a new
			// one is added under key 1 and read back from the collection before use.
			if (employee != null && employee.PayAllocations != null && employee.PayAllocations.Count > 0)
				empPayAllocation = employee.PayAllocations.First().Value;
			else
			{
				empPayAllocation = _cardServ.GetNewEmployeePayAllocation();
				employee.PayAllocations.Add(1, empPayAllocation);
				empPayAllocation = employee.PayAllocations.First().Value;
			}
			switch (propertyName)
			{
				case "Detail1":
					if ((empPayAllocation != null) && (empPayAllocation.BankingDetails != null))
						empPayAllocation.BankingDetails.Detail1 = value;
					return true;
				case "Detail2":
					if ((empPayAllocation != null) && (empPayAllocation.BankingDetails != null))
						empPayAllocation.BankingDetails.Detail2 = value;
					return true;
				case "Detail3":
					if ((empPayAllocation != null) && (empPayAllocation.BankingDetails != null))
						empPayAllocation.BankingDetails.Detail3 = value;
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Shared by customer selling and supplier buying details, writing by property path string
		/// such as "CreditTerms.PaymentType", so one column list serves both detail types.
		/// </summary>
		private bool SetSellingBuyingDetailsPropertyValue(object details, string propertyName, string value)
		{
			switch (propertyName)
			{
				case "BillingRate":
					SetDecimalValue(value, x => details.SetPropertyValue("BillingRate", x));
					return true;
				case "PaymentType":
					SetIntValue(value, x => details.SetPropertyValue("CreditTerms.PaymentType", (TermsPaymentType)x));
					return true;
				case "NumberOfDaysForDiscount":
					SetIntValue(value, x => details.SetPropertyValue("CreditTerms.NumberOfDaysForDiscount", x));
					return true;
				case "NumberOfDaysForBalanceDue":
					SetIntValue(value, x => details.SetPropertyValue("CreditTerms.NumberOfDaysForBalanceDue", x));
					return true;
				case "DiscountForEarlyPayment":
					SetDoubleValue(value, x => details.SetPropertyValue("CreditTerms.DiscountForEarlyPayment", x));
					return true;
				case "TaxCodeId":
					SetIntValue(value, x => details.SetPropertyValue("TaxCodeId", x));
					return true;
				case "CreditLimit":
					SetDecimalValue(value, x => details.SetPropertyValue("CreditLimit", x));
					return true;
				case "TaxIDNumber":
					SetStringValue(value, x => details.SetPropertyValue("TaxIdNumber", x));
					return true;
				case "VolumeDiscountRate":
					SetDoubleValue(value, x => details.SetPropertyValue("VolumeDiscountRate", x));
					return true;
				case "ABNNumber":
					// An ABN with exactly 11 digits once spaces are removed is regrouped 2-3-3-3,
					// e.g. "12345678901" becomes "12 345 678 901". Other lengths are passed
					// through unchanged.
					if (!string.IsNullOrEmpty(value) && (value.Replace(" ", string.Empty).Length == 11))
						value = value.Replace(" ", string.Empty).Insert(2, " ").Insert(6, " ").Insert(10, " ");
					SetStringValue(value, x => details.SetPropertyValue("ABN.Number", x, true));
					return true;
				case "ABNBranch":
					SetStringValue(value, x => details.SetPropertyValue("ABN.Branch", x, true));
					return true;
				case "ShippingMethodId":
					SetIntValue(value, x => details.SetPropertyValue("ShippingMethodId", x));
					return true;
				case "PrintedForm":
					SetStringValue(value, x => details.SetPropertyValue("PrintedForm", x));
					return true;
				case "FreightTaxCodeId":
					SetIntValue(value, x => details.SetPropertyValue("FreightTaxCodeId", x));
					return true;
				case "Memo":
					SetStringValue(value, x => details.SetPropertyValue("Memo", x));
					return true;
				case "ReportTaxablePayments":
					// The boolean comes from the parser rather than from the raw text. An invalid
					// value leaves the setting alone but the column still counts as handled.
					var taxablePaymentsParser = CardSupplierImportReportTaxablePaymentsParser.Parse(value);
					if (taxablePaymentsParser.IsValid)
						SetBoolValue(value, x => taxablePaymentsParser.MarkReportTaxablePayments, 
							b => details.SetPropertyValue("TaxablePaymentsReporting", b));
					return true;
				default:
					return false;
			}
		}

		private bool SetPaymentDetailsPropertyValue(object details, string propertyName, string value)
		{
			switch (propertyName)
			{
				case "PaymentMethodId":
					SetIntValue(value, x => details.SetPropertyValue("PaymentMethodId", x));
					return true;
				case "PaymentNotes":
					SetStringValue(value, x => details.SetPropertyValue("Notes", x));
					return true;
				case "CardNumber":
					// Only the last four characters are kept, uppercased, e.g. "ABCD1234efgh" is
					// stored as "EFGH".
					if (value.Length > 4)
						value = value.Substring(value.Length - 4, 4);
					SetStringValue(value.ToUpper(), x => details.SetPropertyValue("CardNumber", x));
					return true;
				case "CardExpiry":
					SetStringValue(value, x => details.SetPropertyValue("CardExpiry", x));
					return true;
				case "CardName":
					SetStringValue(value, x => details.SetPropertyValue("CardName", x));
					return true;
				default:
					return false;
			}
		}

		private bool SetBankDetailsPropertyValue(object details, string propertyName, string value)
		{
			switch (propertyName)
			{
				case "BankNumber":
					SetStringValue(value, x => details.SetPropertyValue("BankNumber", x));
					return true;
				case "AccountNumber":
					SetStringValue(value, x => details.SetPropertyValue("AccountNumber", x));
					return true;
				case "AccountName":
					// Account name and the three detail fields are uppercased before being stored;
					// blank values are still skipped by SetStringValue.
					SetStringValue(value.ToUpper(), x => details.SetPropertyValue("AccountName", x));
					return true;
				case "Detail1":
					value = value.ToUpper();
					SetStringValue(value, x => details.SetPropertyValue("Detail1", x));
					return true;
				case "Detail2":
					value = value.ToUpper();
					SetStringValue(value, x => details.SetPropertyValue("Detail2", x));
					return true;
				case "Detail3":
					value = value.ToUpper();
					SetStringValue(value, x => details.SetPropertyValue("Detail3", x));
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// Must run after every SetPropertyValue call for the row, since it flushes the buffered
		/// addresses, tags, custom fields and custom lists onto the card.
		/// </summary>
		public void UpdateEntityValues()
		{
			SetEntityAddresses();
			SetEntityTag();
			SetEntityCustomFieldValues();
			SetEntityCustomListValues();
		}

		#region Addresses

		/// <summary>
		/// The index has already been limited to 1-5 by the regex, so the minus-one slot lookup
		/// stays inside the five prebuilt slots.
		/// </summary>
		private void SetAddressProperty(string value, int addressIndex, string addressType, int addressLine)
		{
			switch (addressType)
			{
				case "Line":
					// Line numbers map to the four AddressLine slots, e.g. Address1Line2 sets slot
					// 2 of address 1.
					_addressLines[addressIndex - 1].SetAddressLine(addressLine, value);
					break;
				case "City":
					_addresses[addressIndex - 1].City = value;
					break;
				case "State":
					_addresses[addressIndex - 1].State = value;
					break;
				case "Postcode":
					_addresses[addressIndex - 1].PostalCode = value;
					break;
				case "Country":
					_addresses[addressIndex - 1].Country = value;
					break;
				case "Phone":
					// The trailing digit chooses Phone01 to Phone03; any other number, or none, is
					// ignored.
					switch (addressLine)
					{
						case 1:
							_addresses[addressIndex - 1].Phone01 = value;
							break;
						case 2:
							_addresses[addressIndex - 1].Phone02 = value;
							break;
						case 3:
							_addresses[addressIndex - 1].Phone03 = value;
							break;
					}
					break;
				case "Fax":
					_addresses[addressIndex - 1].Fax = value;
					break;
				case "Email":
					_addresses[addressIndex - 1].Email = value;
					break;
				case "WebAddress":
					_addresses[addressIndex - 1].WebAddress = value;
					break;
				case "Salutation":
					_addresses[addressIndex - 1].Salutation = value;
					break;
				case "ContactName":
					_addresses[addressIndex - 1].ContactName = value;
					break;
			}
		}

		private void SetEntityAddresses()
		{
			//set the fully formed street fields of the _addresses collection from the csv
			for (int counter = 0; counter < _addresses.Count; counter++)
			{
				// Each working address gets its joined street text before anything is copied to
				// the card.
				_addresses[counter].Street = _addressLines[counter].ToString();
			}

			//overwrite the values of the entity's addresses with our temp addresses.
			foreach (var i in _entity.Addresses.Keys)
			{
				// Card address keys are treated as 1-based; a key below 1 cannot be mapped to a
				// slot and stops the update.
				if (i < 1)
					throw new InvalidOperationException("Address key must be 1-5, it was " + i);

				// Field values are copied onto the card's existing address object for that key
				// rather than replacing the object.
				if (_addresses.Count >= i)
				{
					var A = _entity.Addresses[i];
					var B = _addresses[i - 1];

					A.Street = B.Street;
					A.City = B.City;
					A.State = B.State;
					A.PostalCode = B.PostalCode;
					A.Country = B.Country;
					A.Phone01 = B.Phone01;
					A.Phone02 = B.Phone02;
					A.Phone03 = B.Phone03;
					A.Fax = B.Fax;
					A.Salutation = B.Salutation;
					A.Email = B.Email;
					A.WebAddress = B.WebAddress;
				}
			}

			//if there were addresses in the csv that weren't on the entity, put them on there.
			for (int counter = 0; counter < _addresses.Count; counter++)
			{
				// Slots with no matching key on the card are added under their 1-based key, so a
				// card with only key 1 gains keys 2 to 5.
				if (!_entity.Addresses.ContainsKey(counter + 1))
					_entity.Addresses.Add(counter + 1, _addresses[counter]);
			}
		}

		#endregion

		#region Entity Tag

		/// <summary>
		/// Runs only when a Tags column was set. Names the tag service cannot find are skipped, and
		/// a tag id already on the card is not added twice.
		/// </summary>
		private void SetEntityTag()
		{
			if (PropertyValueTag != null)
			{
				var srvTag = _companyFile.Application.CreateService<ITagService>(_companyFile);
				for (int counter = 0; counter < PropertyValueTag.Length; counter++)
				{
					var uomTag = srvTag.GetTagByName(PropertyValueTag[counter].ToString());
					if (uomTag != null && !_entity.Tags.Contains(uomTag.Id))
						_entity.Tags.Add(uomTag.Id);
				}
			}
		}
		
		#endregion

		private void SetEntityCustomListValues()
		{
			var customListService = _companyFile.Application.CreateService<ICustomListService>(_companyFile);
			// Maps the card type to a custom list type by enum member name, so both enums need a
			// member with the same name.
			var theCardType = (CustomListType)Enum.Parse(typeof(CustomListType), _entity.Type.ToString());

			var valueService = _companyFile.Application.CreateService<ICustomListValueService>(_companyFile);

			// Pairs every custom list value with its list for this card type and keeps the list's
			// index with the value id.
			var allValues = valueService.GetAllItems()
				.Join(customListService.GetCustomListByType(theCardType), value=>value.CustomListId, list=>list.Id, (value, list)=> new { value, list })
				.OrderBy(a=>a.list.ListIndex)
				.Select(a=>new { Index = a.list.ListIndex, Id = a.value.Id });

			// The card's current values with their list index, used to find which value an
			// imported one replaces.
			var existingValues = allValues.Where(x => _entity.CustomListValues.Contains(x.Id));

			// First ensure to fetch a valid value otherwise a null object will appear in the list and cause an error.
			var customListValues = (from customListValue in PropertyValueCustomList
									select allValues.SingleOrDefault(a => a.Id.ToString() == customListValue)
									into valueFromCSV where valueFromCSV != null select valueFromCSV);

			foreach (var csvToEntity in customListValues)
			{
				if (csvToEntity != null)
				{
					// Only one value per list index: an existing value at the same index is
					// removed before the imported one is added.
					var existing = existingValues.SingleOrDefault(e => e.Index == csvToEntity.Index);
					if (existing != null)
						_entity.CustomListValues.Remove(existing.Id);
					_entity.CustomListValues.Add(csvToEntity.Id);
				}
			}
		}

		/// <summary>
		/// A slot with no field value on the card always gets one, even when blank; an existing
		/// value is overwritten only by non-empty text, so a blank column keeps the current text.
		/// </summary>
		private void SetEntityCustomFieldValues()
		{
			for (int counter = 0; counter < PropertyValueCustomField.Length; counter++)
			{
				ICardCustomFieldValue new1 = _entity.CustomFieldValues.FirstOrDefault(x => x.Index == counter);
				if (new1 == null)
				{
					new1 = _cardServ.GetNewCardCustomFieldValue();
					new1.Index = counter;
					new1.Value = PropertyValueCustomField[counter];
					_entity.CustomFieldValues.Add(new1);
				}
				else if (!String.IsNullOrEmpty(PropertyValueCustomField[counter]))
				{
					new1.Value = PropertyValueCustomField[counter];
				}
			}
		}

		#region Private Methods

		/// <summary>
		/// Outputs are -1, -1 and "" on failure; line stays -1 when the name has no trailing
		/// digits.
		/// </summary>
		private bool ParseAddressProperty(string propertyName, out int index, out string type, out int line)
		{
			index = -1;
			line = -1;
			type = "";

			Match m = _regexAddress.Match(propertyName);
			if (m.Success)
			{
				index = Int32.Parse(m.Groups["index"].Value);
				type = m.Groups["type"].Value;
				if (!string.IsNullOrEmpty(m.Groups["line"].Value))
					line = Int32.Parse(m.Groups["line"].Value);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns false for an empty path or when the image cannot be loaded, so the caller stores
		/// nothing.
		/// </summary>
		private static bool TryGetImage(string value, ICardImage cardImage)
		{
			if (string.IsNullOrEmpty(value))
				return false;

			try
			{
				cardImage.Image = Image.FromFile(value);
			}
			catch
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Each Set...Value helper calls its action only for non-empty input that converts, so
		/// blank or bad cells leave the target untouched.
		/// </summary>
		private static void SetStringValue(string value, Action<string> action)
		{
			if (!string.IsNullOrEmpty(value))
				action(value);
		}

		private static void SetIntValue(string value, Action<int> action)
		{
			int intValue;
			// Uses default integer parsing, so "1,000" or "2.0" fails and nothing is set.
			if (!string.IsNullOrEmpty(value) && Int32.TryParse(value, out intValue))
				action(intValue);
		}

		private static void SetDoubleValue(string value, Action<double> action)
		{
			double doubleValue;
			// NumberStyles.Any with the current culture accepts thousands separators, currency
			// symbols and parentheses, e.g. "(12.5)" parses as -12.5.
			if (!string.IsNullOrEmpty(value) && Double.TryParse(value, NumberStyles.Any, null, out doubleValue))
				action(doubleValue);
		}

		private static void SetDecimalValue(string value, Action<decimal> action)
		{
			decimal decimalValue;
			if (!string.IsNullOrEmpty(value) && decimal.TryParse(value, NumberStyles.Any, null, out decimalValue))
                action(decimalValue);
		}

		/// <summary>
		/// The converter decides what text means true; this helper only filters out empty input.
		/// </summary>
		private static void SetBoolValue(string value, Func<string, bool> strToBool, Action<bool> action)
		{
			if (!string.IsNullOrEmpty(value))
				action(strToBool(value));
		}

		#endregion

		#region Nested Types

		/// <summary>
		/// Four street lines for one address, blank by default, so SetAddressLine accepts line
		/// numbers 1 to 4.
		/// </summary>
		private class AddressLine
		{
			private List<string> _storage = new List<string>();
			public AddressLine()
			{
				for (int i = 1; i <= 4; i++)
				{
					_storage.Add("");
				}
			}
			public void SetAddressLine(int line, string value)
			{
				_storage[line - 1] = value;
			}
			public override string ToString()
			{
				// Joins with newlines and trims, so trailing blank lines vanish: lines "1 Main
				// St", "Unit 2", "", "" give "1 Main St" and "Unit 2" on two lines.
				return String.Join(Environment.NewLine, _storage.ToArray()).Trim();
			}
		}

		#endregion
	}
}
