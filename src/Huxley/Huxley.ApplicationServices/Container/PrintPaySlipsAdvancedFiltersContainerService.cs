/*
 * Fills a PrintPaySlipsAdvancedFiltersContainer with the values used to filter pay slip printing.
 * The class is registered under IPrintPaySlipsAdvancedFiltersContainerService for product code
 * ArlKey in every compliance region, and is exposed as that contract's endpoint. It passes the
 * company file it is built with to its base class. SetupCompositeObject loads lookup values for
 * two tax set types into the composite, then sets the container's CustomLists to the employee
 * custom lists. Entity services are created through CreateService on first use and kept in private
 * fields.
 */
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.PayrollAU.Services;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	[RegisterProfiledType (typeof (IPrintPaySlipsAdvancedFiltersContainerService), ProductCode.ArlKey, ComplianceRegion.All)]
	[EndpointContract (typeof (IPrintPaySlipsAdvancedFiltersContainerService))]
	public class PrintPaySlipsAdvancedFiltersContainerService : ObjectContainerProcessServiceBase<PrintPaySlipsAdvancedFiltersContainer, IPrintPaySlipsAdvancedFiltersContainer>, IPrintPaySlipsAdvancedFiltersContainerService
	{	
		private ISAPIEmployeePaymentEventService _employeePaymentEventService;
		private IPresentationPayrollService _presentationPayrollService;
		private ISAPICustomListService _customListService;

		public PrintPaySlipsAdvancedFiltersContainerService (ICompanyFile cf) : base (cf) { }

        private ISAPIEmployeePaymentEventService EmployeePaymentEventService => _employeePaymentEventService ?? (_employeePaymentEventService = CreateService<ISAPIEmployeePaymentEventService> ());
		private IPresentationPayrollService PresentationPayrollService => _presentationPayrollService ?? (_presentationPayrollService = CreateService<IPresentationPayrollService> ());
		/// <summary>
		/// Calls CreateService only while the field is still null, then returns the same service
		/// for later calls on this instance.
		/// </summary>
		private ISAPICustomListService CustomListService => (_customListService ?? (_customListService = CreateService<ISAPICustomListService>()));

		protected override void SetupCompositeObject (CompositeObjectBase<PrintPaySlipsAdvancedFiltersContainer> composite)
		{
			SetLookupValues (composite, SetType.YEDEmployeeTaxAmountType);
			SetLookupValues (composite, SetType.YEDEmployeeTaxQualifierType);
			// Only employee-type custom lists are loaded, and this assignment compiles here
			// because the setter is internal to this assembly.
			composite.ObjectContainer.CustomLists = CustomListService.GetCustomListByType(CustomListType.Employees);
		}
	}
}
