/*
 * Handles profit splits for a company file by sending each read, delete and save to a named
 * operation run through RunNewStack. Composite setup adds company preferences, default accounts,
 * user preferences, profit-split reference values and job-code lookup values on top of the base
 * setup. GetCompositeObjectForCurrentFiscalYear builds the composite from object set versions and
 * then swaps in the profit split the new stack returns. Processing sends the container to
 * InvokeProcessProfitSplit and writes the returned profit split back before passing on the
 * validation results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities.ProfitSplit;
using VALNEVIK.Huxley.API.Entities.User;
using VALNEVIK.Huxley.API.Services.Core.ObjectViews;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using VALNEVIK.Huxley.Services.Entities.ProfitSplitService;
using IProfitSplitContainerService = VALNEVIK.Huxley.ApplicationServices.Container.API.IProfitSplitContainerService;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
  [RegisterProfiledTypeAttribute(typeof (IProfitSplitContainerService), ProductCode.Unknown, ComplianceRegion.Unknown)]
  [EndpointContract(typeof (IProfitSplitContainerService))]
  public class ProfitSplitContainerService : ObjectContainerBusinessServiceBase<ProfitSplitContainer, IProfitSplitContainer>, IProfitSplitContainerService
  {
    public ProfitSplitContainerService(ICompanyFile cf)
      : base(cf)
    {
    }

    protected override void SetupCompositeObject(CompositeObjectBase<ProfitSplitContainer> composite)
    {
      base.SetupCompositeObject(composite);
      SetCompanyPreferences(composite);
      SetDefaultAccounts(composite);
      SetUserPreferences(composite);
      SetReferenceValues(composite, SetType.ProfitSplit);
      SetLookupValues(composite, SetType.JobCode);
    }

    public ICompositeObject<IProfitSplitContainer> GetCompositeObjectForCurrentFiscalYear(IEnumerable<IObjectSetVersion> objectSetVersions)
    {
      var profitSplitContainerCompositeObject = GetCompositeObject(objectSetVersions);
      if (profitSplitContainerCompositeObject == null)
        return null;

      // Only a concrete ProfitSplitContainer can take the fetched profit split, so any other
      // container type gives null instead of the composite.
      var profitSplitContainer = profitSplitContainerCompositeObject.ObjectContainer as ProfitSplitContainer;
      if (profitSplitContainer == null)
        return null;

      var profitSplit = GetProfitSplitInNewStack(CompanyFile);
      // If the new stack returns no profit split, the composite keeps whatever profit split the
      // version-based load gave it.
      if ((profitSplit != null) && (profitSplit.ProfitSplit != null))
        profitSplitContainer.ProfitSplit = profitSplit.ProfitSplit;

      return profitSplitContainerCompositeObject;
    }

    public IProfitSplit GetProfitSplitForCurrentFiscalYear()
    {
      return GetProfitSplitInNewStack(CompanyFile).ProfitSplit;
    }

    public IEnumerable<IProfitSplit> GetAllProfitSplits()
    {
      return GetAllProfitSplitInNewStack(CompanyFile).ProfitSplitList;
    }

    public void Delete(int profitSplitId)
    {
      InvokeDeleteProfitSplitNewStack(CompanyFile, profitSplitId);
    }

    private void InvokeDeleteProfitSplitNewStack(ICompanyFile companyFile, int profitSplitId)
    {
      // The trailing true is forwarded as is. The ProfitSplitProcessReturn is discarded, so Delete
      // reports nothing back to its caller.
      RunNewStack.Execute<ProfitSplitProcessReturn>("InvokeDeleteProfitSplit", companyFile, profitSplitId, true);
    }

    ProfitSplitGetReturn GetProfitSplitInNewStack(ICompanyFile companyFile)
    {
      return RunNewStack.Execute<ProfitSplitGetReturn>("InvokeGetProfitSplit", companyFile);
    }

    ProfitSplitGetReturn GetAllProfitSplitInNewStack(ICompanyFile companyFile)
    {
      return RunNewStack.Execute<ProfitSplitGetReturn>("InvokeGetAllProfitSplits", companyFile);
    }

    protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IProfitSplitContainer container, bool ignoreWarnings)
    {
      // With no profit split there is nothing to process, so an empty list is returned without
      // calling the new stack.
      if (container.ProfitSplit == null)
        return Enumerable.Empty<IValidationResult>();

      if (CanRunNewStack(container))
      {
        ProfitSplitProcessReturn result = RunInNewStack(CompanyFile, container, ignoreWarnings);
        // A null reply raises InvalidOperationException rather than returning no validation
        // results as though processing had succeeded.
        if (result == null)
        {
          throw new InvalidOperationException("Profit Split container service returned no value");
        }
        // The processed profit split replaces the container's own, so callers read the new stack's
        // version together with its validation results.
        container.ProfitSplit = result.ProfitSplit;
        return result.ValidationResults;
      }

      return Enumerable.Empty<IValidationResult>();
    }

    /// <summary>
    /// Being static, it needs no service instance. It forwards the company file, container and
    /// ignoreWarnings to InvokeProcessProfitSplit.
    /// </summary>
    public static ProfitSplitProcessReturn RunInNewStack(ICompanyFile companyFile, IProfitSplitContainer container, bool ignoreWarnings)
    {
      return RunNewStack.Execute<ProfitSplitProcessReturn>("InvokeProcessProfitSplit", companyFile, container, ignoreWarnings);
    }

    private bool CanRunNewStack(IProfitSplitContainer container)
    {
      // Returns true for every container, so every non-null profit split goes to the new stack.
      return true;
    }
  }
}
