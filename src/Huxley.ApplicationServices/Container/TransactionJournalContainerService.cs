/*
 * Serves the transaction journal screen. Setup paths give every container an empty journal list,
 * and GetTransactionsByAccount then replaces it with the lines matching the search filters.
 * PreValidateContainer rejects a container whose list is null before processing. Attachment counts
 * for listed transactions come from the attachment service, and failures there are turned into an
 * empty result. Dependent services are created on first use and cached per instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.ApplicationServices.Attachment;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// The business service for the Transaction Journal screen.
    /// </summary>
    [RegisterProfiledType(typeof(ITransactionJournalContainerService), ProductCode.None, ComplianceRegion.None)]
    [EndpointContract(typeof(ITransactionJournalContainerService))]
    public class TransactionJournalContainerService : ObjectContainerBusinessServiceBase<TransactionJournalContainer, ITransactionJournalContainer>, ITransactionJournalContainerService
    {

        #region fields
        private IAttachmentService _attachmentService;
        #endregion fields

        private IPresentationService _presentationService;
        private ISAPICardService _cardService;

        public TransactionJournalContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        #region private properties

        private IAttachmentService AttachmentService
        {
            get
            {
                return this._attachmentService ??
                       (this._attachmentService = this.CreateService<IAttachmentService>());
            }
        }

        #endregion private properties

        /// <summary>
        /// After the base setup, user preferences are applied to the composite.
        /// </summary>
        protected override void SetupCompositeObject(CompositeObjectBase<TransactionJournalContainer> composite)
        {
            base.SetupCompositeObject(composite);

            SetUserPreferences(composite);
        }

        protected override void SetupContainerObjectById(TransactionJournalContainer container, int id)
        {
            base.SetupContainerObjectById(container, id);
            // Starting with an empty list rather than null lets the container pass
            // PreValidateContainer before any search has run.
            container.JournalTransactionList = new List<IFindTransactionDebitCredit>();
        }

        public override void SetupContainerObjectNewContainer(TransactionJournalContainer container)
        {
            base.SetupContainerObjectNewContainer(container);
            container.JournalTransactionList = new List<IFindTransactionDebitCredit>();
        }

        /// <summary>
        /// Builds the composite from the given object set versions and fills its journal list with
        /// the presentation service's search result, passing every filter through as given. Returns
        /// null when no composite is found.
        /// </summary>
        public ICompositeObject<ITransactionJournalContainer> GetTransactionsByAccount(IEnumerable<IObjectSetVersion> objectSetVersions, int? accountId,
            DateTime? dateFrom, DateTime? dateTo, SourceJournalType? sourceJournalType,
            string eventIdFrom, string eventIdTo, decimal? amountFrom, decimal? amountTo, string memo, Period13Options period13Options)
        {
            var composite = this.GetCompositeObject(objectSetVersions);

            if (composite == null)
            {
                return null;
            }

            var container = composite.ObjectContainer as TransactionJournalContainer;
            container.JournalTransactionList = GetPresentationService().FindTransactionsByAccount(
                accountId, dateFrom, dateTo, sourceJournalType, eventIdFrom, eventIdTo, amountFrom, amountTo, memo, period13Options).ToList();

            return composite;
        }

        /// <summary>
        /// Gets the attachment count for list of transactions 
        /// </summary>
        public IDictionary<string, int> GetAttachmentCount(string relationshipKey, IEnumerable<string> transactionUids)
        {
            try
            {
                // Any exception here, including one from ToList when transactionUids is null, is
                // caught and the method returns an empty dictionary instead, so callers get no
                // counts rather than an error.
                return this.AttachmentService.GetCount(relationshipKey, transactionUids.ToList());
            }
            catch
            {
            }
            return new Dictionary<string, int>();
        }

        #region Privates

        /// <summary>
        /// Creates the presentation service on the first call and returns the cached one after
        /// that.
        /// </summary>
        private IPresentationService GetPresentationService()
        {
            if (this._presentationService != null)
            {
                return this._presentationService;
            }

            return this._presentationService = this.CreateService<IPresentationService>();
        }

        /// <summary>
        /// Uses the same caching pattern for the card service.
        /// </summary>
        private ISAPICardService GetCardService()
        {
            if (this._cardService != null)
            {
                return this._cardService;
            }

            return this._cardService = this.CreateService<ISAPICardService>();
        }

        #endregion

        /// <summary>
        /// Throws ArgumentException naming the container parameter when the journal list is null;
        /// an empty list is accepted.
        /// </summary>
        protected override void PreValidateContainer(ITransactionJournalContainer container)
        {
            if (container.JournalTransactionList == null)
            {
                throw new ArgumentException("You must provide an Journal Transaction List to process", "container");
            }
        }

    }

}
