// Stand-in for the product's service framework (VALNEVIK.Huxley.BusinessLayer.Framework.Core): the registration attribute, the service base,
// the in-memory company file with its application (CreateService finds the class registered for a contract, else hands out the generic service),
// and the generic entity and generic service stand-ins over the company file's entity store. No business rules are rebuilt here, but for
// the reversal of a document (GetReversal): a new one of its values and lines, its amounts and quantities negated (the price of a unit kept);
// the generic service asks the documents' rules (BusinessLayer.Services.Documents.cs: totals, inclusive tax, conversions, templates, numbers)
// first. A new entity (GetNew..., Create..., a new line) has the business layer's defaults: it is active (visible) and its text is empty where
// none is given.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Diagnostics;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.BusinessLayer.API.Repositories;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Services.API.Configuration;
using VALNEVIK.Huxley.Services.API.Core;

namespace VALNEVIK.Huxley.BusinessLayer.Framework.Core
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RegisterProfiledTypeAttribute : Attribute
    {
        public RegisterProfiledTypeAttribute()
            : this(null, ProductCode.Default, ComplianceRegion.Default)
        {
        }

        public RegisterProfiledTypeAttribute(Type contract)
            : this(contract, ProductCode.Default, ComplianceRegion.Default)
        {
        }

        public RegisterProfiledTypeAttribute(Type contract, ProductCode productCode)
            : this(contract, productCode, ComplianceRegion.Default)
        {
        }

        public RegisterProfiledTypeAttribute(Type contract, ProductCode productCode, ComplianceRegion complianceRegion)
        {
            Contract = contract;
            ProductCode = productCode;
            Region = complianceRegion;
        }

        public Type Contract { get; private set; }
        public ProductCode ProductCode { get; set; }
        public ComplianceRegion Region { get; set; }

        /// <summary>The contract, as a registration that names its arguments gives it.</summary>
        public Type Interface { get { return Contract; } set { Contract = value; } }
        public ComplianceRegion ComplianceRegion { get { return Region; } set { Region = value; } }
    }

    public abstract class ServiceBase
    {
        protected ServiceBase(IApplication application)
        {
            Application = application;
        }

        public IApplication Application { get; private set; }
    }

    /// <summary>An open company file, held in memory with its product profile and its store of entities.</summary>
    public class CompanyFile : ICompanyFile, ISAPICompanyFile, IIntCompanyFile
    {
        private readonly List<IEntity> _entities = new List<IEntity>();
        private int _lastId;

        public CompanyFile(ProductCode productCode, ComplianceRegion complianceRegion)
        {
            ProductProfile = new ProductProfile(productCode, complianceRegion);
            Culture = new Culture(complianceRegion);
            // the program runs in the culture of the file it opened (the desktop client in its country's): the imports parse with it
            System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.CurrentUICulture = Culture.CultureInfo;
            Application = new Application(this);
            Licence = new Licence(ProductProfile, this);
            Connection = new Connection { CompanyFile = this };
            CurrentUser = GenericEntity.Create<IUser>();
            Insert(CurrentUser);
        }

        public IApplication Application { get; private set; }
        public IUser CurrentUser { get; private set; }
        public IConnection Connection { get; private set; }
        public ILicence Licence { get; private set; }
        public IProductProfile ProductProfile { get; private set; }
        public bool IsOnlineFile { get; set; }
        public IBRVPolicy BRVPolicy { get; } = new BRVPolicy();
        public ICulture Culture { get; private set; }
        public IAccountingProperties AccountingProperties { get { return Application.CreateService<IAccountingPropertiesService>(this).GetAccountingProperties(); } }
        public IDefaultAccountSettingsService DefaultAccountSettingsService { get { return Application.CreateService<IDefaultAccountSettingsService>(this); } }
        public Guid CloudDataFileGuid { get; set; } = Guid.NewGuid();
        public int UIAccessFlags { get; set; }
        public IContainer Container { get { return null; } }
        public Guid Id { get; } = Guid.NewGuid();
        public IRepositoryFactory RepositoryFactory { get; } = new RepositoryFactory();
        public ICompany Company { get { return Entities(typeof(ICompany)).Cast<ICompany>().FirstOrDefault() ?? (ICompany)Insert(GenericEntity.Create<ICompany>()); } }

        public IDataContext GetNewUnitOfWork(bool readOnly)
        {
            return new DataContext();
        }

        public IUnitOfWork GetSummaryDataSession(bool readOnly)
        {
            return new DataContext();
        }

        public IDataSession GetNewDataSession()
        {
            return new DataContext();
        }

        /// <summary>The stored entities that are of the given contract.</summary>
        public IEnumerable<IEntity> Entities(Type contract)
        {
            return _entities.Where(contract.IsInstanceOfType).ToList();
        }

        public IEntity Insert(IEntity entity)
        {
            if (!_entities.Contains(entity))
            {
                entity.Id = ++_lastId;
                _entities.Add(entity);
            }
            GiveLinesIds(entity);
            var businessObject = entity as IBusinessObject;
            if (businessObject != null)
            {
                businessObject.IsNew = false;
            }
            var stored = entity as GenericEntity;
            if (stored != null)
            {
                stored.Track();
            }
            return entity;
        }

        public void Delete(IEntity entity)
        {
            _entities.Remove(entity);
        }

        /// <summary>The store's own list of its entities (a transaction scope puts it back as it was).</summary>
        internal List<IEntity> Stored
        {
            get { return _entities; }
        }

        /// <summary>The lines an entity keeps (business objects that are no aggregate roots) get their ids when it is stored, as entities do.</summary>
        private void GiveLinesIds(IEntity entity)
        {
            var lists = entity.GetType().GetInterfaces().SelectMany(t => t.GetProperties())
                .Where(p => p.GetIndexParameters().Length == 0 && GenericEntity.ElementType(p.PropertyType) != null);
            foreach (var line in lists.SelectMany(p => ((IEnumerable)p.GetValue(entity) ?? new object[0]).OfType<IBusinessObject>()).Where(l => !(l is IAggregateRoot) && l.Id == 0))
            {
                line.Id = ++_lastId;
            }
        }
    }

    /// <summary>The company file's culture: its country's (en-AU, en-NZ), else the one the program runs in.</summary>
    public class Culture : ICulture
    {
        public Culture(ComplianceRegion complianceRegion)
        {
            CultureInfo = complianceRegion == ComplianceRegion.Australia ? System.Globalization.CultureInfo.GetCultureInfo("en-AU")
                : complianceRegion == ComplianceRegion.NewZealand ? System.Globalization.CultureInfo.GetCultureInfo("en-NZ")
                : System.Globalization.CultureInfo.CurrentCulture;
        }

        public System.Globalization.CultureInfo CultureInfo { get; private set; }
    }

    public class ProductProfile : IProductProfile
    {
        public ProductProfile(ProductCode productCode, ComplianceRegion complianceRegion)
        {
            ProductCode = productCode;
            ComplianceRegion = complianceRegion;
        }

        public ProductCode ProductCode { get; private set; }
        public ComplianceRegion ComplianceRegion { get; private set; }
    }

    /// <summary>The licence stays in force: this stand-in grants no product feature and holds no key. It names the company file it is for (its own id).</summary>
    public class Licence : ILicence
    {
        private readonly ISAPICompanyFile _companyFile;

        public Licence(IProductProfile productProfile, ISAPICompanyFile companyFile)
        {
            ProductProfile = productProfile;
            _companyFile = companyFile;
        }

        public IProductProfile ProductProfile { get; private set; }
        public bool ProductHasPayrollAvailable { get { return false; } }
        public bool ProductHasMultiCurrencyAvailable { get { return false; } }
        public Guid? DataFileGuid { get { return _companyFile.CloudDataFileGuid; } }
    }

    /// <summary>The company file's connection: its store is in memory, not on an SQL Azure database.</summary>
    public class Connection : ISAPIConnection
    {
        /// <summary>The company file whose store the connection reaches (a transaction scope keeps it as it was).</summary>
        internal CompanyFile CompanyFile { get; set; }

        public bool IsSqlAzureConnection { get { return false; } }
        public string ConnectionString { get { return null; } }
        public bool IsForInProcMode { get { return true; } }
    }

    public class DataContext : IDataContext
    {
        private readonly Memoizer _memoizer = new Memoizer();

        public IMemoizer Memoizer { get { return _memoizer; } }

        public void SubmitChanges()
        {
        }

        public void Dispose()
        {
        }
    }

    /// <summary>Keeps one property bag of each contract asked for (the validation context) for the unit of work.</summary>
    public class Memoizer : IMemoizer
    {
        private readonly Dictionary<Type, object> _properties = new Dictionary<Type, object>();
        private readonly Dictionary<object, object> _results = new Dictionary<object, object>();

        public T GetProperty<T>()
        {
            return GetOrAddProperty(() => (T)GenericEntity.Create(typeof(T)));
        }

        public T GetOrAddProperty<T>(Func<T> create)
        {
            object property;
            if (!_properties.TryGetValue(typeof(T), out property))
            {
                property = create();
                _properties[typeof(T)] = property;
            }
            return (T)property;
        }

        /// <summary>What a function gave for these arguments in this unit of work, asked once.</summary>
        public TResult GetOrAddResult<T1, T2, TResult>(Func<T1, T2, TResult> create, T1 first, T2 second)
        {
            object result;
            var key = Tuple.Create(create.Method, (object)first, (object)second);
            if (!_results.TryGetValue(key, out result))
            {
                result = create(first, second);
                _results[key] = result;
            }
            return (TResult)result;
        }
    }

    /// <summary>The application's settings; the online services' addresses are empty until a setting points them at a server.</summary>
    public class ConfigurationSettings : IConfigurationSettings
    {
        public bool RunNewStack { get; set; }
        public string ValnevikIdDomain { get; set; }
        public string HuxleyServerValnevikIdClientId { get; set; }
        public string HuxleyServerValnevikIdClientSecret { get; set; }
        public string PurplePayValnevikIdResourceId { get; set; }
        public string PurplePayResourceId { get; set; }
        public string PurplePayApi { get; set; }
        public IIdamConfigurationSettings IdamConfigurationSettings { get; set; }
        public string FlareOnboardingServiceUrl { get; set; }
        public string FlareOnboardingServiceResourceId { get; set; }
        public string InvoiceFinanceApi { get; set; }
        public string InvoiceFinanceResourceId { get; set; }
        public string AuditNotificationServiceBusQueueConnectionString { get; set; }
        public string AuditNotificationServiceBusQueueName { get; set; }
        public string PopeyeApiUrl { get; set; }
        public string PopeyeApiDeveloperKey { get; set; }
    }

    /// <summary>The sign-in (IDAM) settings; empty until a setting is given.</summary>
    public class IdamConfigurationSettings : IIdamConfigurationSettings
    {
        public string AuthorizationServerHost { get; set; }
        public string SecondaryClientId { get; set; }
        public string SecondaryClientSecret { get; set; }
    }

    /// <summary>The company file's application: creates services by their contracts (and a service class asked for by name, with the company file).</summary>
    public class Application : IApplication
    {
        private static readonly Lazy<ILookup<Type, Tuple<Type, RegisterProfiledTypeAttribute>>> Registrations =
            new Lazy<ILookup<Type, Tuple<Type, RegisterProfiledTypeAttribute>>>(() =>
                typeof(Application).Assembly.GetTypes()
                    .Where(t => t.IsClass && !t.IsAbstract)
                    .SelectMany(t => t.GetCustomAttributes<RegisterProfiledTypeAttribute>().Select(a => Tuple.Create(t, a)))
                    .ToLookup(r => r.Item2.Contract));

        private readonly CompanyFile _companyFile;

        public Application(CompanyFile companyFile)
        {
            _companyFile = companyFile;
            ConfigurationSettings = new ConfigurationSettings { IdamConfigurationSettings = new IdamConfigurationSettings() };
            ClientTime = DateTime.Now;
        }

        public IConfigurationSettings ConfigurationSettings { get; private set; }
        public Version Version { get { return typeof(Application).Assembly.GetName().Version; } }

        /// <summary>The time on the client's clock, as the host tells it (the machine's, when the file opens).</summary>
        public DateTime? ClientTime { get; set; }

        public T CreateService<T>(ICompanyFile companyFile)
        {
            return (T)CreateService(typeof(T), companyFile);
        }

        /// <summary>A service that reports the audit history of its changes to the notifier given, where it takes one.</summary>
        public T CreateService<T>(ICompanyFile companyFile, VALNEVIK.Huxley.API.AuditHistory.IAuditHistoryNotifier auditHistoryNotifier)
        {
            var service = CreateService<T>(companyFile);
            var auditable = service as VALNEVIK.Huxley.API.AuditHistory.IAuditableService;
            if (auditable != null)
            {
                auditable.InjectAuditHistoryNotifier(auditHistoryNotifier);
            }
            return service;
        }

        public object CreateService(Type serviceType)
        {
            return CreateService(serviceType, _companyFile);
        }

        public object CreateService(Type serviceType, ICompanyFile companyFile)
        {
            var profile = companyFile.ProductProfile;
            var registered = Registrations.Value[serviceType]
                .OrderByDescending(r => r.Item2.Region == profile.ComplianceRegion)
                .ThenByDescending(r => r.Item2.ProductCode == profile.ProductCode)
                .Select(r => r.Item1)
                .FirstOrDefault();
            if (registered != null)
            {
                // with the company file; a parameter after it that is optional (a client for tests to give) takes its default
                var constructor = registered.GetConstructors().OrderBy(c => c.GetParameters().Length)
                    .First(c => c.GetParameters().Length > 0 && c.GetParameters()[0].ParameterType.IsInstanceOfType(companyFile) && c.GetParameters().Skip(1).All(p => p.IsOptional));
                return constructor.Invoke(new object[] { companyFile }.Concat(constructor.GetParameters().Skip(1).Select(p => p.DefaultValue)).ToArray());
            }
            if (serviceType.IsInterface)
            {
                return GenericService.Create(serviceType, (CompanyFile)companyFile);
            }
            if (!serviceType.IsAbstract && serviceType.GetConstructor(new[] { typeof(ICompanyFile) }) != null)
            {
                return Activator.CreateInstance(serviceType, companyFile);
            }
            throw new InvalidOperationException("No service is registered for " + serviceType.FullName);
        }
    }

    /// <summary>
    /// A property bag that implements any entity contract: properties keep what is set (an amount set, as its own amount of that value),
    /// collections and parts (an item's sold item: business objects that are no aggregate roots) start empty; a property named
    /// Tracked&lt;Name&gt; reads the value Name had when the entity was last stored (before that, the empty value of its type); Clone() copies it.
    /// </summary>
    public class GenericEntity : DispatchProxy
    {
        private Dictionary<string, object> _values = new Dictionary<string, object>();

        public static T Create<T>()
        {
            return (T)Create(typeof(T));
        }

        public static object Create(Type contract)
        {
            var widest = Widest(contract);
            return DispatchProxy.Create(widest, BusinessClass(widest));
        }

        private static readonly Lazy<List<Type>> BusinessClasses = new Lazy<List<Type>>(() =>
            typeof(GenericEntity).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(GenericEntity))).ToList());

        /// <summary>The business layer's class of an entity contract (ICompanyPreferences: CompanyPreferences), where one is declared, else the generic entity.</summary>
        private static Type BusinessClass(Type contract)
        {
            return BusinessClasses.Value.FirstOrDefault(t => contract.GetInterfaces().Append(contract).Any(i => i.Name == "I" + t.Name)) ?? typeof(GenericEntity);
        }

        /// <summary>The one interface of the assembly that extends all others that extend the contract, so that casts to it succeed.</summary>
        internal static Type Widest(Type contract)
        {
            var wider = contract.Assembly.GetTypes()
                .Where(t => t.IsInterface && !t.ContainsGenericParameters && t != contract && contract.IsAssignableFrom(t))
                .ToList();
            var widest = wider.Where(t => wider.All(o => o.IsAssignableFrom(t) || !t.IsAssignableFrom(o))).ToList();
            return widest.Count == 1 && wider.All(t => t.IsAssignableFrom(widest[0])) ? widest[0] : contract;
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            if (method.Name.StartsWith("set_", StringComparison.Ordinal) && args.Length == 1)
            {
                // an amount handed in is kept as the entity's own amount of that value (a line copied from another keeps its unit price, not shares it)
                _values[method.Name.Substring(4)] = args[0] is IMutableAmount && args[0] is GenericEntity ? ((GenericEntity)args[0]).Copy() : args[0];
                return null;
            }
            if (method.Name.StartsWith("get_", StringComparison.Ordinal) && args.Length == 0)
            {
                object value;
                var name = method.Name.Substring(4);
                if (!_values.ContainsKey(name) && name.StartsWith("Tracked", StringComparison.Ordinal) && name.Length > 7)
                {
                    return TrackedValue(name.Substring(7), method.ReturnType);
                }
                if (!_values.TryGetValue(name, out value))
                {
                    value = name == "IsNew" ? true : InitialValue(method.ReturnType);
                    _values[name] = value;
                }
                return value;
            }
            if (method.Name == "Clone" && args.Length == 0)
            {
                // a copy of the entity: its own property bag with the same values
                var copy = (GenericEntity)MemberwiseClone();
                copy._values = new Dictionary<string, object>(_values);
                return copy;
            }
            return DefaultOf(method.ReturnType);
        }

        /// <summary>
        /// A new entity that reverses this one (GetReversal(event)): its values, card and lines, each line and part copied, each amount (an
        /// IMutableAmount's value, a decimal named ...Amount) and each quantity (a line's UnitCount) negated, the price of a unit (Unit...Amount...)
        /// kept, so that units times price still make the amount; marked a reversal where it has the flag; a stored entity it holds stays shared.
        /// </summary>
        internal GenericEntity Reversal()
        {
            var copy = (GenericEntity)MemberwiseClone();
            var amount = this is IMutableAmount ? "Value" : null;
            copy._values = _values.Where(v => v.Key != "Id").ToDictionary(v => v.Key, v => IsUnitPrice(v.Key) ? Copied(v.Value)
                : v.Value is decimal && (v.Key == amount || v.Key.EndsWith("Amount", StringComparison.Ordinal) || v.Key.EndsWith("UnitCount", StringComparison.Ordinal)) ? -(decimal)v.Value : Reversed(v.Value));
            copy._tracked = new Dictionary<string, object>();
            if (this is IBusinessObject)
            {
                copy._values["IsNew"] = true;
            }
            if (GetType().GetInterfaces().Any(i => i.GetProperty("IsReversal") != null))
            {
                copy._values["IsReversal"] = true;
            }
            return copy;
        }

        /// <summary>The price or cost of one unit (UnitAmount, UnitAmountInclusive): a reversal keeps it.</summary>
        private static bool IsUnitPrice(string name)
        {
            return name.StartsWith("Unit", StringComparison.Ordinal) && name.Contains("Amount", StringComparison.Ordinal);
        }

        /// <summary>A part kept as it is in a copy of its own (a unit price's amount); any other value as it is.</summary>
        private static object Copied(object value)
        {
            var part = value as GenericEntity;
            return part == null || part is IAggregateRoot ? value : part.Copy();
        }

        private static object Reversed(object value)
        {
            var entity = value as GenericEntity;
            if (entity != null)
            {
                return entity is IAggregateRoot ? entity : entity.Reversal();
            }
            var list = value as IList;
            if (list != null && !value.GetType().IsArray)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in list)
                {
                    copy.Add(Reversed(item));
                }
                return copy;
            }
            var dictionary = value as IDictionary;
            if (dictionary != null)
            {
                var copy = (IDictionary)Activator.CreateInstance(value.GetType());
                foreach (DictionaryEntry item in dictionary)
                {
                    copy.Add(item.Key, Reversed(item.Value));
                }
                return copy;
            }
            return value;
        }

        /// <summary>The entity's property bag, by property name (the document rules copy it; a transaction scope puts it back).</summary>
        internal Dictionary<string, object> Values
        {
            get { return _values; }
            set { _values = value; }
        }

        /// <summary>A copy of the entity: its own property bag with the same values.</summary>
        internal GenericEntity Copy()
        {
            var copy = (GenericEntity)MemberwiseClone();
            copy._values = new Dictionary<string, object>(_values);
            return copy;
        }

        /// <summary>The values of the entity's properties as it was last stored; a property named Tracked&lt;Name&gt; reads Name from them.</summary>
        private Dictionary<string, object> _tracked = new Dictionary<string, object>();

        internal void Track()
        {
            _tracked = _values.ToDictionary(v => v.Key, v => v.Value is IMutableAmount ? ((IMutableAmount)v.Value).Value : v.Value);
        }

        private object TrackedValue(string name, Type type)
        {
            object value;
            if (_tracked.TryGetValue(name, out value) && value != null)
            {
                return value;
            }
            var underlying = Nullable.GetUnderlyingType(type);
            return underlying != null ? Activator.CreateInstance(underlying) : DefaultOf(type);
        }

        private static object InitialValue(Type type)
        {
            var elementType = ElementType(type);
            if (elementType != null)
            {
                return Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
            }
            if (type.IsInterface && (!typeof(IEntity).IsAssignableFrom(type) || IsPart(type)) && !typeof(IEnumerable).IsAssignableFrom(type))
            {
                return DefaultOf(type) ?? Create(type);
            }
            return DefaultOf(type);
        }

        /// <summary>A part of its entity (an item's sold item): a business object of its own that is no aggregate root.</summary>
        private static bool IsPart(Type type)
        {
            return typeof(IBusinessObject).IsAssignableFrom(type) && !typeof(IAggregateRoot).IsAssignableFrom(type);
        }

        internal static Type ElementType(Type type)
        {
            if (type == typeof(string) || !typeof(IEnumerable).IsAssignableFrom(type) || !type.IsGenericType)
            {
                return null;
            }
            return type.GetGenericArguments().Length == 1 ? type.GetGenericArguments()[0] : null;
        }

        internal static object DefaultOf(Type type)
        {
            if (type == typeof(void))
            {
                return null;
            }
            var elementType = ElementType(type);
            if (elementType != null && type.IsAssignableFrom(typeof(List<>).MakeGenericType(elementType)))
            {
                return Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
            }
            var keyAndValue = type.IsGenericType ? type.GetGenericArguments() : Type.EmptyTypes;
            if (keyAndValue.Length == 2 && type.IsAssignableFrom(typeof(Dictionary<,>).MakeGenericType(keyAndValue)))
            {
                return Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(keyAndValue));
            }
            if (type.IsGenericType && type.FullName.StartsWith("System.Tuple`", StringComparison.Ordinal))
            {
                return Activator.CreateInstance(type, type.GetGenericArguments().Select(DefaultOf).ToArray());
            }
            return type.IsValueType ? Activator.CreateInstance(type) : null;
        }
    }

    /// <summary>
    /// Implements any business service contract by the names of its members, against the company file's store (after the documents' rules,
    /// Documents.Answers, which answer first where a member is theirs):
    /// GetNew.../Create.../Get...Line() make a new entity (arguments set the properties of the same name; GetNewEmployee sets its Type to Employee; it is visible, its text empty where none is given), GetItemById, GetAll.../GetItems,
    /// Get&lt;Qualifier&gt;...s (the entities whose Is&lt;Qualifier&gt; flag is set), Get...(keys) (the entity of each key's values),
    /// Get...By&lt;Property&gt;(value), Get...IdBy&lt;Property&gt;(value) (the ids of the service's entities it finds: GetPurchasesIdByEventId(eventId)), Get&lt;X&gt;IdsBy&lt;Property&gt;(values)
    /// (of a service of no entity: the ids of the stored I&lt;X&gt; ones found so, GetEmployeeIdsByPaymentFrequency(...)), a list getter handed the id of what its entities belong to
    /// (GetTimesheetSummary(employeeId, ...): those whose property of that name holds it, or none),
    /// Delete...By&lt;Property&gt;(value), Set...(value, entity) (sets the entity's property named as the value),
    /// Make&lt;Kind&gt;(entity, yes) (sets the entity's Is&lt;Kind&gt;: an item made sold, and hands it back),
    /// Get&lt;Document&gt;(a document of another kind) (GetSaleEvent(quote)): a new document with the given one's values of the same names,
    /// Get...By&lt;Property&gt;(value), Get...(value) of a value its parameter names a property of (GetDefaultAccount(settingType): the one of that kind, else the first kept, else a new one of that kind), Delete...By&lt;Property&gt;(value), Set...(value, entity) (sets the entity's property named as the value),
    /// Insert.../Update.../Save.../Delete.../Set... change the store and give back the entity they stored (Insert...()
    /// with nothing given stores a new entity of its return type; one that returns a list gives back those it stored), Get...() keeps one entity of a type (settings and preferences), a Get... of a value that is
    /// no entity (a row version summary) gives an empty one; a yes/no question by id answers with the entity's flag it names (IsItemExistIsInventoriedItem(id)); SetTax(document, lineIndex, taxCode) taxes the
    /// document's line at the code (as the local tax services do); GetReversal(event) gives a new event that reverses it (GenericEntity.Reversal); any other member given an entity of the type it returns hands that entity back (SetTax(order, line, taxCode, amount) returns the order), else it returns the empty value of its type (an empty list or dictionary) and is
    /// noted (CallsFor), as an Update... given no entity is. Data sessions passed in are not needed: the store is live.
    /// </summary>
    public class GenericService : DispatchProxy
    {
        private CompanyFile _companyFile;

        public static object Create(Type contract, CompanyFile companyFile)
        {
            var widest = GenericEntity.Widest(contract);
            var proxy = DispatchProxy.Create(widest, ServiceClass(widest));
            ((GenericService)proxy)._companyFile = companyFile;
            return proxy;
        }

        private static readonly Lazy<List<Type>> ServiceClasses = new Lazy<List<Type>>(() =>
            typeof(GenericService).Assembly.GetTypes().Where(t => t.IsSubclassOf(typeof(GenericService))).ToList());

        /// <summary>The business layer's class of a service contract (ICardService, IIntCardService, ISAPICardService: CardService), where one is declared, else the generic service.</summary>
        private static Type ServiceClass(Type contract)
        {
            var names = contract.GetInterfaces().Append(contract).Select(i => i.Name).ToList();
            return ServiceClasses.Value.FirstOrDefault(t => new[] { "I", "IInt", "ISAPI" }.Any(prefix => names.Contains(prefix + t.Name))) ?? typeof(GenericService);
        }

        /// <summary>The company file whose store the service answers from.</summary>
        protected CompanyFile CompanyFile
        {
            get { return _companyFile; }
        }

        protected override object Invoke(MethodInfo method, object[] args)
        {
            var name = method.Name;
            var returnType = method.ReturnType;
            var parameterInfos = method.GetParameters();
            for (var i = 0; i < parameterInfos.Length; i++)
            {
                if (parameterInfos[i].IsOut)
                {
                    args[i] = GenericEntity.DefaultOf(parameterInfos[i].ParameterType.GetElementType());
                }
            }
            var values = args.Where(a => !(a is IDataSession)).ToArray();
            var elementType = GenericEntity.ElementType(returnType);
            var entityArgs = args.OfType<IEntity>().ToList();
            var entityListArgs = args.OfType<IEnumerable>().Where(a => !(a is string)).SelectMany(a => a.OfType<IEntity>()).ToList();

            if (name == "get_Application") return _companyFile.Application;
            if (name == "get_CompanyFile") return _companyFile;
            object ruled;
            if (VALNEVIK.Huxley.BusinessLayer.Services.Documents.Answers(_companyFile, method, args, out ruled)) return ruled;

            if ((name.StartsWith("GetNew", StringComparison.Ordinal) || name.StartsWith("Create", StringComparison.Ordinal) || IsNewLine(name, args)) && returnType.IsInterface && elementType == null)
            {
                var entity = GenericEntity.Create(returnType);
                var properties = entity.GetType().GetInterfaces().SelectMany(t => t.GetProperties()).Where(p => p.CanWrite).ToList();
                for (var i = 0; i < parameterInfos.Length; i++)
                {
                    var named = properties.Where(p => string.Equals(p.Name, parameterInfos[i].Name, StringComparison.OrdinalIgnoreCase)).ToList();
                    var property = named.FirstOrDefault(p => p.PropertyType.IsAssignableFrom(parameterInfos[i].ParameterType)) ?? named.FirstOrDefault();
                    if (property != null)
                    {
                        property.SetValue(entity, args[i]);
                    }
                }
                var kind = properties.FirstOrDefault(p => p.Name == "Type" && p.PropertyType.IsEnum && Enum.IsDefined(p.PropertyType, name.Substring(6)));
                if (kind != null)
                {
                    kind.SetValue(entity, Enum.Parse(kind.PropertyType, name.Substring(6)));
                }
                NewDefaults(entity, properties);
                return entity;
            }
            if (name.StartsWith("Insert", StringComparison.Ordinal) && args.Length == 0 && typeof(IEntity).IsAssignableFrom(returnType))
            {
                return _companyFile.Insert((IEntity)GenericEntity.Create(returnType));
            }
            if (name.StartsWith("Insert", StringComparison.Ordinal) || name.StartsWith("Update", StringComparison.Ordinal) || name.StartsWith("Save", StringComparison.Ordinal))
            {
                foreach (var entity in entityArgs.Concat(entityListArgs))
                {
                    _companyFile.Insert(entity);
                }
                if (entityArgs.Count + entityListArgs.Count == 0)
                {
                    // an update of records by their ids (UpdateDocumentAction(session, ids, action)) is the business layer's own work; printing and emailing is recorded
                    VALNEVIK.Huxley.Services.API.EntityServices.DocumentActions.Update(_companyFile, name, args);
                    CallsFor(_companyFile).Add(new KeyValuePair<string, object[]>(name, args));
                }
                if (elementType != null && typeof(IEntity).IsAssignableFrom(elementType))
                {
                    return ToList(elementType, entityArgs.Concat(entityListArgs).Where(elementType.IsInstanceOfType));
                }
                return entityArgs.FirstOrDefault(returnType.IsInstanceOfType) ?? GenericEntity.DefaultOf(returnType);
            }
            if (name.StartsWith("Delete", StringComparison.Ordinal))
            {
                var ids = args.OfType<int>().Concat(args.OfType<IEnumerable<int>>().SelectMany(i => i)).ToList();
                var byIndex = name.IndexOf("By", StringComparison.Ordinal);
                var stored = _companyFile.Entities(typeof(IEntity)).Where(e => byIndex > 0 && values.Length == 1
                    ? Matches(e, name.Substring(byIndex + 2), parameterInfos.Last().Name, values[0])
                    : ids.Contains(e.Id));
                foreach (var entity in entityArgs.Concat(entityListArgs).Concat(stored).ToList())
                {
                    _companyFile.Delete(entity);
                }
                return GenericEntity.DefaultOf(returnType);
            }
            var asked = returnType == typeof(bool) && (name.StartsWith("Is", StringComparison.Ordinal) || name.StartsWith("AreAny", StringComparison.Ordinal)) ? Flag(method, name) : null;
            if (asked != null)
            {
                var ids = args.OfType<int>().Concat(args.OfType<IEnumerable<int>>().SelectMany(i => i)).ToList();
                return _companyFile.Entities(asked.DeclaringType).Any(e => ids.Contains(e.Id) && (bool)asked.GetValue(e));
            }
            if (name == "SetTax" && args.Length == 3 && args[0] is IEntity && args[1] is int && args[2] is ITaxCode)
            {
                // a document's line taxed at a code (SetTax(cashPayment, lineIndex, taxCode)): the tax of a line as the local tax services set it
                VALNEVIK.Huxley.BusinessLayer.Services.LineTax.Set(args[0], (int)args[1], (ITaxCode)args[2], id => _companyFile.Entities(typeof(ITaxCode)).Cast<ITaxCode>().First(c => c.Id == id));
                return args[0];
            }
            if (name == "GetReversal" && entityArgs.Count == 1 && entityArgs[0] is GenericEntity)
            {
                return ((GenericEntity)entityArgs[0]).Reversal();
            }
            if (name == "GetItemById" || name == "ItemExists")
            {
                var type = name == "ItemExists" ? typeof(IEntity) : returnType;
                var found = _companyFile.Entities(type).FirstOrDefault(e => e.Id == (int)values[0]);
                return name == "ItemExists" ? (object)(found != null) : found;
            }
            // the ids of the service's entities, else of the stored I<X> ones (GetEmployeeIdsByPaymentFrequency(...)), that Get...IdBy<Property>(value), Get<X>IdsBy<Property>(values) find
            var idsAt = name.IndexOf("IdBy", StringComparison.Ordinal) > 0 ? name.IndexOf("IdBy", StringComparison.Ordinal) : name.IndexOf("IdsBy", StringComparison.Ordinal);
            var idsBy = idsAt > 3 ? name.IndexOf("By", idsAt, StringComparison.Ordinal) + 2 : -1;
            var idsOf = name.StartsWith("Get", StringComparison.Ordinal) && idsBy > 0 && values.Length > 0 && returnType.IsAssignableFrom(typeof(List<int>)) ? ServiceEntityType(method) ?? StoredContract("I" + name.Substring(3, idsAt - 3)) : null;
            if (idsOf != null)
            {
                return _companyFile.Entities(idsOf).Where(e => values.Length == 1 ? Matches(e, name.Substring(idsBy), parameterInfos.Last().Name, values[0]) : MatchesEach(e, parameterInfos, args)).Select(e => e.Id).ToList();
            }
            var keys = values.OfType<IEnumerable>().Where(a => !(a is string)).SelectMany(a => a.Cast<object>()).Concat(values).Where(IsKey).ToList();
            if (name.StartsWith("Get", StringComparison.Ordinal) && keys.Count > 0 && typeof(IEntity).IsAssignableFrom(elementType ?? returnType))
            {
                var byKey = keys.Select(key => StoredOrNew(elementType ?? returnType, key)).ToList();
                return elementType != null ? ToList(elementType, byKey) : byKey[0];
            }
            if (name.StartsWith("Get", StringComparison.Ordinal) && elementType != null && typeof(IEntity).IsAssignableFrom(elementType))
            {
                var byIndex = name.IndexOf("By", StringComparison.Ordinal);
                var found = _companyFile.Entities(elementType);
                if (byIndex > 0 && values.Length == 1)
                {
                    found = found.Where(e => Matches(e, name.Substring(byIndex + 2), parameterInfos.Last().Name, values[0]));
                }
                else if (byIndex > 0 && values.Length > 1)
                {
                    found = found.Where(e => MatchesEach(e, parameterInfos, args));
                }
                else if (byIndex < 0 && values.Length > 0)
                {
                    found = found.Where(e => BelongsTo(e, parameterInfos, args));
                }
                if (!NamesTheType(name, byIndex, elementType))
                {
                    var flag = QualifierFlag(name, byIndex, elementType);
                    found = flag != null ? found.Where(e => Equals(flag.GetValue(e), true)) : byIndex > 0 && values.Length > 0 ? found : Enumerable.Empty<IEntity>();
                }
                return ToList(elementType, found);
            }
            if (name.StartsWith("Get", StringComparison.Ordinal) && name.IndexOf("By", StringComparison.Ordinal) < 0 && values.Length == 1 && entityArgs.Count == 1 &&
                returnType.IsInterface && typeof(IEntity).IsAssignableFrom(returnType) && !returnType.IsInstanceOfType(entityArgs[0]))
            {
                // a document made from one of another kind (GetSaleEvent(quote): the invoice a quote converts to): a new one with the values of its properties of the same names
                var made = GenericEntity.Create(returnType);
                foreach (var property in made.GetType().GetInterfaces().SelectMany(t => t.GetProperties()).Where(p => p.CanWrite && p.DeclaringType != typeof(IEntity) && p.DeclaringType != typeof(IBusinessObject)))
                {
                    var from = PropertyNamed(entityArgs[0].GetType(), property.Name);
                    if (from != null && property.PropertyType.IsAssignableFrom(from.PropertyType))
                    {
                        property.SetValue(made, from.GetValue(entityArgs[0]));
                    }
                }
                return made;
            }
            if (name.StartsWith("Get", StringComparison.Ordinal) && typeof(IEntity).IsAssignableFrom(returnType))
            {
                var byIndex = name.IndexOf("By", StringComparison.Ordinal);
                if (byIndex > 0 && values.Length == 1)
                {
                    return _companyFile.Entities(returnType).FirstOrDefault(e => Matches(e, name.Substring(byIndex + 2), parameterInfos.Last().Name, values[0]));
                }
                if (byIndex > 0 && values.Length > 1)
                {
                    return _companyFile.Entities(returnType).FirstOrDefault(e => MatchesEach(e, parameterInfos, args));
                }
                if (values.Length > 0 && parameterInfos.Where(p => !typeof(IDataSession).IsAssignableFrom(p.ParameterType)).All(p => PropertyNamed(returnType, p.Name) != null))
                {
                    return _companyFile.Entities(returnType).FirstOrDefault(e => MatchesEach(e, parameterInfos, args)) ?? _companyFile.Entities(returnType).FirstOrDefault() ?? _companyFile.Insert(NewWith(returnType, parameterInfos, args));
                }
                return _companyFile.Entities(returnType).FirstOrDefault() ?? _companyFile.Insert((IEntity)GenericEntity.Create(returnType));
            }
            if (name.StartsWith("Set", StringComparison.Ordinal))
            {
                SetNamedProperties(entityArgs.Concat(entityListArgs), parameterInfos, args);
            }
            if (name.StartsWith("Make", StringComparison.Ordinal) && entityArgs.Count == 1 && args.Length == 2 && args[1] is bool)
            {
                var flag = entityArgs[0].GetType().GetInterfaces().Select(t => t.GetProperty("Is" + name.Substring(4))).FirstOrDefault(p => p != null && p.CanWrite);
                if (flag != null)
                {
                    flag.SetValue(entityArgs[0], args[1]);
                }
                return entityArgs[0];
            }
            if (name.StartsWith("Set", StringComparison.Ordinal) && entityArgs.Count == 1)
            {
                _companyFile.Insert(entityArgs[0]);
                return returnType.IsInstanceOfType(entityArgs[0]) ? entityArgs[0] : GenericEntity.DefaultOf(returnType);
            }
            if (name.StartsWith("Get", StringComparison.Ordinal) && returnType.IsInterface && elementType == null && !typeof(IEnumerable).IsAssignableFrom(returnType))
            {
                return GenericEntity.Create(returnType);
            }
            var given = entityArgs.FirstOrDefault(returnType.IsInstanceOfType);
            if (given != null)
            {
                return given;
            }
            CallsFor(_companyFile).Add(new KeyValuePair<string, object[]>(name, args));
            return GenericEntity.DefaultOf(returnType);
        }

        /// <summary>
        /// The business layer's defaults of a new entity: it is active (visible, where it has the flag) and its text is empty where none was given
        /// (a text that a wider contract hides under a value of another type, IUserPropertyInt's Value, is left to it).
        /// </summary>
        private static void NewDefaults(object entity, List<PropertyInfo> properties)
        {
            var texts = properties.Where(p => p.PropertyType == typeof(string) && p.GetIndexParameters().Length == 0 && properties.All(o => o.Name != p.Name || o.PropertyType == typeof(string)));
            foreach (var property in texts.Where(p => p.GetValue(entity) == null))
            {
                property.SetValue(entity, string.Empty);
            }
            foreach (var property in properties.Where(p => p.Name == "IsVisible" && p.PropertyType == typeof(bool)))
            {
                property.SetValue(entity, true);
            }
        }

        /// <summary>The property of the contract (or the contracts it extends) of the name given, in any case.</summary>
        private static PropertyInfo PropertyNamed(Type contract, string name)
        {
            return contract.GetInterfaces().Append(contract).SelectMany(t => t.GetProperties()).FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A new entity of the contract with the properties the parameters name set to the values given (a setting of the kind asked for).</summary>
        private static IEntity NewWith(Type contract, ParameterInfo[] parameters, object[] args)
        {
            var entity = (IEntity)GenericEntity.Create(contract);
            for (var i = 0; i < parameters.Length; i++)
            {
                var property = PropertyNamed(contract, parameters[i].Name);
                if (property != null && property.CanWrite)
                {
                    property.SetValue(entity, args[i]);
                }
            }
            return entity;
        }

        /// <summary>A Get...Line() of nothing (IGeneralAccountingService.GetLine()) gives a new line: a line is kept with its transaction, never on its own.</summary>
        private static bool IsNewLine(string name, object[] args)
        {
            return name.StartsWith("Get", StringComparison.Ordinal) && name.EndsWith("Line", StringComparison.Ordinal) && args.Length == 0;
        }

        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<ICompanyFile, List<KeyValuePair<string, object[]>>> Calls =
            new System.Runtime.CompilerServices.ConditionalWeakTable<ICompanyFile, List<KeyValuePair<string, object[]>>>();

        /// <summary>What the layer handed to members that answer the empty value (the business layer's own work): each name and arguments, in order.</summary>
        public static IList<KeyValuePair<string, object[]>> CallsFor(ICompanyFile companyFile)
        {
            return Calls.GetOrCreateValue(companyFile);
        }

        /// <summary>The entity of the service that declares the method (IPurchaseEventService: IPurchaseEvent), where it is the service of an entity.</summary>
        private static Type ServiceEntityType(MethodInfo method)
        {
            return method.DeclaringType.GetInterfaces().Append(method.DeclaringType)
                .Where(t => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(VALNEVIK.Huxley.API.Services.Core.IBusinessObjectService<>))
                .Select(t => t.GetGenericArguments()[0]).FirstOrDefault();
        }

        /// <summary>The contract of the given name that a stored entity has (IEmployee), if any is stored.</summary>
        private Type StoredContract(string name)
        {
            return _companyFile.Entities(typeof(IEntity)).SelectMany(e => e.GetType().GetInterfaces()).FirstOrDefault(t => t.Name == name);
        }

        /// <summary>
        /// The yes/no flag of the service's entity that a question by id names (IsItemExistIsInventoriedItem(id), AreAnyInventoriedItem(ids):
        /// the item's IsInventoried), where the service is one of an entity and the question is asked of ids.
        /// </summary>
        private static PropertyInfo Flag(MethodInfo method, string name)
        {
            if (!method.GetParameters().Any(p => p.ParameterType == typeof(int) || typeof(IEnumerable<int>).IsAssignableFrom(p.ParameterType)))
            {
                return null;
            }
            var entityType = ServiceEntityType(method);
            return entityType == null ? null : entityType.GetProperties()
                .FirstOrDefault(p => p.PropertyType == typeof(bool) && p.Name.StartsWith("Is", StringComparison.Ordinal) && name.Substring(2).Contains(p.Name.Substring(2), StringComparison.Ordinal));
        }

        /// <summary>
        /// Whether the entity's property named after "By" holds the value; where it has none of that name, the one with "Id" added
        /// (GetTransactionsByEvent(eventId)) or the one it is the plural of (GetItemByIds(ids)), else the one named as the parameter (GetPropertyByCurrentUserAndName(name)).
        /// </summary>
        private static bool Matches(IEntity entity, string propertyName, string parameterName, object value)
        {
            propertyName = WithoutWith(propertyName);
            var values = value as IEnumerable;
            if (values != null && !(value is string))
            {
                return values.Cast<object>().Any(v => Matches(entity, propertyName, parameterName, v));
            }
            var properties = entity.GetType().GetInterfaces().SelectMany(t => t.GetProperties()).ToList();
            var property = properties.FirstOrDefault(p => p.Name == propertyName) ??
                           properties.FirstOrDefault(p => p.Name == propertyName + "Id") ??
                           properties.FirstOrDefault(p => p.Name + "s" == propertyName) ??
                           properties.FirstOrDefault(p => string.Equals(p.Name, parameterName, StringComparison.OrdinalIgnoreCase));
            return property != null && (Equals(property.GetValue(entity), value) || (NoText(property.GetValue(entity)) && NoText(value)));
        }

        /// <summary>
        /// Whether the entity belongs to each entity whose id a list getter without By is handed (GetTimesheetSummary(employeeId, customerId, ...)
        /// lists the employee's timesheets): one whose property of the parameter's name (...Id) holds another id is left out; an id not given (null), or
        /// an entity that names none (0), is any.
        /// </summary>
        private static bool BelongsTo(IEntity entity, ParameterInfo[] parameters, object[] args)
        {
            var properties = entity.GetType().GetInterfaces().SelectMany(t => t.GetProperties()).ToList();
            return parameters.Select((p, i) => Tuple.Create(properties.FirstOrDefault(q => string.Equals(q.Name, p.Name, StringComparison.OrdinalIgnoreCase)), args[i]))
                             .Where(m => m.Item1 != null && m.Item2 != null && m.Item1.Name.EndsWith("Id", StringComparison.Ordinal))
                             .All(m => Equals(m.Item1.GetValue(entity) ?? 0, 0) || Equals(m.Item1.GetValue(entity), m.Item2));
        }

        /// <summary>A text that is empty, or no text: a card without a first name matches the first name "" that a file gives.</summary>
        private static bool NoText(object value)
        {
            return value == null ? true : value is string && ((string)value).Length == 0;
        }

        /// <summary>
        /// A lookup by several values (GetCustomListByTypeIndex(type, index)): each parameter that names a property of the entity
        /// matches it (GetItemsByDateRange(session, cardId, dateFrom, dateTo) goes by the card).
        /// </summary>
        private static bool MatchesEach(IEntity entity, ParameterInfo[] parameters, object[] args)
        {
            var names = entity.GetType().GetInterfaces().SelectMany(t => t.GetProperties()).Select(p => p.Name).ToList();
            return parameters.Select((p, i) => args[i] is IDataSession ||
                                               !names.Any(n => string.Equals(n, p.Name, StringComparison.OrdinalIgnoreCase) || string.Equals(n, p.Name + "Id", StringComparison.OrdinalIgnoreCase)) ||
                                               Matches(entity, p.Name, p.Name, args[i])).All(m => m);
        }

        /// <summary>
        /// Whether a list getter's name names its entity type (GetAllItems, GetItems, GetAllCustomLists, GetCategorySummary,
        /// GetDefaultAccounts, GetItemList), or each of its words but For (GetEmailReceipts: IPrintReceiptsEmailSummary,
        /// GetPrintSummaryForInvoices: IPrintInvoicesSummary), so that it lists all of them; a qualified one (GetForeignCurrencyAccounts)
        /// has nothing to go on but a flag it names or the property it is got by.
        /// </summary>
        private static bool NamesTheType(string name, int byIndex, Type elementType)
        {
            var named = Named(name, byIndex);
            return named.Length == 0 || named == "Item" || elementType.Name.Substring(1).Contains(named, StringComparison.Ordinal) ||
                   System.Text.RegularExpressions.Regex.Split(named, "(?<!^)(?=[A-Z])").Where(w => w != "For").All(w => elementType.Name.Contains(w, StringComparison.Ordinal));
        }

        private static string Named(string name, int byIndex)
        {
            var named = WithoutWith((byIndex > 0 ? name.Substring(0, byIndex) : name).Substring(3));
            named = named.StartsWith("All", StringComparison.Ordinal) ? named.Substring(3) : named;
            named = named.EndsWith("List", StringComparison.Ordinal) ? named.Substring(0, named.Length - 4) : named;
            return named.EndsWith("s", StringComparison.Ordinal) ? named.Substring(0, named.Length - 1) : named;
        }

        /// <summary>
        /// The flag that a qualified list getter names (GetDetailAccounts: IsDetail, GetBalanceSheetAccountsSummary: IsBalanceSheet,
        /// GetAllBalanceSheetItemsByDateRange: IsBalanceSheet), where its entities have one; it lists the entities that have it set.
        /// </summary>
        private static PropertyInfo QualifierFlag(string name, int byIndex, Type elementType)
        {
            var named = Named(name, byIndex);
            var typeName = elementType.Name.Substring(1);
            var suffix = named.EndsWith(typeName, StringComparison.Ordinal) ? typeName : named.EndsWith("Item", StringComparison.Ordinal) ? "Item" : null;
            if (suffix == null || named.Length == suffix.Length)
            {
                return null;
            }
            var flagName = "Is" + named.Substring(0, named.Length - suffix.Length);
            return new[] { elementType }.Concat(elementType.GetInterfaces()).Select(t => t.GetProperty(flagName)).FirstOrDefault(p => p != null && p.PropertyType == typeof(bool));
        }

        /// <summary>A key of registers (AccountRegisterKey, ItemRegisterKey): a class named ...Key whose properties name the entity's.</summary>
        private static bool IsKey(object value)
        {
            return value != null && value.GetType().IsClass && value.GetType().Name.EndsWith("Key", StringComparison.Ordinal);
        }

        /// <summary>The stored entity whose properties equal the key's of the same names; a new one with the key's values where none is stored.</summary>
        private IEntity StoredOrNew(Type type, object key)
        {
            var keyProperties = key.GetType().GetProperties();
            var entityProperties = new[] { type }.Concat(type.GetInterfaces()).SelectMany(t => t.GetProperties()).ToList();
            var matched = keyProperties.Select(k => Tuple.Create(k, entityProperties.FirstOrDefault(p => p.Name == k.Name))).Where(m => m.Item2 != null).ToList();
            var stored = _companyFile.Entities(type).FirstOrDefault(e => matched.All(m => Equals(m.Item1.GetValue(key), m.Item2.GetValue(e))));
            if (stored != null)
            {
                return stored;
            }
            var entity = (IEntity)GenericEntity.Create(type);
            foreach (var m in matched.Where(m => m.Item2.CanWrite))
            {
                m.Item2.SetValue(entity, m.Item1.GetValue(key));
            }
            return entity;
        }

        /// <summary>Sets the entities' properties named as the other arguments (SetItemOnNewItemRegister(itemId, register) sets its ItemId).</summary>
        private static void SetNamedProperties(IEnumerable<IEntity> entities, ParameterInfo[] parameterInfos, object[] args)
        {
            foreach (var entity in entities)
            {
                var properties = entity.GetType().GetInterfaces().SelectMany(t => t.GetProperties()).Where(p => p.CanWrite).ToList();
                for (var i = 0; i < parameterInfos.Length; i++)
                {
                    var named = properties.Where(p => string.Equals(p.Name, parameterInfos[i].Name, StringComparison.OrdinalIgnoreCase)).ToList();
                    var property = named.FirstOrDefault(p => p.PropertyType.IsAssignableFrom(parameterInfos[i].ParameterType)) ?? named.FirstOrDefault();
                    if (property != null && !(args[i] is IEntity) && property.PropertyType.IsInstanceOfType(args[i]))
                    {
                        property.SetValue(entity, args[i]);
                    }
                }
            }
        }

        /// <summary>A name without what it says comes with (GetAllRulesWithAccounts lists rules, GetRuleByIdWithConditions finds by Id).</summary>
        private static string WithoutWith(string name)
        {
            var with = name.IndexOf("With", StringComparison.Ordinal);
            return with > 0 ? name.Substring(0, with) : name;
        }

        private static IList ToList(Type elementType, IEnumerable<IEntity> entities)
        {
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(elementType));
            foreach (var entity in entities)
            {
                list.Add(entity);
            }
            return list;
        }
    }
}
