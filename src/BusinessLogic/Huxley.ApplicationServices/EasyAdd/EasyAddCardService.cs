/*
 * Builds new, validated card entities for quick entry: plain cards, customers, suppliers,
 * employees and personal cards. Each starts from the matching new-item call on the card service.
 * All kinds except the plain card go through SetCommonCardProperties, and customers and suppliers
 * are then filled with defaults from company preferences and company settings. Each public method
 * validates before returning but does not insert, so saving is left to Insert on the base. The
 * preferences and settings services are resolved once per instance and cached.
 */
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.EasyAdd
{
	[RegisterProfiledType(typeof(IEasyAddCardService), ProductCode.Core)]
	[EndpointContract(typeof(IEasyAddCardService))]
	public class EasyAddCardService : BaseEasyAddService<ICardService, ICard>, IEasyAddCardService
	{
		private ICompanyPreferencesService _companyPreferencesService;
		private ICompanySettingsService _companySettingsService;

		public EasyAddCardService(ICompanyFile companyFile) : base(companyFile)
		{
		}

		public ICard GetNewItem(string identifier, string name)
		{
			var card = CreateDefaultJob(identifier, name);
			ValidateEntity(card);
			return card;
		}

		/// <summary>
		/// Builds a plain card from the card service's generic new item and sets both Identifier
		/// and Name directly, without the individual/company split used by the other kinds.
		/// </summary>
		private ICard CreateDefaultJob(string identifier, string name)
		{
			var job = ((IBusinessObjectService<ICard>)ServiceInstance).GetNewItem();
			job.Identifier = identifier;
			job.Name = name;
			return job;
		}

        public ICustomer GetNewCustomer(string name, bool isIndividual)
        {
            var customer = CreateDefaultCustomer(name, isIndividual);
			ValidateEntity(customer);
			return customer;
        }

		private ICustomer CreateDefaultCustomer(string name, bool isIndividual)
		{
			var customer = ServiceInstance.GetNewCustomer();
			SetCommonCardProperties(customer, name, isIndividual);
			// Cast with as, so preferences that are not IIntCompanyPreferences leave the
			// customer's selling defaults as the new item had them.
			var companyPreferences = CompanyPreferencesService.GetPreferences() as IIntCompanyPreferences;
			if (companyPreferences != null)
			{
				customer.SellingDetails.TaxCodeId = companyPreferences.DefaultCustomerTaxStatusTaxCodeId;
				customer.SellingDetails.FreightTaxCodeId = companyPreferences.DefaultCustomerFreightTaxCodeId;
				customer.SellingDetails.UseCustomerTaxCode = companyPreferences.CustomerUseCardTaxCode;
				customer.SellingDetails.CreditLimit.Value = companyPreferences.DefaultCreditLimitCustomer;
				customer.SellingDetails.PriceLevelId = companyPreferences.DefaultCustomerPriceLevelId;
			}

			var companySettings = CompanySettingsService.GetSettings() as IIntCompanySettings;
			if (companySettings != null)
			{
				customer.SellingDetails.IncomeAccountId = companySettings.DefaultCustomerAccountRecordId;
				// The layout is converted by its numeric value through int. For example, a
				// DefaultSaleLayout whose underlying value is 2 becomes the InvoiceLayoutType with
				// value 2.
				customer.SellingDetails.InvoiceLayout = (InvoiceLayoutType)(int)companySettings.DefaultSaleLayout;
			}
			return customer;
		}

		public ISupplier GetNewSupplier(string name, bool isIndividual)
		{
			var supplier = CreateDefaultSupplier(name, isIndividual);
			ValidateEntity(supplier);
			return supplier;
		}

		private ISupplier CreateDefaultSupplier(string name, bool isIndividual)
		{
			var supplier = ServiceInstance.GetNewSupplier();
			SetCommonCardProperties(supplier, name, isIndividual);
			// Unlike the customer path, this is a direct cast. Preferences of any other type throw
			// InvalidCastException, and no supplier is returned.
			var companyPreferences = (IIntCompanyPreferences)CompanyPreferencesService.GetPreferences();
			supplier.BuyingDetails.TaxCodeId = companyPreferences.DefaultSupplierTaxStatusTaxCodeId;
			supplier.BuyingDetails.CreditLimit.Value = companyPreferences.DefaultCreditLimitSupplier;
			supplier.BuyingDetails.UseSupplierTaxCode = companyPreferences.VendorUseCardTaxCode;
			supplier.BuyingDetails.FreightTaxCodeId = companyPreferences.DefaultSupplierFreightTaxCodeId;
			var companySettings = CompanySettingsService.GetSettings() as IIntCompanySettings;
			if (companySettings != null)
			{
				supplier.BuyingDetails.PurchaseLayout = (PurchaseLayoutType)(int)companySettings.DefaultPurchaseLayout;
			}
			return supplier;
		}

		public IEmployee GetNewEmployee(string name, bool isIndividual)
		{
			var employee = CreateDefaultEmployee(name, isIndividual);
			ValidateEntity(employee);
			return employee;
		}

		private IEmployee CreateDefaultEmployee(string name, bool isIndividual)
		{
			var employee = ServiceInstance.GetNewEmployee();
			SetCommonCardProperties(employee, name, isIndividual);
			return employee;
		}

		public IPersonal GetNewPersonal(string name, bool isIndividual)
		{
			var personal = CreateDefaultPersonal(name, isIndividual);
			ValidateEntity(personal);
			return personal;
		}

		private IPersonal CreateDefaultPersonal(string name, bool isIndividual)
		{
			var personal = ServiceInstance.GetNewPersonal();
			SetCommonCardProperties(personal, name, isIndividual);
			return personal;
		}

		/// <summary>
		/// An individual's name goes to Name and an organisation's name goes to CompanyName. For
		/// ("Acme", false), only CompanyName becomes "Acme", and Name keeps whatever the new item
		/// held.
		/// </summary>
		private static void SetCommonCardProperties(ICard card, string name, bool isIndividual)
		{
			if (isIndividual)
			{
				card.Name = name;
			}
			else
			{
				card.CompanyName = name;
			}

			card.IsIndividual = isIndividual;
		}

		/// <summary>
		/// Each service is created on first access and reused afterwards, so repeated customer and
		/// supplier calls share one instance.
		/// </summary>
		private ICompanyPreferencesService CompanyPreferencesService => _companyPreferencesService ?? (_companyPreferencesService = CompanyFile.Application.CreateService<ICompanyPreferencesService>(CompanyFile));
		private ICompanySettingsService CompanySettingsService => _companySettingsService ?? (_companySettingsService = CompanyFile.Application.CreateService<ICompanySettingsService>(CompanyFile));
	}
}
