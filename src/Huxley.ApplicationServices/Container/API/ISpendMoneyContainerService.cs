/*
 * Declares the spend money service. Callers get a container that is new (optionally for the last
 * used account), built from a helper object, built from an action id, loaded by id, or a reversal.
 * They then save it with ProcessContainer, which reports the updated id, event id, uid and
 * lifecycle uid. The reset variants also return a fresh container for the account given. Document
 * members link, unlink, attach, count, list and look up documents.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Banking.Helpers;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface ISpendMoneyContainerService : IObjectContainerBusinessService<ISpendMoneyContainer>
    {
        IEnumerable<IValidationResult> LinkDocument(ILinkedDocument document);
        IEnumerable<IValidationResult> UnlinkDocument(ILinkedDocument document);
        ICompositeObject<ISpendMoneyContainer> GetCompositeObjectNewContainer(IEnumerable<IObjectSetVersion> objectSetVersions, int? lastUsedAccountId);
        ICompositeObject<ISpendMoneyContainer> GetReversalCompositeObjectById(IEnumerable<IObjectSetVersion> objectSetVersions, int id);
        ICompositeObject<ISpendMoneyContainer> GetNewContainerObjectBySpendMoneyHelper(IEnumerable<IObjectSetVersion> objectSetVersions, ISpendMoneyHelperObject spendMoneyHelper);
        ICompositeObject<ISpendMoneyContainer> GetCompositeObjectFromByActionId(IEnumerable<IObjectSetVersion> objectSetVersions, int actionId, int? lastUsedAccountId);
        /// <summary>
        /// Saves with no success flag or validation results.
        /// </summary>
        void ProcessContainer(ISpendMoneyContainer container, out int? updatedId, out string eventId, out Guid? updatedUid, out Guid savedLifecycleUid);
        /// <summary>
        /// Same save, also returning whether it succeeded and the validation results.
        /// </summary>
        bool ProcessContainer(ISpendMoneyContainer container, out IEnumerable<IValidationResult> results, out int? updatedId, out string eventId, out Guid? updatedUid, out Guid savedLifecycleUid);
        ICompositeObject<ISpendMoneyContainer> ProcessContainerWithReset(ISpendMoneyContainer container, IEnumerable<IObjectSetVersion> clientCacheState, int? accountId, out int? updatedId, out string eventId, out Guid? updatedUid, out Guid savedLifecycleUid);
        ICompositeObject<ISpendMoneyContainer> ProcessContainerWithReset(ISpendMoneyContainer container, IEnumerable<IObjectSetVersion> clientCacheState, int? accountId, out IEnumerable<IValidationResult> results, out int? updatedId, out string eventId, out Guid? updatedUid, out Guid savedLifecycleUid);
        /// <summary>
        /// Returns a count for each relationship id under the given relationship key.
        /// </summary>
        Dictionary<string, int> GetCount(string relationshipKey, List<string> relationshipIds);
        /// <summary>
        /// Attaches a document to an item, both given by key, and returns a bool.
        /// </summary>
        bool Attach(string itemKey, string documentKey);
        ICompositeObject<ISpendMoneyContainer> GetSpendMoneyContainerById(IEnumerable<IObjectSetVersion> objectSetVersions, int id);
        IConveyLinkedDocumentsContainer GetLinkedDocuments(int? id, Guid? eventUid, Guid? lifecycleUid);
        IDocument GetDocumentMetadata(string documentId);
    }
}
