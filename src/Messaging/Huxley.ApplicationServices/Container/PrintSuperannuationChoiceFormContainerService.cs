/*
 * Supplies the container for printing a superannuation choice form. During composite setup, the
 * container's CustomList is filled with the superannuation contribution types from the custom list
 * service, and the countries lookup is added. Each service is created on first request and cached
 * in a private field.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// CustomList has an internal setter, so outside this assembly it can only be read. Here it is
    /// filled by GetCustomList during composite setup.
    /// </summary>
    [Serializable]
    public class PrintSuperannuationChoiceFormContainer : IPrintSuperannuationChoiceFormContainer
    {
        public IEnumerable<ICustomList> CustomList { get; internal set; }
    }

    [RegisterProfiledType(typeof (IPrintSuperannuationChoiceFormContainerService), ProductCode.Payroll,
        ComplianceRegion.Australia)]
    [EndpointContract(typeof (IPrintSuperannuationChoiceFormContainerService))]
    public class PrintSuperannuationChoiceFormContainerService :
        ObjectContainerBusinessServiceBase<PrintSuperannuationChoiceFormContainer,
            IPrintSuperannuationChoiceFormContainer>, IPrintSuperannuationChoiceFormContainerService
    {
        /// <summary>
        /// These stay null until the matching getter below first creates them.
        /// </summary>
        private ICustomListService _customListService;
        private ISuperannuationFundService _superannuationFundService;
        private IPayrollSettingsService _payrollSettingService;

        public PrintSuperannuationChoiceFormContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        /// <summary>
        /// The base setup runs first. The custom list is then filled before the countries lookup is
        /// added.
        /// </summary>
        protected override void SetupCompositeObject(
            CompositeObjectBase<PrintSuperannuationChoiceFormContainer> composite)
        {
            base.SetupCompositeObject(composite);

            var container = composite.ObjectContainer;
            GetCustomList(container);
            SetLookupValues(composite, SetType.Countries);
        }

        /// <summary>
        /// Creates the service through CreateService on the first call and returns the same
        /// instance on later calls. The two getters below follow the same pattern.
        /// </summary>
        private ICustomListService GetCustomListService()
        {
            if (_customListService == null)
            {
                _customListService = CreateService<ICustomListService>();
            }
            return _customListService;
        }


        private ISuperannuationFundService GetSuperannuationService()
        {
            if (_superannuationFundService == null)
            {
                _superannuationFundService = CreateService<ISuperannuationFundService>();
            }
            return _superannuationFundService;
        }


        private IPayrollSettingsService GetPayrollSettingService()
        {
            if (_payrollSettingService == null)
            {
                _payrollSettingService = CreateService<IPayrollSettingsService>();
            }
            return _payrollSettingService;
        }


        /// <summary>
        /// Takes the interface but works only on the concrete
        /// PrintSuperannuationChoiceFormContainer. Any other implementation makes the as cast yield
        /// null, and the container is left unchanged without an error.
        /// </summary>
        private void GetCustomList(IPrintSuperannuationChoiceFormContainer container)
        {
            var container1 = container as PrintSuperannuationChoiceFormContainer;

            if (container1 == null)
            {
                return;
            }

            var customListService = GetCustomListService();

            container1.CustomList = customListService.GetCustomListByType(CustomListType.SuperannuationContributionTypes);
        }
    }
}
