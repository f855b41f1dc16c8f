/*
 * Declares the record journal service. It loads journals for reversal or from an action id, saves
 * them, deletes one or many, and links, unlinks, lists and counts the documents attached to them.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IRecordJournalContainerService : IObjectContainerBusinessService<IRecordJournalContainer>
    {
        ICompositeObject<IRecordJournalContainer> GetReversalCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id);
        ICompositeObject<IRecordJournalContainer> GetCompositeObjectFromByActionId(IEnumerable<IObjectSetVersion> objectSetVersions, int actionId);
        /// <summary>
        /// Saves the journal and reports the updated id; the bool overload below also returns
        /// validation results.
        /// </summary>
        void ProcessContainer(IRecordJournalContainer container, out int? updatedId);
        bool ProcessContainer(IRecordJournalContainer container, out IEnumerable<IValidationResult> results, out int? updatedId);
        IEnumerable<IValidationResult> LinkDocument(ILinkedDocument document);
        IEnumerable<IValidationResult> UnlinkDocument(ILinkedDocument document);
        IConveyLinkedDocumentsContainer GetLinkedDocuments(int? id, Guid? eventUid, Guid? lifecycleUid);
        IDocument GetDocumentMetadata(string documentId);
        /// <summary>
        /// Returns a count for each relationship id under the given relationship key.
        /// </summary>
        Dictionary<string, int> GetCount(string relationshipKey, List<string> relationshipIds);
        void DeleteItem(int itemToDelete);
        bool DeleteItem(int itemToDelete, out IEnumerable<IValidationResult> results);
        /// <summary>
        /// Deletes several events by id, returning validation results but no success flag.
        /// </summary>
        void DeleteItems(int[] eventIds, out IEnumerable<IValidationResult> results);
    }
}
