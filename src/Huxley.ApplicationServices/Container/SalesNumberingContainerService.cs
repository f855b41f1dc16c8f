/*
 * Edits sales document numbering: the display number for each sales sequence type, and whether
 * sales use separate identifiers. SetupCompositeObject fills a new container from the stored
 * preference and sequence numbers. PerformProcessing validates an edited container, lowers each
 * display number by one and stores it in one unit of work, then saves the separate-numbering
 * preference. DecrementSequence is public and static, so it can be used without a service
 * instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Messaging;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Exceptions;
using VALNEVIK.Huxley.API.Security;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.Support.Application.Events;
using VALNEVIK.Huxley.Application.API.Events;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.API.Core;
using VALNEVIK.Huxley.Services.API.Entities;
using VALNEVIK.Huxley.Services.API.Validation;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using VALNEVIK.Huxley.Utilities.Sequences;

namespace VALNEVIK.Huxley.ApplicationServices.Container;

[EndpointContract(typeof(ISalesNumberingContainerService))]
[RegisterProfiledType(typeof(ISalesNumberingContainerService), ProductCode.Sage50UK, ComplianceRegion.Sage50UK)]
public partial class SalesNumberingContainerService : ObjectContainerBusinessServiceBase<SalesNumberingContainer, ISalesNumberingContainer>, ISalesNumberingContainerService
{
    public SalesNumberingContainerService(ICompanyFile cf)
        : base(cf)
    {
    }

    /// <summary>
    /// Cached preference service, created on the first call to GetPreferencesService; the sequence
    /// service below is cached the same way.
    /// </summary>
    private ICompanyPreferencesService _companyPreferencesService;
    private ICompanyPreferencesService GetPreferencesService()
    {
        return _companyPreferencesService ?? (_companyPreferencesService = CreateService<ICompanyPreferencesService>());
    }

    private ISAPIIdentifierSequenceService _identifierSequenceService;
    private ISAPIIdentifierSequenceService GetSequenceService()
    {
        return _identifierSequenceService ?? (_identifierSequenceService = CreateService<ISAPIIdentifierSequenceService>());
    }

    protected override IEnumerable<IValidationResult> PerformProcessing(IDataContext session,
        IValidationContext context, ISalesNumberingContainer container, bool ignoreWarnings)
    {
        // Validation runs before anything is written. If it yields any result, those results are
        // returned and no sequence or preference changes.
        var validationResult = ValidateContainer(container);

        if (validationResult.Any()) return validationResult;

        // All sequence writes in the loop share this one unit of work.
        using (var unitOfWork = ((ISAPICompanyFile) CompanyFile).GetNewUnitOfWork(false))
        {
            foreach (var sequence in container.Sequences)
            {
                // Each display number is stored one lower than shown, as traced at
                // DecrementSequence.
                var newsequence = DecrementSequence(sequence);
                GetSequenceService().SetSequenceValue(unitOfWork, newsequence.Type, newsequence.DisplayID);
            }
            unitOfWork.SubmitChanges();
            unitOfWork.SubmitChanges();
        }

        // Runs after the unit of work is disposed, so the preference change is saved separately
        // from the sequence writes.
        SetCompanyPreferences(container);

        // Reached only when validation found no entries, so callers get that same result set back.
        return validationResult;
    }

    protected override void SetupCompositeObject(CompositeObjectBase<SalesNumberingContainer> composite)
    {
        base.SetupCompositeObject(composite);

        // The container is always replaced with a fresh one before it is filled.
        composite.ObjectContainer = new SalesNumberingContainer();
        var preferences = GetPreferencesService().GetPreferences();
        // Mirrors the stored SeparateSalesIdentifiers preference, which also selects the set of
        // numbers loaded below.
        composite.ObjectContainer.UseSeparateNumbering = preferences.SeparateSalesIdentifiers;
        if (preferences.SeparateSalesIdentifiers)
        {
            // Some settings are going to be retrieved so we need to decrement the values for where they will be used for a new sale
            composite.ObjectContainer.SetSequences(GetSequenceService()
                .GetCurrentSalesSequenceNumbers()
                .Select(s => new SalesSequence { DisplayID = s.Value, Type = s.Key }));
        }
        else
        {
            //Values that will be used in a new sale
            composite.ObjectContainer.SetSequences(GetSequenceService()
                .GetNextSalesSequenceNumbers()
                .Select(s => new SalesSequence { DisplayID = s.Value, Type = s.Key }));
        }
    }

    /// <summary>
    /// Reads the current preferences, changes only SeparateSalesIdentifiers and saves them back,
    /// leaving all other preferences as read.
    /// </summary>
    private void SetCompanyPreferences(ISalesNumberingContainer container)
    {
        var companyPreferencesService = GetPreferencesService();

        var preferences = companyPreferencesService.GetPreferences();
        preferences.SeparateSalesIdentifiers = container.UseSeparateNumbering;
        companyPreferencesService.SetPreferences(preferences);
    }

    /// <summary>
    /// Returns the sequence unchanged when DisplayID is empty or its number is already 0, so a
    /// number never goes below zero. Otherwise it keeps the prefix and formats the number minus one
    /// with the identifier's own format specifier. For example, if EventIdentifier.From yields
    /// prefix INV, number 42 and format 00000, the result is INV00041 with the same Type. A new
    /// object is returned and the argument is left as it was.
    /// </summary>
    public static ISalesSequence DecrementSequence(ISalesSequence sequence)
    {
        if (sequence.DisplayID == string.Empty) return sequence;
        var eventIdentifier = EventIdentifier.From(sequence.DisplayID);
        if (eventIdentifier.SequenceNumber == 0) return sequence;

        return new SalesSequence
        {
            Type = sequence.Type,
            DisplayID = $"{eventIdentifier.EventPrefix}{(eventIdentifier.SequenceNumber - 1).ToString(eventIdentifier.FormatSpecifier)}"
        };
    }
}

/// <summary>
/// Result holder whose ValidationResults starts as an empty sequence rather than null.
/// </summary>
public class InvokeSetIdentifierSequencesReturn
{
    public IEnumerable<IValidationResult> ValidationResults { get; set; }
    public InvokeSetIdentifierSequencesReturn()
    {
        ValidationResults = Enumerable.Empty<IValidationResult>();
    }
}

/// <summary>
/// Holder for sales sequences; SalesSequences stays null until it is set.
/// </summary>
public class InvokeGetIdentifierSequencesReturn
{
    public IEnumerable<ISalesSequence> SalesSequences { get; set; }
}

[Serializable]
public class SalesSequence : ISalesSequence
{
    public IdentifierSequenceEventType Type { get; set; }
    public string DisplayID { get; set; }
}

[Serializable]
public class SalesNumberingContainer : ISalesNumberingContainer
{
    public bool UseSeparateNumbering { get; set; }
    public IEnumerable<ISalesSequence> Sequences { get; set; }

    /// <summary>
    /// A null argument makes ToList throw ArgumentNullException. ToList takes a snapshot, so later
    /// enumerations of Sequences neither rerun the caller's projection nor build new SalesSequence
    /// objects.
    /// </summary>
    public void SetSequences(IEnumerable<ISalesSequence> sequences)
    {
        Sequences = sequences.ToList();
    }
}
