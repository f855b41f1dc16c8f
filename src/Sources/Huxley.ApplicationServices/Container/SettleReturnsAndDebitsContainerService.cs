/*
 * Defines the serializable container used to settle a supplier refund. It holds a receive-refund
 * event together with related data: the linked purchase, its card, the refund line, the payment
 * method, validation rules and the next event id. Apart from the event, every property has an
 * internal setter, so only code in this assembly fills them. The publishing members read through
 * ReceiveRefundEvent, so it must be set before they are used.
 */
using System;
using System.Collections.Generic;
using API = VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.API.Entities;
using System.Collections;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Utilities;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities.Lines;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.ApplicationServices.Container.API.Events;
using NoticeType = VALNEVIK.Huxley.API.Enums.NoticeType;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.LookupValues;
using System.ComponentModel.DataAnnotations;
using VALNEVIK.Huxley.ApplicationServices.Core.Tax;
using VALNEVIK.Huxley.ApplicationServices.Core.TaxCodes;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Profiles;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.ApplicationServices.Auth;
using VALNEVIK.Huxley.Utilities.EncryptionProviders;
using VALNEVIK.Huxley.HuxleyNext.Common.Logging;
using VALNEVIK.Huxley.ApplicationServices.ResetParameters.API;
using VALNEVIK.Huxley.Local.DataLayer.Entities;
using Huxley.Cloud.Configuration;
using VALNEVIK.Huxley.API.Services.Support;
using VALNEVIK.Huxley.ApplicationServices.Container.Rules;
using AccountType = VALNEVIK.Huxley.API.Entities.AccountType;
using Huxley.Cloud.Configuration.Container;
using VALNEVIK.Huxley.API.Services.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    [Serializable]
    public class SettleReturnsAndDebitsContainer : ISettleReturnsAndDebitsContainer
    {
        /// <summary>
        /// Gets or sets the receive refund event.
        /// </summary>
        /// <value>The receive refund event.</value>
        public IReceiveRefundEvent ReceiveRefundEvent { get; set; }
        /// <summary>
        /// Like the other properties with internal setters below, this is filled by code in this
        /// assembly and is read-only to other callers.
        /// </summary>
        public IList<IBusinessRuleDescriptor> EventValidationRule { get; internal set; }
        public string NextEventId { get; internal set; }
        public bool? IsFinanciallyEditable { get; internal set; }
        public IPurchaseEvent LinkedPurchase { get; internal set; }
        public ICard PurchaseCard { get; internal set; }
        public IReceiveRefundForPurchaseEventLine RefundEventLine { get; internal set; }
        public IPaymentMethod PaymentMethod { get; internal set; }

        #region IPublishableContainer
        /// <summary>
        /// Reads straight from ReceiveRefundEvent, so a container without an event throws
        /// NullReferenceException here. DateOccurred and IsNew depend on it in the same way.
        /// </summary>
        public string EventIdentifier { get { return ReceiveRefundEvent.EventId; } }

        /// <summary>
        /// This does not depend on the event: it always returns the name of
        /// BusinessEventOfType.Settle.
        /// </summary>
        public string CompanyFileEventType { get { return BusinessEventOfType.Settle.ToString(); } }

        public DateTime? DateOccurred { get { return ReceiveRefundEvent.DateOccurred; } }

        public bool? IsNew { get { return ReceiveRefundEvent.IsNew; } }
        #endregion
    }
}
