/*
 * Inserts a batch of NZ employee payment events. For each inserted event it reports the caller's
 * external id paired with the id of the business event that was created. The container carries the
 * events in, and the business service does the insert and returns pairs that this class projects
 * into result objects. Both data types are plain serializable carriers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Messaging;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Exceptions;
using VALNEVIK.Huxley.API.Security;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.PayrollNZ;
using VALNEVIK.Huxley.API.Services.Security;
using VALNEVIK.Huxley.API.Support.Application.Events;
using VALNEVIK.Huxley.Application.API.Events;
using VALNEVIK.Huxley.Application.Framework.Exceptions;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Core;
using VALNEVIK.Huxley.BusinessLayer.Entities;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Container;

[EndpointContract(typeof(INZEmployeePaymentEventContainerService))]
[RegisterProfiledType(typeof(INZEmployeePaymentEventContainerService), ProductCode.Sage50UK, ComplianceRegion.Sage50UK)]
public class NZEmployeePaymentEventContainerService : ObjectContainerBusinessServiceBase<NZEmployeePaymentEventContainer, INZEmployeePaymentEventContainer>, INZEmployeePaymentEventContainerService
{
    public NZEmployeePaymentEventContainerService(ICompanyFile cf)
        : base(cf)
    {
    }

    /// <summary>
    /// Cached business service, null until it is first read through the property below.
    /// </summary>
    private INZEmployeePaymentEventService _nzEmployeePaymentEventService;
    /// <summary>
    /// Created on first use and then reused for the life of this service instance, so every call on
    /// the same instance goes through one business service.
    /// </summary>
    private INZEmployeePaymentEventService NZEmployeePaymentEventService => _nzEmployeePaymentEventService ?? (_nzEmployeePaymentEventService = CreateService<INZEmployeePaymentEventService>());

    public IEnumerable<INZEmployeePaymentEventResult> InsertNZEmployeePaymentEvents(INZEmployeePaymentEventContainer container)
    {
        // Item1 of each returned pair becomes ExternalId and the Id of Item2 becomes
        // BusinessEventId. The Select is deferred, so result objects are only built when the
        // caller enumerates them.
        return NZEmployeePaymentEventService.InsertNZEmployeePaymentEvents(container.NZEmployeePaymentsEvents)
            .Select(a => new NZEmployeePaymentEventResult{ExternalId = a.Item1, BusinessEventId = a.Item2.Id });
    }
}

[Serializable]
public class NZEmployeePaymentEventContainer : INZEmployeePaymentEventContainer
{
    /// <summary>
    /// The events to insert, passed to the business service unchanged.
    /// </summary>
    public IEnumerable<INZEmployeePaymentEvent> NZEmployeePaymentsEvents
    {
        get;
        set;
    }
}

[Serializable]
public class NZEmployeePaymentEventResult : INZEmployeePaymentEventResult
{
    /// <summary>
    /// Taken from Item1 of the pair the insert returns.
    /// </summary>
    public int ExternalId
    {
        get;
        set;
    }

    /// <summary>
    /// Taken from the Id of the business event the insert returns.
    /// </summary>
    public int BusinessEventId
    {
        get;
        set;
    }
}
