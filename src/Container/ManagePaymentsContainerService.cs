/*
 * Builds the payments management container. Composite setup adds company settings, and a new
 * container gets its batch payment list by running the InvokeLoadManagePayments operation through
 * RunNewStack. Batch payment status is fetched the same way when asked for.
 * ManagePaymentsContainerResult is the type the load operation's result is read as.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.System;
using VALNEVIK.Huxley.API.Projections;
using VALNEVIK.Huxley.API.Services.Entities.Batch;
using VALNEVIK.Huxley.API.Services.Entities.Journal;
using VALNEVIK.Huxley.API.ValueObjects;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.EmbeddedServices.API.Batch;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using VALNEVIK.Huxley.Services.BankingAU;
using BatchPaymentDetails = VALNEVIK.Huxley.API.ValueObjects.BatchPaymentDetails;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
  [RegisterProfiledTypeAttribute(typeof(IManagePaymentsContainerService), ProductCode.Unknown, ComplianceRegion.Unknown)]
  [EndpointContract(typeof (IManagePaymentsContainerService))]
  public class ManagePaymentsContainerService : ObjectContainerBusinessServiceBase<ManagePaymentsContainer, IManagePaymentsContainer>, IManagePaymentsContainerService
  {
    public ManagePaymentsContainerService(ICompanyFile cf)
      : base(cf)
    {
    }

    protected override void SetupCompositeObject(CompositeObjectBase<ManagePaymentsContainer> composite)
    {
      base.SetupCompositeObject(composite);
      SetCompanySettings(composite);
    }

    public override void SetupContainerObjectNewContainer(ManagePaymentsContainer container)
    {
      // Base setup runs first, so the container is initialised before BatchPayments is assigned
      // from the new-stack result.
      base.SetupContainerObjectNewContainer(container);

      // The operation is named by string and receives only the company file. Execute's type
      // argument makes the reply a ManagePaymentsContainerResult.
      ManagePaymentsContainerResult result = RunNewStack.Execute<ManagePaymentsContainerResult>("InvokeLoadManagePayments", CompanyFile);

      container.BatchPayments = result.BatchPayments;
    }

    public IList<IBatchPaymentStatusProjection> GetBatchPaymentStatus(IManagePaymentsContainer container)
    {
      // Passes the caller's container along with the company file to InvokeGetBatchPaymentStatus
      // and returns that operation's list as is.
      return RunNewStack.Execute<IList<IBatchPaymentStatusProjection>>("InvokeGetBatchPaymentStatus", CompanyFile, container);
    }
  }

  /// <summary>
  /// Holds only the batch payment projections returned by the load operation.
  /// </summary>
  public class ManagePaymentsContainerResult
  {
    public IList<IBatchPaymentProjection> BatchPayments { get; set; }
  }
}
