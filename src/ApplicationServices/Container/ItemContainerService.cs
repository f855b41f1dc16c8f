/*
 * Carries one item together with its registers, image, custom field and list definitions, price
 * levels, per-location summaries, quantity totals and several change flags. The class is marked
 * serializable and has no behaviour of its own.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using System;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.API.Services.Accounting;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.Events;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.VersionIndependent.Utilities;
using Account = VALNEVIK.Huxley.API.Entities.Account;
using Card = VALNEVIK.Huxley.API.Entities.Card;
using CompanyFile = VALNEVIK.Huxley.API.Entities.CompanyFile;
using PaymentMethod = VALNEVIK.Huxley.API.Entities.PaymentMethod;
using ProductCode = VALNEVIK.Huxley.API.Configuration.ProductCode;
using ComplianceRegion = VALNEVIK.Huxley.API.Configuration.ComplianceRegion;
using Multiple40Migrator = VALNEVIK.Huxley.Services.API.Import.Multiple40.Multiple40Migrator;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
    /// <summary>
    /// No constructor is declared, so every list and enumerable property is null until assigned,
    /// and every flag starts false.
    /// </summary>
    [Serializable]
    public class ItemContainer : IItemContainer
    {
        public IItem Item
        {
            get;
            set;
        }

        public IList<IItemRegister> ItemRegisters
        {
            get;
            set;
        }

        public IItemImage ItemImage
        {
            get;
            set;
        }

        /// <summary>
        /// RemoveItemImage is independent of ItemImage; this class does not link them, so setting
        /// one leaves the other unchanged.
        /// </summary>
        public bool RemoveItemImage
        {
            get;
            set;
        }

        /// <summary>
        /// Properties with internal setters can be assigned only by code in this assembly; callers
        /// elsewhere can only read them.
        /// </summary>
        public IEnumerable<ICustomField> CustomFields
        {
            get;
            internal set;
        }

        public IEnumerable<ICustomList> CustomLists
        {
            get;
            internal set;
        }

        public IEnumerable<ICustomListValue> CustomListValues
        {
            get;
            internal set;
        }

        public IEnumerable<IPriceLevel> PriceLevels
        {
            get;
            internal set;
        }

        public IList<IItemLocationSummary> ItemLocationSummary
        {
            get;
            set;
        }

        /// <summary>
        /// OnHandQuantity is a double while the other quantities and CurrentValue are decimal, so
        /// arithmetic that mixes them needs an explicit conversion.
        /// </summary>
        public double OnHandQuantity
        {
            get;
            internal set;
        }

        public decimal OnOrderQuantity
        {
            get;
            internal set;
        }

        public decimal OnCommittedQuantity
        {
            get;
            internal set;
        }

        public decimal CurrentValue
        {
            get;
            internal set;
        }

        public bool IsPurchasedStateChanged
        {
            get;
            set;
        }

        public bool IsSoldStateChanged
        {
            get;
            set;
        }

        public bool ItemIsInUse
        {
            get;
            set;
        }
    }
}
