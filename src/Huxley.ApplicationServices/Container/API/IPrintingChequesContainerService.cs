/*
 * Declares the service that loads cheque summaries into the printing container.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Presentation.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPrintingChequesContainerService : IObjectContainerBusinessService<IPrintingChequesContainer>
    {
        /// <summary>
        /// The account and both dates are nullable, and the cheque range comes as two id strings
        /// rather than numbers.
        /// </summary>
        ICompositeObject<IPrintingChequesContainer> GetPrintingChequeSummaries(IEnumerable<IObjectSetVersion> objectSetVersions, int? accountId, string chequeFromId, string chequeToId, ChequeTypeFilter chequeTypeFilter, DateTime? fromDate, DateTime? toDate, bool selectUnprintedOnly);
    }
}
