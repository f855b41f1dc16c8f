/*
 * Supplies the list of recurring transaction schedules. The serializable container holds only that
 * list. The service's setup runs the base setup, then fetches the recurring transactions through a
 * lazily created presentation service, sorts them by name and stores them as a list. This service
 * derives from ObjectContainerServiceBase and defines no save processing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using API = VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.API.Profiles;
using VALNEVIK.Huxley.Presentation.API.Container;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class RecurringTransactionsContainer : IRecurringTransactionsContainer
    {
        public IEnumerable<IScheduleList> ScheduleList { get; set; }
    }

    [RegisterProfiledType(typeof(IRecurringTransactionsContainerService))]
    [EndpointContract(typeof(IRecurringTransactionsContainerService))]
    public class RecurringTransactionsContainerService : ObjectContainerServiceBase<RecurringTransactionsContainer, IRecurringTransactionsContainer>, IRecurringTransactionsContainerService
    {
        private IPresentationService _presentationService;
        /// <summary>
        /// Initializes a new instance of the <see cref="RecurringTransactionsContainerService"/> class.
        /// </summary>
        /// <param name="cf">The cf.</param>
        public RecurringTransactionsContainerService(ICompanyFile cf)
            : base(cf)
        {
        }

        private IPresentationService PresentationService
        {
            get
            {
                // The presentation service is created on first access and reused after that, so
                // each instance creates at most one.
                if (this._presentationService == null)
                {
                    this._presentationService =
                        this.CreateService<IPresentationService>();
                }
                return this._presentationService;
            }
        }

        protected override void SetupCompositeObject(CompositeObjectBase<RecurringTransactionsContainer> composite)
        {
            base.SetupCompositeObject(composite);
            
            // ToList takes a fixed snapshot, so the container does not hold a deferred query.
            // OrderBy is stable, so schedules with equal names keep the order the service returned
            // them in.
            composite.ObjectContainer.ScheduleList = PresentationService.GetRecurringTransactions().OrderBy(r => r.Name).ToList();
        }

    }
}
