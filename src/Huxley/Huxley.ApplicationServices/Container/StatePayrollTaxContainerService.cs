/*
 * Application service that loads and saves the company's state payroll tax setup as one container.
 * GetStatePayrollTaxContainer gathers each state payroll tax, the active tax named in payroll
 * settings, blank new items and the allowable taxable payroll categories, all inside a fresh unit
 * of work. On save, PerformProcessing rebuilds each tax's taxable categories from the per-state
 * selections and updates the taxes one at a time. It then points payroll settings at the active
 * tax. Both underlying services are created on first use and reused for the life of the instance.
 */
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities.Lines.QueryResults;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Cloud.Configuration;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.PresentationDomain.PayrollAU.Services;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.PayrollAU.Services;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Utilities.Context;
using System.Collections.Generic;
using System.Linq;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [EndpointContract(typeof(IStatePayrollTaxContainerService))]
    [RegisterProfiledType(typeof(IStatePayrollTaxContainerService))]
    public class StatePayrollTaxContainerService : ObjectContainerBusinessServiceBase<StatePayrollTaxContainer, IStatePayrollTaxContainer>, IStatePayrollTaxContainerService
    {
        /// <summary>
        /// Backing fields for the lazily created services below; each stays null until its property
        /// is first read.
        /// </summary>
        private ISAPIStatePayrollTaxService _statePayrollTaxService;
        private ISAPIPayrollSettingsService _payrollSettingService;

        public StatePayrollTaxContainerService(ICompanyFile cf) : base(cf)
        {
        }

        /// <summary>
        /// Created through CreateService on first access and kept in the field, so later calls on
        /// this instance reuse the same service.
        /// </summary>
        private ISAPIStatePayrollTaxService StatePayrollTaxService
        {
            get
            {
                if (_statePayrollTaxService == null)
                {
                    _statePayrollTaxService = CreateService<ISAPIStatePayrollTaxService>();
                }
                return _statePayrollTaxService;
            }
        }
        private ISAPIPayrollSettingsService PayrollSettingService
        {
            get
            {
                if (_payrollSettingService == null)
                {
                    _payrollSettingService = CreateService<ISAPIPayrollSettingsService>();
                }
                return _payrollSettingService;
            }
        }

        /// <summary>
        /// Returns numberOfNewRef fresh category reference items, all made inside one unit of work.
        /// The loop counts the parameter down, so zero or a negative value yields an empty list.
        /// Example: 3 gives three items.
        /// </summary>
        public IEnumerable<IStatePayrollTaxPayrollCategoryRef> GetNewStatePayrollTaxPayrollCategoryRef(int numberOfNewRef)
        {
            using ((CompanyFile as ISAPICompanyFile).GetNewUnitOfWork(true))
            {
                var newRefs = new List<IStatePayrollTaxPayrollCategoryRef>();
                for (; numberOfNewRef > 0; numberOfNewRef--)
                {
                    newRefs.Add((StatePayrollTaxService as IStatePayrollTaxService).GetNewStatePayrollTaxPayrollCategoryRef());
                }
                return newRefs;
            }
        }

        /// <summary>
        /// Copies the validation rules that the tax service reports for IStatePayrollTax into the
        /// container, so the rules travel with its data.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<StatePayrollTaxContainer> composite)
        {
            composite.ObjectContainer.StatePayrollTaxRules = (StatePayrollTaxService as IValidator).GetValidationRules(typeof(IStatePayrollTax));
        }

        public ICompositeObject<IStatePayrollTaxContainer> GetStatePayrollTaxContainer()
        {
            using ((CompanyFile as ISAPICompanyFile).GetNewUnitOfWork(true))
            {
                var composite = GetCompositeObject();
                var container = composite.ObjectContainer as StatePayrollTaxContainer;
                var payrollSettings = (PayrollSettingService as IPayrollSettingsService).GetPayrollSettings();

                container.StatePayrollTaxes = (StatePayrollTaxService as IBusinessObjectService<IStatePayrollTax>).GetAllItems();

                // The active tax is loaded only when payroll settings exist and name a record id;
                // otherwise ActiveStatePayrollTax is not set here.
                if (payrollSettings != null)
                {
                    if (payrollSettings.ActiveStatePayrollTaxRecordId.HasValue)
                    {
                        container.ActiveStatePayrollTax = (StatePayrollTaxService as IBusinessObjectService<IStatePayrollTax>).GetItemById(payrollSettings.ActiveStatePayrollTaxRecordId.Value);
                    }
                }

                // Blank items for the caller to fill in; they are not saved by this method.
                container.NewStatePayrollTax = (StatePayrollTaxService as IBusinessObjectService<IStatePayrollTax>).GetNewItem();
                container.NewPayrollCategoryRef = (StatePayrollTaxService as IStatePayrollTaxService).GetNewStatePayrollTaxPayrollCategoryRef();
                
                container.AllowableTaxablePayrollCategories = (StatePayrollTaxService as IIntStatePayrollTaxService).GetAllAllowableTaxablePayrollCategories();

                return composite;
            }
        }

        /// <summary>
        /// Each update replaces results, so after the loop it holds only the last tax's update
        /// results. Those are passed by ref to the settings update and then returned.
        /// </summary>
        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session,
                                                                            IValidationContext context,
                                                                            IStatePayrollTaxContainer container,
                                                                            bool ignoreWarnings)
        {
            IEnumerable<IValidationResult> results = Enumerable.Empty<IValidationResult>();

            //Save PayrollTax
            IStatePayrollTax selectedStatePayrollTax = container.ActiveStatePayrollTax;//Save selected Payrolltax before loop
            foreach (var payrollTax in container.StatePayrollTaxes)
            {
                // Existing category links are cleared and rebuilt from
                // StateSelectedPayrollCategories, keyed by the state's integer value. A state with
                // no entry is saved with no taxable categories. Example: if the tax's state maps
                // to two selected categories, two new refs are added carrying their ids and types.
                payrollTax.TaxablePayrollCategories.Clear();

                if (container.StateSelectedPayrollCategories.ContainsKey((int)payrollTax.State))
                {
                    foreach (var payrollCategoryItem in container.StateSelectedPayrollCategories[(int)payrollTax.State])
                    {
                        IStatePayrollTaxPayrollCategoryRef newTaxPayCat = (StatePayrollTaxService as IStatePayrollTaxService).GetNewStatePayrollTaxPayrollCategoryRef();
                        newTaxPayCat.PayrollCategoryId = payrollCategoryItem.PayrollCategoryId;
                        newTaxPayCat.PayrollCategoryTypeEnum = payrollCategoryItem.PayrollCategoryType;
                        payrollTax.TaxablePayrollCategories.Add(newTaxPayCat);
                    }
                }

                IStatePayrollTax updatedStatePayrollTax;
                results = UpdateServiceObject<ISAPIStatePayrollTaxService, IStatePayrollTax>(payrollTax, out updatedStatePayrollTax);
                // Any error stops the whole save: taxes after this one are not updated and payroll
                // settings are not touched.
                if (results.Any(r => r.Severity == Severity.Error))
                {
                    return results;
                }

                // update selectedstatePayrollTax if it is updated
                if (selectedStatePayrollTax != null && selectedStatePayrollTax.State == updatedStatePayrollTax.State)
                {
                    // Matching by State rather than by reference lets the returned object, with
                    // whatever id the update gave it, take the place of the one chosen before the
                    // loop.
                    selectedStatePayrollTax = updatedStatePayrollTax;
                }
            }            

            //Set active PayrollTax in PaySetting
            var payrollSetting = (PayrollSettingService as IPayrollSettingsService).GetPayrollSettings();
            // Settings are written only when the selected tax has a non-new id that differs from
            // the stored one. Example: settings pointing at record 5 while the selection is now
            // record 7 are changed to 7, and UpdateItem receives results by ref.
            if (selectedStatePayrollTax != null && !selectedStatePayrollTax.Id.IsNew())
            {
                if (payrollSetting.ActiveStatePayrollTaxRecordId != selectedStatePayrollTax.Id)
                {
                    payrollSetting.ActiveStatePayrollTaxRecordId = selectedStatePayrollTax.Id;
                    (PayrollSettingService as IBusinessObjectService<IPayrollSettings>).UpdateItem(payrollSetting, ref results);
                }
            }            
            return results;
        }
    }
}
