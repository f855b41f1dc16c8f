/*
 * Declares the advices service: six summary queries, one print and one email query for each of
 * bill payments, refunds and spend money. It also has a string user property lookup and a call
 * that builds the container from a print filter and an email filter together.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPrintAdvicesEmailContainerService : IObjectContainerBusinessService<IPrintAdvicesEmailContainer>
    {
        /// <summary>
        /// All six queries take the same ten parameters: an optional card, a cheque id range as
        /// strings, three optional custom list values, an optional date range, an identifiers
        /// string, and whether to select unprinted items only.
        /// </summary>
        List<IPrintAdvicesSummary> GetPrintAdviceSummaryForPayBills(int? cardId, string chequeFromId, string chequeToId, int? customListValue1, int? customListValue2, int? customListValue3, DateTime? fromDate, DateTime? toDate, string identifiers, bool selectUnprintedOnly);

        List<IPrintAdvicesSummary> GetPrintAdviceSummaryForRefunds(int? cardId, string chequeFromId, string chequeToId, int? customListValue1, int? customListValue2, int? customListValue3, DateTime? fromDate, DateTime? toDate, string identifiers, bool selectUnprintedOnly);

        List<IPrintAdvicesSummary> GetPrintAdviceSummaryForSpendMoney(int? cardId, string chequeFromId, string chequeToId, int? customListValue1, int? customListValue2, int? customListValue3, DateTime? fromDate, DateTime? toDate, string identifiers, bool selectUnprintedOnly);

        /// <summary>
        /// The email queries return IPrintAdvicesEmailSummary lists, and the print queries return
        /// IPrintAdvicesSummary lists.
        /// </summary>
        List<IPrintAdvicesEmailSummary> GetPrintAdviceEmailSummaryForPayBills(int? cardId, string chequeFromId, string chequeToId, int? customListValue1, int? customListValue2, int? customListValue3, DateTime? fromDate, DateTime? toDate, string identifiers, bool selectUnprintedOnly);

        List<IPrintAdvicesEmailSummary> GetPrintAdviceEmailSummaryForRefunds(int? cardId, string chequeFromId, string chequeToId, int? customListValue1, int? customListValue2, int? customListValue3, DateTime? fromDate, DateTime? toDate, string identifiers, bool selectUnprintedOnly);

        List<IPrintAdvicesEmailSummary> GetPrintAdviceEmailSummaryForSpendMoney(int? cardId, string chequeFromId, string chequeToId, int? customListValue1, int? customListValue2, int? customListValue3, DateTime? fromDate, DateTime? toDate, string identifiers, bool selectUnprintedOnly);

        string GetStringUserProperty(string propname);

        /// <summary>
        /// Takes the print and email filters as separate types, unlike the invoice, purchase and
        /// receipt services, which use one filter type for both.
        /// </summary>
        ICompositeObject<IPrintAdvicesEmailContainer> GetPrintAdvicesBothContainer(IEnumerable<IObjectSetVersion> objectSetVersions, IPrintAdvicesEmailFilter printAdvicesEmailFilter, IPrintAdvicesFilter printAdvicesFilter);
    }
}
