/*
 * Wraps one container with company, settings, preferences and accounting data plus per-SetType
 * lookup, reference and set-detail maps. The container and the three maps have only getters, while
 * the company-level members can be reassigned.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    /// <summary>
    /// A container with the company data and the reference and lookup sets that go with it to the client.
    /// </summary>
    public interface ICompositeObject<out TContainerInterface>
        where TContainerInterface : class, IObjectContainer
    {
        /// <summary>
        /// Because the type parameter is declared out, a composite of a specific container can be
        /// used where one of a more general container interface is expected; this getter-only
        /// property is what allows that.
        /// </summary>
        TContainerInterface ObjectContainer { get; }
        IUserPreferences UserPreferences { get; set; }
        ICompany Company { get; set; }
        ICompanySettings CompanySettings { get; set; }
        ICompanyPreferences CompanyPreferences { get; set; }
        IAccountingProperties AccountingProperties { get; set; }
        IEnumerable<IDefaultAccountSetting> DefaultAccounts { get; set; }
        IDictionary<SetType, IEnumerable<ILookupKey>> LookupData { get; }
        IDictionary<SetType, IEnumerable<IBusinessObject>> ReferenceData { get; }
        IDictionary<SetType, ObjectSetDetails> SetDetailsMap { get; }
        /// <summary>
        /// A concrete string-to-string Dictionary, unlike the IDictionary maps above.
        /// </summary>
        Dictionary<string, string> SerializedData { get; set; }
    }
}
