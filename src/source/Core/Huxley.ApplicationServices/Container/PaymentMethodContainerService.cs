/*
 * Loads, creates and saves a payment method held in a container, using hooks of the generic
 * container business service base. Loading by id or as new runs the base setup and then fills
 * PaymentMethod from the payment method service. PreValidateContainer rejects a container with no
 * payment method. PerformProcessing validates the payment method, updates it through the service
 * and commits the data session.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [RegisterProfiledType(typeof(IPaymentMethodContainerService), ProductCode.StandardAccounting, ComplianceRegion.AU)]
    [EndpointContract(typeof(IPaymentMethodContainerService))]
    public class PaymentMethodContainerService : ObjectContainerBusinessServiceBase<PaymentMethodContainer, IPaymentMethodContainer>, IPaymentMethodContainerService
    {
        public PaymentMethodContainerService(Huxley.API.Core.ICompanyFile cf)
            : base(cf)
        {
        }

        protected override void SetupContainerObjectById(PaymentMethodContainer container, int id)
        {
            base.SetupContainerObjectById(container, id);

            var paymentMethodService = GetPaymentMethodService();
            // The id is passed to the service unchanged, so what happens for an unknown id depends
            // on that service.
            container.PaymentMethod = paymentMethodService.GetItemById(id);
        }

        public override void SetupContainerObjectNewContainer(PaymentMethodContainer container)
        {
            base.SetupContainerObjectNewContainer(container);

            var paymentMethodService = GetPaymentMethodService();
            container.PaymentMethod = paymentMethodService.GetNewItem();
        }

        private IIntPaymentMethodService GetPaymentMethodService()
        {
            // A service is requested from the base class on each call, and nothing is cached in
            // this class.
            return CreateService<IIntPaymentMethodService>();
        }

        protected override void PreValidateContainer(IPaymentMethodContainer container)
        {
            if (container.PaymentMethod == null)
            {
                throw new ArgumentException("You must provide an paymentMethod to process", "container");
            }
        }

        protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session, IValidationContext context, IPaymentMethodContainer container, bool ignoreWarnings)
        {
            var paymentMethodToUpdate = container.PaymentMethod;
            
            // If processing is reached with no payment method, an empty result is returned instead
            // of an exception, and nothing is written.
            if (paymentMethodToUpdate == null)
            {
                return Enumerable.Empty<IValidationResult>();
            }

            var results = ValidateObject(container.PaymentMethod, session, context);
            // Errors stop processing whatever ignoreWarnings says, and the whole list, including
            // any warnings, goes back to the caller.
            if (results.Any(x => x.Severity == Severity.Error))
            {
                return results;
            }

            // For example, results holding one warning and no errors are returned unsaved when
            // ignoreWarnings is false, and go on to the update when it is true.
            if (!ignoreWarnings)
            {
                if (results.Any(x => x.Severity == Severity.Warning))
                {
                    return results;
                }
            }

            IPaymentMethod updatedObject;
            // The update's results replace the validation results, so warnings that were ignored
            // are not in the returned list.
            results = UpdateServiceObject<IIntPaymentMethodService, IPaymentMethod>(paymentMethodToUpdate, out updatedObject);
            // The container gets the object returned by the update, so the caller sees the saved
            // state.
            container.PaymentMethod = updatedObject;

            // Only this path commits the session, and every earlier return leaves it unsubmitted.
            session.SubmitChanges();

            return results;
        }
    }
}
