/*
 * Builds composite objects that bundle a typed object container with company data, lookup lists
 * and reference lists for a client, sending only the sets the client's cache lacks or holds out of
 * date. A public GetCompositeObject call creates the composite and its container, exposes the
 * client's reported set versions in _clientCacheState while the virtual SetupCompositeObject hook
 * runs, and clears them in a finally block. Subclasses override the hook and call the protected
 * Set helpers. Each helper gets the server's latest row version and row count, checks them with
 * IsObjectStale, and fills the composite only when the set is stale. Lookup and reference sets may
 * be cut to a delta of changed rows, and SetDetailsMap tells the client whether that happened,
 * while payroll and multi-currency availability are worked out once per instance and cached in
 * flag fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.API.Services.PayrollAU;
using VALNEVIK.Huxley.ApplicationServices.Container;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Presentation.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.Services.API.PayrollAU.Services;
using VALNEVIK.Huxley.Utilities.General;

namespace VALNEVIK.Huxley.ApplicationServices.Core
{
    /// <summary>
    /// TContainerClass needs a parameterless constructor because every GetCompositeObject call
    /// creates a fresh container, which callers see only through TContainerInterface.
    /// </summary>
    public abstract class ObjectContainerServiceBase<TContainerClass, TContainerInterface>
        : ApplicationServiceBase, IObjectContainerService<TContainerInterface>
        where TContainerClass : class, TContainerInterface, new()
        where TContainerInterface : class, IObjectContainer
    {
        /// <summary>
        /// Holds the client's reported set versions only while the versioned GetCompositeObject
        /// overload runs its setup hook. When it is null, IsObjectStale treats every set as stale
        /// and TryGetDeltaUpdate refuses deltas, so all data is sent in full.
        /// </summary>
        private IEnumerable<IObjectSetVersion> _clientCacheState;
        private IPresentationLookupService _lookupSrv;

        /// <summary>
        /// Each Searched flag records that its paired result flag has been computed, so the payroll
        /// settings query and the licence check run at most once per service instance.
        /// </summary>
        private bool _payrollSettingsSearched;
        private bool _payrollNotEnabled;
        private bool _multiCurrencyEnabled;
        private bool _multiCurrencySearched;

        protected ObjectContainerServiceBase(ICompanyFile cf) : base(cf){}

        /// <summary>
        /// Created on first use and reused for every later row-version and lookup query on this
        /// instance.
        /// </summary>
        private IPresentationLookupService LookupService
        {
            get
            {
                return _lookupSrv ??
                       (_lookupSrv = CreateService<IPresentationLookupService>());
            }
        }

        /// <summary>
        /// Returns true when the payroll settings service returns no settings. The answer is
        /// computed on the first call and cached, so later reference-set Abort checks cost nothing.
        /// </summary>
        private bool PayrollNotEnabled()
        {
            if (!_payrollSettingsSearched)
            {
                if (CompanyFile.Licence.ProductHasPayrollAvailable)
                {
                    _payrollNotEnabled = false;
                }

                var payrollSettingsService = (ISAPIPayrollSettingsService)CompanyFile.Application.CreateService<IPayrollSettingsService>(CompanyFile);
                _payrollNotEnabled = payrollSettingsService.GetPayrollSettings() == null;

                _payrollSettingsSearched = true;
            }

            return _payrollNotEnabled;
        }

        /// <summary>
        /// Reads the licence flag once and caches it. SetLookupValues and SetReferenceValues use it
        /// to fall back to the home currency from company settings.
        /// </summary>
        protected bool MultiCurrencyEnabled()
        {
            if (!_multiCurrencySearched)
            {
                _multiCurrencyEnabled = CompanyFile.Licence.ProductHasMultiCurrencyAvailable;
                _multiCurrencySearched = true;
            }

            return _multiCurrencyEnabled;
        }

        /// <summary>
        /// The client's versions stay visible to every staleness and delta check made during setup.
        /// They are cleared afterwards even if setup throws, so a later call on the same instance
        /// starts without them.
        /// </summary>
        public ICompositeObject<TContainerInterface> GetCompositeObject(IEnumerable<IObjectSetVersion> objectSetVersions)
        {
            var composite = new CompositeObjectBase<TContainerClass>();
            var container = new TContainerClass();
            composite.ObjectContainer = container;
            try
            {
                _clientCacheState = objectSetVersions;
                SetupCompositeObject(composite);
            }
            finally
            {
                _clientCacheState = null;
            }

            return composite;
        }

        /// <summary>
        /// This overload does not assign _clientCacheState, which is null outside the other
        /// overload. Every set therefore counts as stale and no deltas are built, and
        /// populateClientCache is handed to the two-argument hook.
        /// </summary>
        public ICompositeObject<TContainerInterface> GetCompositeObject(bool populateClientCache)
        {
            var composite = new CompositeObjectBase<TContainerClass>();
            var container = new TContainerClass();
            composite.ObjectContainer = container;
            try
            {
                SetupCompositeObject(composite, populateClientCache);
            }
            finally
            {
                _clientCacheState = null;
            }

            return composite;
        }

        /// <summary>
        /// A bool cannot be null, so this call binds to the IEnumerable overload and means "client
        /// has no cache": every set is sent in full.
        /// </summary>
        public ICompositeObject<TContainerInterface> GetCompositeObject()
        {
            return GetCompositeObject(null);
        }
        #region Non Lookup MetaData

        /// <summary>
        /// The default hooks do nothing, so the composite comes back with an empty container unless
        /// a subclass chooses which sets to fill.
        /// </summary>
        protected virtual void SetupCompositeObject(CompositeObjectBase<TContainerClass> composite)
        {
            // no-op
        }

        protected virtual void SetupCompositeObject(CompositeObjectBase<TContainerClass> composite, bool populateClientCache)
        {
            // no-op
        }

        /// <summary>
        /// Returns false when nothing is loaded: a null composite, no current user, or a client
        /// copy that is still current. Otherwise it returns true only if the loaded preferences are
        /// not new.
        /// </summary>
        protected bool SetUserPreferences(CompositeObjectBase<TContainerClass> composite)
        {
            if (composite == null)
            {
                return false;
            }

            if (CompanyFile.CurrentUser == null)
            {
                return false;
            }
            var srv = CreateService<ISAPIUserPreferencesService>();

            ulong latestRowVersion = srv.GetCurrentUserPreferenceVersion();

            // The row count is fixed at 1 because each user has a single preferences record. For
            // example, a client entry with version 7 and count 1 against a server version of 7 is
            // not stale, so nothing is sent.
            if (!IsObjectStale(SetType.UserPreferences, latestRowVersion, 1)) //user has one pref
            {
                return false;
            }

            composite.UserPreferences = srv.GetPreferences(CompanyFile.CurrentUser.Id);

            return !composite.UserPreferences.IsNew;
        }

        /// <summary>
        /// Follows the same pattern as the other Set helpers below. GetLatestRowVersion returns a
        /// pair whose Key is the latest row version and Value is the row count, the data is fetched
        /// only when stale, and true means the composite was filled.
        /// </summary>
        protected bool SetCompany(CompositeObjectBase<TContainerClass> composite)
        {
            if (composite == null)
            {
                return false;
            }

            var rowChange = LookupService.GetLatestRowVersion(SetType.Company);

            if (!IsObjectStale(SetType.Company, rowChange.Key, rowChange.Value))
            {
                return false;
            }

            var srv = CreateService<ICompanyService>();

            // Loads the company record with Id 1 whenever the Company set is stale.
            composite.Company = srv.GetCompanyById(1);

            return true;
        }

        protected bool SetCompanySettings(CompositeObjectBase<TContainerClass> composite)
        {
            if (composite == null)
            {
                return false;
            }

            // Follows the same stale check as SetCompany, keyed on the CompanySettings set, which
            // the home-currency fallbacks also version against.
            var rowChange = LookupService.GetLatestRowVersion(SetType.CompanySettings);

            if (!IsObjectStale(SetType.CompanySettings, rowChange.Key, rowChange.Value))
            {
                return false;
            }

            var srv = CreateService<ICompanySettingsService>();

            composite.CompanySettings = srv.GetSettings();

            return true;
        }

        protected bool SetCompanyPreferences(CompositeObjectBase<TContainerClass> composite)
        {
            if (composite == null)
            {
                return false;
            }

            var rowChange = LookupService.GetLatestRowVersion(SetType.CompanyPreferences);

            if (!IsObjectStale(SetType.CompanyPreferences, rowChange.Key, rowChange.Value))
            {
                return false;
            }

            var srv = CreateService<ICompanyPreferencesService>();

            composite.CompanyPreferences = srv.GetPreferences();

            return true;
        }

        protected bool SetAccountingProperties(CompositeObjectBase<TContainerClass> composite)
        {
            if (composite == null)
            {
                return false;
            }

            var rowChange = LookupService.GetLatestRowVersion(SetType.AccountingProperty);

            if (!IsObjectStale(SetType.AccountingProperty, rowChange.Key, rowChange.Value))
            {
                return false;
            }

            var srv = CreateService<IAccountingPropertiesService>();

            composite.AccountingProperties = srv.GetAccountingProperties();

            return true;
        }

        protected bool SetDefaultAccounts(CompositeObjectBase<TContainerClass> composite)
        {
            if (composite == null)
            {
                return false;
            }

            var rowChange = LookupService.GetLatestRowVersion(SetType.DefaultAccountSetting);

            if (!IsObjectStale(SetType.DefaultAccountSetting, rowChange.Key, rowChange.Value))
            {
                return false;
            }

            var srv = CreateService<IDefaultAccountSettingsService>();

            composite.DefaultAccounts = srv.GetDefaultAccounts();

            return true;
        }
        #endregion

        #region Lookup Meta Data
        /// <summary>
        /// Shared by all instances. It maps each reference set type to the set type whose row
        /// versions are checked, a predicate that skips the set, and a loader for all rows.
        /// LookupType can differ from the key: Tfn is versioned by TaxCode rows and PaymentDetail
        /// by PaymentMethod rows, but the data is stored and compared under the key.
        /// </summary>
        private static readonly IDictionary<SetType, ReferenceTuple> _referenceTuples =
            new Dictionary<SetType, ReferenceTuple>
            {
                {
                    SetType.GstTaxCode, new ReferenceTuple
                    {
                        LookupType = SetType.GstTaxCode,
                        Abort = _ => false,
                        GetObjects = a => a.Application.CreateService<ISAPITaxCodeService>(a).GetAllItems(false)
                    }
                },
                {
                    SetType.Tfn, new ReferenceTuple
                    {
                        LookupType = SetType.TaxCode,
                        Abort = a => false,
                        GetObjects = a => a.Application.CreateService<ISAPITaxCodeService>(a).GetAllItems(false)
                    }
                },
                {
                    SetType.PaymentDetail, new ReferenceTuple
                    {
                        LookupType = SetType.PaymentMethod,
                        Abort = _ => false,
                        GetObjects = a => a.Application.CreateService<ISAPIPaymentMethodService>(a).GetAllItems()
                    }
                },
                {
                    SetType.WagesPayrollCategory, new ReferenceTuple
                    {
                        LookupType = SetType.WagesPayrollCategory,
                        Abort = a => a.PayrollNotEnabled(),
                        GetObjects = a => a.Application.CreateService<IWagesPayrollCategoryService>(a).GetAllItems()
                    }
                },
                {
                    SetType.EntitlementPayrollCategory, new ReferenceTuple
                    {
                        LookupType = SetType.EntitlementPayrollCategory,
                        Abort = a => a.PayrollNotEnabled(),
                        GetObjects = a => a.Application.CreateService<IEntitlementPayrollCategoryService>(a).GetAllItems()
                    }
                },
                {
                    SetType.TaxPayrollCategory, new ReferenceTuple
                    {
                        LookupType = SetType.TaxPayrollCategory,
                        Abort = a => a.PayrollNotEnabled(),
                        GetObjects = a => a.Application.CreateService<ITaxPayrollCategoryService>(a).GetAllItems()
                    }
                },
                {
                    SetType.DeductionPayrollCategory, new ReferenceTuple
                    {
                        LookupType = SetType.DeductionPayrollCategory,
                        Abort = a => a.PayrollNotEnabled(),
                        GetObjects = a => a.Application.CreateService<IDeductionPayrollCategoryService>(a).GetAllItems()
                    }
                },
                {
                    SetType.ExpensePayrollCategory, new ReferenceTuple
                    {
                        LookupType = SetType.ExpensePayrollCategory,
                        Abort = a => a.PayrollNotEnabled(),
                        GetObjects = a => a.Application.CreateService<IExpensePayrollCategoryService>(a).GetAllItems()
                    }
                },
                {
                    SetType.SuperannuationDeductionBeforeTaxPayrollCategory, new ReferenceTuple
                    {
                        LookupType = SetType.SuperannuationDeductionBeforeTaxPayrollCategory,
                        Abort = a => a.PayrollNotEnabled(),
                        GetObjects = a => a.Application.CreateService<ISuperannuationDeductionBeforeTaxPayrollCategoryService>(a).GetAllItems()
                    }
                },
                {
                    SetType.SuperannuationDeductionAfterTaxPayrollCategory, new ReferenceTuple
                    {
                        LookupType = SetType.SuperannuationDeductionAfterTaxPayrollCategory,
                        Abort = a => a.PayrollNotEnabled(),
                        GetObjects = a => a.Application.CreateService<ISuperannuationDeductionAfterTaxPayrollCategoryService>(a).GetAllItems()
                    }
                },
                {
                    SetType.SuperannuationExpensePayrollCategory, new ReferenceTuple
                    {
                        LookupType = SetType.SuperannuationExpensePayrollCategory,
                        Abort = a => a.PayrollNotEnabled(),
                        GetObjects = a => a.Application.CreateService<ISuperannuationExpensePayrollCategoryService>(a).GetAllItems()
                    }
                },
                {
                    SetType.MultiCurrency, new ReferenceTuple
                    {
                        LookupType = SetType.MultiCurrency,
                        Abort = a => !a.MultiCurrencyEnabled(),
                        GetObjects = a => a.Application.CreateService<ICurrencyService>(a).GetAllItems()
                    }
                },
            };

        /// <summary>
        /// Abort receives the service instance so the static table can use its cached payroll and
        /// multi-currency answers. GetObjects receives only the company file.
        /// </summary>
        private struct ReferenceTuple
        {
            public SetType LookupType { get; set; }
            public Func<ObjectContainerServiceBase<TContainerClass, TContainerInterface>, bool> Abort { get; set; }
            public Func<ICompanyFile, IEnumerable<IBusinessObject>> GetObjects { get; set; }
        }

        /// <summary>
        /// Treats business objects as equal when their Ids match, with a matching hash, so
        /// AddReferenceValue can drop rows repeated by Id.
        /// </summary>
        private class BusinessObjectComparer : IEqualityComparer<IBusinessObject>
        {
            public bool Equals(IBusinessObject x, IBusinessObject y)
            {
                return x.Id == y.Id;
            }

            public int GetHashCode(IBusinessObject obj)
            {
                return obj.Id.GetHashCode();
            }
        }

        /// <summary>
        /// Returns true when the client must receive the set. Checks in order: no client cache, or
        /// a missing or invalid entry, means stale; both counts at zero means fresh; the
        /// maximum-value marker pair means fresh; otherwise any version or count difference means
        /// stale. For example, a client at version 120 with 10 rows against a server at 120 with 11
        /// rows is stale.
        /// </summary>
        protected bool IsObjectStale(SetType setType, ulong rowVersion, int rowCount)
        {
            if (_clientCacheState == null)
            {
                // All Object sets should be requested for this client
                return true;
            }

            // SingleOrDefault throws InvalidOperationException if the client reports the same set
            // type more than once.
            var clientSet = _clientCacheState.SingleOrDefault(x => x.SetType == setType);

            if (clientSet == null || !clientSet.IsValid())
            {
                return true;
            }

            if (clientSet.SetRowCount == 0 && rowCount == 0)
            {
                return false;
            }

            // The pair UInt64.MaxValue and Int32.MaxValue is always treated as fresh, whatever the
            // server reports. SetLookupValues checks the same pair before doing any queries.
            if (clientSet.SetVersion == UInt64.MaxValue && clientSet.SetRowCount == Int32.MaxValue)
            {
                return false;
            }

            // A client version ahead of the server's cannot be reconciled, so the whole set is
            // resent.
            if (clientSet.SetVersion > rowVersion)
            {
                return true;
            }

            return clientSet.SetVersion != rowVersion || clientSet.SetRowCount != rowCount;
        }

        /// <summary>
        /// Returns true when only rows changed since the client's SetVersion need sending, with
        /// delta holding those rows. Otherwise it returns false with an empty delta, and the caller
        /// keeps sending allRows.
        /// </summary>
        protected bool TryGetDeltaUpdate<T>(SetType setType, ulong rowVersion, int rowCount, IEnumerable<T> allRows, out IEnumerable<T> delta)
            where T : class, IEntity
        {
            delta = new List<T>();

            if (_clientCacheState == null)
            {
                // All Object sets should be sent for this customer
                return false;
            }

            var clientSet = _clientCacheState.SingleOrDefault(x => x.SetType == setType);

            if (clientSet == null || !clientSet.IsValid())
            {
                return false;
            }

			// Counts rows added since the client's snapshot by Id. For example, a client max
			// record Id of 50 with rows 49, 51 and 52 gives 2.
			var value = allRows.Count(x => x.Id > clientSet.SetMaxRecordId);
			bool isDeltaUpdate = IsDeltaUpdate(clientSet, rowVersion, rowCount, value);

            if (isDeltaUpdate)
            {
                //NOTE: THIS IS IMMUTABLE RECORD updates ONLY!
                if (typeof(IRowVersion).IsAssignableFrom(typeof(T)))
                {
                    // Keeps rows whose ChangeCtr, converted to ulong, is newer than the client's
                    // version. The query is lazy and runs when AddLookupValue or AddReferenceValue
                    // copies it into a list.
                    IEnumerable<IRowVersion> updates = allRows.Cast<IRowVersion>()
                        .Where(x => x.ChangeCtr.ToUlong() > clientSet.SetVersion);

                    delta = updates.Cast<T>();
                }
                else
                {
                    IEnumerable<IRowVersion> updates = allRows.Cast<IRowVersion>()
                        .Where(x => x.ChangeCtr.ToUlong() > clientSet.SetVersion);

                    delta = updates.Cast<T>();
                }
            }

            return isDeltaUpdate;
        }

		/// <summary>
		/// A delta is allowed only when the client's row count plus the newly added rows equals the
		/// server total, which means no rows vanished. For example, 10 cached rows plus 3 added
		/// against a server total of 13 gives a delta; a total of 12 forces a full resend.
		/// </summary>
		private bool IsDeltaUpdate(IObjectSetVersion clientSet, ulong rowVersion, int totalRowCount, int addedCount)
        {
			//if we lose the client set object abort
            if (clientSet == null || !clientSet.IsValid())
            {
                return false;
            }

			//both row counts are 0 meaning that the server set is empty and the client set is empty
            if (clientSet.SetRowCount == 0 && totalRowCount == 0)
            {
                return false;
            }

			//if the SetVersion which is the client set is more than the rowVersion (server set) abort
            if (clientSet.SetVersion > rowVersion)
            {
                return false;
            }

            //well actually it's inserted items as well as inactive 
            //deleted items or did not return items due to other business rules
            if (clientSet.SetRowCount > totalRowCount)
            {
                // * Lost some objects
                // * Total rows count didn't include inserted objects
                return false;
            }

			//otherwise
            if (clientSet.SetRowCount + addedCount - totalRowCount != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Replaces any existing entry for the set type with a new list copy, which also forces a
        /// deferred delta query to run now. A null composite or null rows leaves the composite
        /// unchanged.
        /// </summary>
        protected static void AddLookupValue(ICompositeObject<TContainerInterface> composite,
            IEnumerable<ILookupKey> lookupRows, SetType setType)
        {
            if (composite == null)
            {
                return;
            }
            if (lookupRows == null)
            {
                return;
            }
			composite.LookupData[setType] = new List<ILookupKey>(lookupRows);
		}

        private static void AddReferenceValue(ICompositeObject<TContainerInterface> composite,
            IEnumerable<IBusinessObject> referenceRows, SetType setType)
        {
            if (composite == null)
            {
                return;
            }

            if (referenceRows == null)
            {
                return;
            }

			// Distinct keeps the first object seen for each Id and drops later repeats.
			composite.ReferenceData[setType] = new List<IBusinessObject>(referenceRows.Distinct(new BusinessObjectComparer()));
		}

        /// <summary>
        /// True when the optional abort check does not fire and the client reported any entry for
        /// the set type, whatever its version.
        /// </summary>
        protected bool IsSetTypeCachedInClient(SetType setType, Func<bool> abort = null)
        {
            if (abort != null && abort())
            {
                return false;
            }

            return _clientCacheState != null && _clientCacheState.Any(x => x.SetType == setType);
        }

        /// <summary>
        /// Routes a lookup set to the right loader. Marker entries and a null composite return
        /// false. A non-multi-currency Currency set falls back to company settings. The listed set
        /// types are fetched in full and trimmed in memory, and all other set types use a summary
        /// query that lets the server filter rows.
        /// </summary>
        protected bool SetLookupValues(CompositeObjectBase<TContainerClass> composite,
                                        SetType setType)
        {
            if (composite == null)
            {
                return false;
            }

            if (_clientCacheState != null && _clientCacheState.Any(x =>
                x.SetType == setType && x.SetVersion == UInt64.MaxValue &&
                x.SetRowCount == Int32.MaxValue))
            {
                // Return False, to stop SyncRowVersion from triggering an excessive combo box dropdown list refresh.
                // The HcCurrencySelection control SelectedValueChanged() handler invokes the IsMultiCurrency entity / cached object.
                return false;
            }

            if (setType == SetType.Currency && !MultiCurrencyEnabled())
            {
                // multi-currency not available so just set the home currency, from settings
                return SetLookupValuesForCurrencyFromCompanySettings(composite);
            }

            if (setType == SetType.Account ||
                setType == SetType.Contact ||
                setType == SetType.Currency ||
                setType == SetType.Job ||
                setType == SetType.Item ||
                setType == SetType.EmployeeCard)   
            {
                return SetLookupValuesWithGetAllQuery(composite, setType);
            }

            return SetLookupValuesWithDeltaQuery(composite, setType);
        }

        /// <summary>
        /// Checks staleness against the set's own row version and count, and returns true only when
        /// it filled the composite.
        /// </summary>
        private bool SetLookupValuesWithGetAllQuery(CompositeObjectBase<TContainerClass> composite,
                                                    SetType setType)
        {
            var rowChange = LookupService.GetLatestRowVersion(setType);
            ulong latestRowVersion = rowChange.Key;
            int rowCount = rowChange.Value;

            if (IsObjectStale(setType, latestRowVersion, rowCount))
            {
                // Object contains details of the Object set being returned to the client
                // Client can use details to send latest version to retrieve a Delta collection of objects
                SetLookupValuesImpl(composite, setType, latestRowVersion, rowCount);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The client's highest record Id, or 0 without an entry, goes to the summary query. The
        /// summary's AddedRowCount then feeds IsDeltaUpdate in the role the Id count plays in
        /// TryGetDeltaUpdate.
        /// </summary>
        private bool SetLookupValuesWithDeltaQuery(CompositeObjectBase<TContainerClass> composite,
                                                    SetType setType)
        {
            IObjectSetVersion clientSet = null;
            int clientSetMaxRecordId = 0;

            if (_clientCacheState != null)
            {
                clientSet = _clientCacheState.SingleOrDefault(x => x.SetType == setType);
                clientSetMaxRecordId = clientSet == null ? 0 : clientSet.SetMaxRecordId;
            }

            IRowVersionSummary versionSummary = LookupService.GetLatestRowVersionSummary(setType, clientSetMaxRecordId);

            ulong rowVersion = versionSummary.MaxRowVersion;
            int rowCount = versionSummary.TotalRowCount;

            if (IsObjectStale(setType, rowVersion, rowCount))
            {
                SetLookupValuesDelta(composite, setType, versionSummary, clientSet);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Fetches every lookup row unfiltered, then swaps in the in-memory delta when the client's
        /// copy can be patched.
        /// </summary>
        private void SetLookupValuesImpl(CompositeObjectBase<TContainerClass> composite,
            SetType setType, ulong rowVersion, int rowCount)
        {
            IEnumerable<ILookupKey> lookupRows = LookupService.GetAllLookups(setType, null);

            IEnumerable<ILookupKey> deltaData;
            bool isDeltaUpdate = TryGetDeltaUpdate(setType, rowVersion, rowCount, lookupRows, out deltaData);

            if (isDeltaUpdate)
            {
                lookupRows = deltaData;
            }

            //Tells the client whether this object set (reference or lookup details) can be cached for this session or not.
            composite.SetDetailsMap[setType] = new ObjectSetDetails { IsDeltaUpdate = isDeltaUpdate };
            //Client only asks for delta-delta updates
            AddLookupValue(composite, lookupRows, setType);
        }

        private void SetLookupValuesDelta(CompositeObjectBase<TContainerClass> composite,
                               SetType setType,
                               IRowVersionSummary versionSummary,
                               IObjectSetVersion clientSet)
        {
            // IsDeltaUpdate returns false for a null clientSet, so clientSet is always non-null
            // when the range filter below reads its SetVersion.
            bool isDeltaUpdate = IsDeltaUpdate(clientSet, versionSummary.MaxRowVersion, versionSummary.TotalRowCount, versionSummary.AddedRowCount);

            // For a delta, the service is asked only for rows at or after the client's version.
            // Otherwise the filter is null and all rows are returned.
            LookupRangeFilter rangeFilter = isDeltaUpdate
                                      ? new LookupRangeFilter { MinRowVersion = (clientSet.SetVersion) }
                                      : null;

            IEnumerable<ILookupKey> lookupRows = LookupService.GetAllLookups(setType, rangeFilter);

            //Tells the client whether this object set (reference or lookup details) can be cached for this session or not.
            composite.SetDetailsMap[setType] = new ObjectSetDetails { IsDeltaUpdate = isDeltaUpdate };

            AddLookupValue(composite, lookupRows, setType);
        }

        /// <summary>
        /// Returns false for a null composite, a set type missing from the reference table, or a
        /// set whose Abort predicate fires. Staleness uses the row version of the tuple's
        /// LookupType, but is compared with the client entry stored under setType.
        /// </summary>
        protected bool SetReferenceValues(CompositeObjectBase<TContainerClass> composite,
                                         SetType setType)
        {
            if (composite == null)
            {
                return false;
            }

            if (!_referenceTuples.ContainsKey(setType))
            {
                return false;
            }

            ReferenceTuple referenceTuple = _referenceTuples[setType];

            if (referenceTuple.Abort(this))
            {
                return false;
            }

            if (setType == SetType.MultiCurrency && !MultiCurrencyEnabled())
            {
                // multi-currency not available so just set the home currency, from settings
                return SetReferenceValuesForCurrencyFromCompanySettings(composite);
            }

            var rowChange = LookupService.GetLatestRowVersion(referenceTuple.LookupType);
            ulong latestRowVersion = rowChange.Key;
            int rowCount = rowChange.Value;

            if (IsObjectStale(setType, latestRowVersion, rowCount))
            {
                // Object contains details of the Object set being returned to the client
                // Client can use details to send latest version to retrieve a Delta collection of objects
                SetReferenceValuesImpl(composite, setType, referenceTuple, latestRowVersion, rowCount);
                return true;
            }

            return false;
        }

        private void SetReferenceValuesImpl(CompositeObjectBase<TContainerClass> composite,
            SetType setType, ReferenceTuple referenceTuple, ulong rowVersion, int rowCount)
        {
            // Loads every row through the tuple's loader before any delta trimming, so the cost of
            // the full query is paid even when only a delta is sent.
            IEnumerable<IBusinessObject> referenceRows = referenceTuple.GetObjects(CompanyFile);

            IEnumerable<IBusinessObject> deltaData;
            bool isDeltaUpdate = TryGetDeltaUpdate(setType, rowVersion, rowCount, referenceRows, out deltaData);

            if (isDeltaUpdate)
            {
                referenceRows = deltaData;
            }
            
            //Tells the client whether this object set (reference or lookup details) can be cached for this session or not.
            composite.SetDetailsMap[setType] = new ObjectSetDetails { IsDeltaUpdate = isDeltaUpdate };
            AddReferenceValue(composite, referenceRows, setType);
        }

        // For situation where there are no multi-currency codes but a "home" currency defined in the company file settings.
        private bool SetLookupValuesForCurrencyFromCompanySettings(CompositeObjectBase<TContainerClass> composite)
        {
            // The home currency changes with company settings, so the Currency set is versioned by
            // CompanySettings row changes while its rows still come from the Currency lookups.
            var rowChange = LookupService.GetLatestRowVersion(SetType.CompanySettings);

            if (IsObjectStale(SetType.Currency, rowChange.Key, rowChange.Value))
            {
                SetLookupValuesImpl(composite, SetType.Currency, rowChange.Key, rowChange.Value);
                return true;
            }

            return false;
        }

        // For situation where there are no multi-currency codes but a "home" currency defined in the company file settings.
        private bool SetReferenceValuesForCurrencyFromCompanySettings(CompositeObjectBase<TContainerClass> composite)
        {
            // Versions the MultiCurrency reference set by CompanySettings changes and loads it
            // through the MultiCurrency table entry.
            var rowChange = LookupService.GetLatestRowVersion(SetType.CompanySettings);

            if (IsObjectStale(SetType.MultiCurrency, rowChange.Key, rowChange.Value))
            {
                ReferenceTuple referenceTuple = _referenceTuples[SetType.MultiCurrency];

                SetReferenceValuesImpl(composite, SetType.MultiCurrency, referenceTuple, rowChange.Key, rowChange.Value);
                return true;
            }

            return false;
        }
        #endregion

        /// <summary>
        /// Creates a service bound to this instance's company file. The lookup service and every
        /// Set helper obtain their services through it.
        /// </summary>
        protected TService CreateService<TService>()
            where TService : class, IService
        {
            return CompanyFile.Application.CreateService<TService>(CompanyFile);
        }
    }
}
