/*
 * Builds the payroll-loading container for a company file. After the base composite setup and
 * company settings, it sets the container's payroll setup status from a separate check service. It
 * then copies the address, postcode and a space-stripped Abn from the electronic reporting data
 * template in effect today. Each lookup stops quietly when its result is null, which keeps fields
 * set by earlier steps and leaves later ones untouched.
 */
using System;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Utilities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
  [RegisterProfiledTypeAttribute(typeof(ILoadPayrollContainerService), ProductCode.Unknown, ComplianceRegion.Unknown)]
  [EndpointContract(typeof(ILoadPayrollContainerService))]
  public class LoadPayrollContainerService : ObjectContainerBusinessServiceBase<LoadPayrollContainer, ILoadPayrollContainer>, ILoadPayrollContainerService
  {
    public LoadPayrollContainerService(ICompanyFile cf)
      : base(cf)
    {
    }
    protected override void SetupCompositeObject(CompositeObjectBase<LoadPayrollContainer> composite)
    {
      base.SetupCompositeObject(composite);
      SetCompanySettings(composite);

      var container = composite.ObjectContainer;
      // A null container skips both steps below, but base setup and company settings have already
      // been applied to the composite by then.
      if (container == null)
        return;

      // Status is set before the reporting details, so it is filled even when the specification
      // lookup below finds nothing.
      container.PayrollSetupStatus = LoadPayrollSetupStatus();
      SetupCompanyDetailsFromElectronicReportingSpecification(container);
    }

    private PayrollSetupStatus LoadPayrollSetupStatus()
    {
      var checkPayrollLoaded = CreateService<ICheckPayrollLoadedContainerService>();
      return checkPayrollLoaded.CheckPayrollLoaded();
    }

    private void SetupCompanyDetailsFromElectronicReportingSpecification(LoadPayrollContainer container)
    {
      var electronicReportingSpecificationService = CreateService<IElectronicReportingSpecificationService>();

      // The specification is picked by the date from DateUtility.TodayForServices. If none applies
      // to that date, none of the address or Abn fields are written.
      var electronicReportingSpecification = electronicReportingSpecificationService.GetElectronicReportingSpecification(DateUtility.TodayForServices());
      if (electronicReportingSpecification == null)
        return;

      var electronicReportingDataTemplateService = CreateService<IElectronicReportingSpecificationDataTemplateService>();

      var electronicReportingSpecificationDataTemplate = electronicReportingDataTemplateService.GetItemById(electronicReportingSpecification.ElectronicReportingSpecificationDataTemplateId);
      if (electronicReportingSpecificationDataTemplate == null)
        return;

      var electronicReportingTemplateCompanyDetails = electronicReportingSpecificationDataTemplate.CompanyDetails;
      // Company details and contact details are checked separately, so the address can be filled
      // while Abn stays unset, or the other way round.
      if (electronicReportingTemplateCompanyDetails != null)
      {
        container.Address1 = electronicReportingTemplateCompanyDetails.StreetAddress1;
        container.Address2 = electronicReportingTemplateCompanyDetails.StreetAddress2;
        container.PostCode = electronicReportingTemplateCompanyDetails.Postcode;
      }

      if (electronicReportingSpecificationDataTemplate.ContactDetails != null)
      {
        // Every space is removed, so "12 345 678 901" becomes "12345678901". A null AbnOrWpn gives
        // a null Abn through the ?. operator.
        container.Abn = electronicReportingSpecificationDataTemplate.ContactDetails.AbnOrWpn?.Replace(" ", string.Empty);
      }
    }
  }
}
