/*
 * Builds the container for closing a payroll year and performs the close. During composite setup,
 * SetupCompositeObject fills the container from four separate services: payroll settings, the
 * events and registers flags, and the pay run status. CloseAPayrollYear first deletes the pay run
 * document and then asks the close service to move to the new year. Each service is obtained
 * through CreateService whenever its property is read, so no service instance is held between
 * calls.
 */
using VALNEVIK.Huxley.API.ApplicationServices;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using System.ServiceModel;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(ICloseAPayrollYearContainerService))]
    [EndpointContract(typeof(ICloseAPayrollYearContainerService))]
    public class CloseAPayrollYearContainerService : ObjectContainerBusinessServiceBase<CloseAPayrollYearContainer, ICloseAPayrollYearContainer>, ICloseAPayrollYearContainerService
    {
        public CloseAPayrollYearContainerService(ICompanyFile cf)
            : base(cf){}

        /// <summary>
        /// Each getter below calls CreateService on every access rather than storing the result in
        /// a field.
        /// </summary>
        private IPayrollSettingsService PayrollSettingsService
        {
            get
            {
                return this.CreateService<IPayrollSettingsService>();
            }
        }

        private IIntEmployeePaymentEventService EmployeePaymentEventService
        {
            get
            {
                return this.CreateService<IIntEmployeePaymentEventService>();
            }
        }

        private IIntEmployeePayrollCategoryRegistersService EmployeePayrollCategoryRegistersService
        {
            get
            {
                return this.CreateService<IIntEmployeePayrollCategoryRegistersService>();
            }
        }

        private ICloseAPayrollYearService CloseAPayrollYearService
        {
            get
            {
                return this.CreateService<ICloseAPayrollYearService>();
            }
        }

        private IPayRunContainerService PayRunContainerService
        {
            get
            {
                return this.CreateService<IPayRunContainerService>();
            }
        }

        protected override void SetupCompositeObject(CompositeObjectBase<CloseAPayrollYearContainer> composite)
        {
            base.SetupCompositeObject(composite);

            var container = composite.ObjectContainer;

            container.PayrollSettings = PayrollSettingsService.GetPayrollSettings();
            container.HasEvents = EmployeePaymentEventService.HasEvents();
            container.HasRegisters = EmployeePayrollCategoryRegistersService.HasRegisters();
            container.PayRunStatus = PayRunContainerService.GetPayRunStatus();
        }

        /// <summary>
        /// The pay run document is deleted before the year is closed. If the close call throws,
        /// that deletion has already happened, because the two calls are not wrapped together here.
        /// </summary>
        public void CloseAPayrollYear(int newYear)
        {
            PayRunContainerService.DeletePayRunDocument();
            CloseAPayrollYearService.CloseAPayrollYear(newYear);
        }
    }
}
