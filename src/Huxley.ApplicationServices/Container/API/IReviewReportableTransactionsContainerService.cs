/*
 * Declares the service that builds the review container from the client's object set versions and
 * a reportable transactions filter.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Compliance;
using VALNEVIK.Huxley.API.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IReviewReportableTransactionsContainerService : IObjectContainerBusinessService<IReviewReportableTransactionsContainer>
    {
        ICompositeObject<IReviewReportableTransactionsContainer> GetReportableTransactionsContainer(IEnumerable<IObjectSetVersion> objectSetVersions, IReviewReportableTransactionsFilter reportableTransactionsFilter);
    }
}
