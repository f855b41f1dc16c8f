/*
 * Serializable holder for a settle-sale-return event together with an optional finance-charge sale
 * event and a map of discount sale events to their settle events. The identifier, date and is-new
 * members read through SettleSaleReturnEvent, so reading them while it is null throws;
 * CompanyFileEventType is the fixed name of the SettleSaleReturnEvent business event type.
 */
using System;
using System.Collections;
using System.Xml.Serialization;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Container.API.Events;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Enums;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{

    /// <summary>
    /// An object Container for a Sale event
    /// </summary>
    [Serializable]
    public class ApplyToSaleContainer : IApplyToSaleContainer, IPublishableBusinessEventContainer
    {
        #region Properties
        public ISettleSaleReturnEvent SettleSaleReturnEvent { get; set; }

        public ISaleEvent FinanceCharge { get; set; }

        /// <summary>
        /// Each key is a discount sale event and its value is the settle event that applies it.
        /// </summary>
        public IDictionary<ISaleEvent, ISettleSaleReturnEvent> Discounts { get; set; }
        #endregion

        #region IObjectContainer Members

        public string EventIdentifier
        {
            get { return SettleSaleReturnEvent.EventId; }
        }

        public string CompanyFileEventType
        {
            get { return BusinessEventOfType.SettleSaleReturnEvent.ToString(); }
        }

        public DateTime? DateOccurred
        {
            get { return SettleSaleReturnEvent.DateOccurred; }
        }

        public bool? IsNew
        {
            get { return SettleSaleReturnEvent.IsNew; }
        }

        #endregion
    }
}
