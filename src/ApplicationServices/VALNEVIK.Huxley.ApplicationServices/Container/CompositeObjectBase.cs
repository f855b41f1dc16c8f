/*
 * Serializable bundle that carries one object container together with the company, its settings
 * and preferences, user preferences, accounting properties and default accounts that go with it.
 * Lookup keys, reference objects and set details are kept in three dictionaries keyed by SetType.
 * The dictionaries are created with the object and exposed without setters, so callers fill them
 * in place instead of replacing them.
 */
using System;
using System.Collections.Generic;

using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.Logging;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
  [Serializable]
  public class CompositeObjectBase<TContainerInterface> : ICompositeObject<TContainerInterface>
    where TContainerInterface : class, IObjectContainer
  {
    /// <summary>
    /// Lookup keys per set type; the field is readonly, so one dictionary lives as long as the
    /// composite.
    /// </summary>
    private readonly IDictionary<SetType, IEnumerable<ILookupKey>>
      _lookupData =
        new Dictionary<SetType, IEnumerable<ILookupKey>>();

    private readonly IDictionary<SetType, IEnumerable<IBusinessObject>>
      _referenceData =
        new Dictionary<SetType, IEnumerable<IBusinessObject>>();

    /// <summary>
    /// Details for each object set, keyed by the same SetType values as the lookup and reference
    /// maps.
    /// </summary>
    private readonly IDictionary<SetType, ObjectSetDetails> _setDetailsMap =
        new Dictionary<SetType, ObjectSetDetails>();

    public TContainerInterface ObjectContainer { get; set; }
    public IUserPreferences UserPreferences { get; set; }
    public ICompany Company { get; set; }
    public ICompanySettings CompanySettings { get; set; }
    public ICompanyPreferences CompanyPreferences { get; set; }
    public IAccountingProperties AccountingProperties { get; set; }
    public IEnumerable<IDefaultAccountSetting> DefaultAccounts { get; set; }
    public IDictionary<SetType, IEnumerable<ILookupKey>> LookupData
    {
      get { return _lookupData; }
    }

    public IDictionary<SetType, IEnumerable<IBusinessObject>> ReferenceData
    {
      get { return _referenceData; }
    }

    public IDictionary<SetType, ObjectSetDetails> SetDetailsMap
    {
      get { return _setDetailsMap; }
    }

    /// <summary>
    /// Unlike the three dictionaries, this one has a setter and stays null until assigned.
    /// </summary>
    public Dictionary<string, string> SerializedData { get; set; }
  }
}
