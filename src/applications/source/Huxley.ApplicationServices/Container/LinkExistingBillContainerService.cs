/*
 * Two container services that pass in-tray and bill-linking work to operations run through
 * RunNewStack.Execute, each named by a string, then copy the answers into containers or return
 * them directly. LinkExistingBillContainerService prepares a composite with company preferences,
 * user preferences and all lookup values. It then fills that composite with the purchase events
 * matching a filter, and it can also link a document. InTrayContainerService prepares a composite
 * with preferences only and fills it with unlinked documents and error flags. It also handles
 * uploads, metadata, linking, unlinking, deletion, counting and the unique email address. Most of
 * these are pairs, where a public instance method passes CompanyFile to a private static helper
 * that makes the call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Projections;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Services.ARLiveBridge;
using VALNEVIK.Huxley.Services.Entities.InTrayService;

namespace VALNEVIK.Huxley.ApplicationServices.Container {
  [RegisterProfiledType(typeof(ILinkExistingBillContainerService))]
  [EndpointContract(typeof(ILinkExistingBillContainerService))]
  public class LinkExistingBillContainerService
  : ObjectContainerBusinessServiceBase<LinkExistingBillContainer, VALNEVIK.Huxley.API.ApplicationServices.Container.ILinkExistingBillContainer>
  , ILinkExistingBillContainerService
  {
    public LinkExistingBillContainerService(ICompanyFile cf)
    : base(cf) { }

    /// <summary>
    /// Base setup runs first, then company and user preferences, then every lookup set
    /// (SetType.All); the in-tray service's setup stops after the preferences.
    /// </summary>
    protected override void SetupCompositeObject(CompositeObjectBase<LinkExistingBillContainer> composite) {
      base.SetupCompositeObject(composite);

      SetCompanyPreferences(composite);
      SetUserPreferences(composite);
      SetLookupValues(composite, SetType.All);
    }

    ///<inheritdoc/>
    public ICompositeObject<VALNEVIK.Huxley.API.ApplicationServices.Container.ILinkExistingBillContainer> GetPurchaseEvents(IEnumerable<IObjectSetVersion> objectSetVersions, VALNEVIK.Huxley.API.ApplicationServices.Container.IGetPurchaseEventsFilter filter) {
      var composite = GetCompositeObject(objectSetVersions);
      // The null-conditional gives null for a missing composite and the as-cast gives null for a
      // container of another type; either ends the call before the remote request.
      var container = (composite?.ObjectContainer as LinkExistingBillContainer);

      if (container == null)
        return null;

      // The filter is only forwarded to InvokeGetPurchaseEvents; it is not stored in the
      // container's Filter property.
      var r = GetPurchaseEventsInNewStack(CompanyFile, filter);

      // A null response returns the composite with PurchaseEvents as setup left it, so the caller
      // still gets a composite rather than null.
      if (r == null)
        return composite;

      container.PurchaseEvents = r.PurchaseEvents;

      return composite;
    }

    ///<inheritdoc/>
    public bool LinkDocument(ILinkedDocument document) {
      // The trailing true is passed to RunNewStack.Execute with the container, as in every update
      // and delete linked-document call in this file.
      var r = RunNewStack.Execute<VALNEVIK.Huxley.API.ApplicationServices.Container.LinkedDocumentProcessResponse>(
        "InvokeUpdateLinkedDocument",
        CompanyFile,
        new VALNEVIK.Huxley.API.ApplicationServices.Container.LinkedDocumentContainer {
      		LinkedDocument = document
    		},
        true);

  		// Success means no validation results at all, so a lone warning makes this false: one
  		// warning and zero errors returns false.
  		return !r.ValidationResults.Any();
    }

    private static GetPurchaseEventsResponse GetPurchaseEventsInNewStack(ICompanyFile companyFile, VALNEVIK.Huxley.API.ApplicationServices.Container.IGetPurchaseEventsFilter filter) {
      return RunNewStack.Execute<GetPurchaseEventsResponse>("InvokeGetPurchaseEvents", companyFile, filter);
    }

    /// <summary>
    /// Only PurchaseEvents is read from this response, and the list reference is assigned straight
    /// into the container.
    /// </summary>
    public class GetPurchaseEventsResponse {
      public IList<IPurchaseEventProjection> PurchaseEvents;
    }
  }

  [RegisterProfiledType(typeof(IInTrayContainerService))]
  [EndpointContract(typeof(IInTrayContainerService))]
  public class InTrayContainerService
  : ObjectContainerBusinessServiceBase<InTrayContainer, VALNEVIK.Huxley.API.ApplicationServices.Container.IInTrayContainer>
  , IInTrayContainerService {
    public InTrayContainerService(ICompanyFile cf)
    : base(cf) { }

    protected override void SetupCompositeObject(CompositeObjectBase<InTrayContainer> composite)
    {
      base.SetupCompositeObject(composite);

      SetCompanyPreferences(composite);
      SetUserPreferences(composite);
    }

    /// <summary>
    /// Retrieves a composite object that contains documents that are in the Available for Allocation state.
    /// </summary>
    public ICompositeObject<IInTrayContainer> GetCompositeObjectForUnlinkedDocuments(IEnumerable<IObjectSetVersion> objectSetVersions)
    {
      var composite = GetCompositeObject(objectSetVersions);
      var container = (composite?.ObjectContainer as InTrayContainer);

      if (container == null)
        return null;

      var response = GetInTrayDocumentsInNewStack(CompanyFile);

      // A null response leaves Documents and both error flags as setup left them.
      if (response == null)
        return composite;

      container.Documents = response.Documents;
      // The flags are copied whether or not Documents is filled, so a caller receives the
      // documents and both failure indicators together.
      container.ErrorPreparingLatestDocuments = response.ErrorPreparingLatestDocuments;
      container.ErrorGettingDocumentMetadata = response.ErrorGettingDocumentMetadata;

      return composite;
    }

    public IInTrayDocumentUploadToS3Info BeginInTrayS3DocumentUpload()
    {
      // Upload is split into two calls: this one returns upload info, and
      // EndInTrayS3DocumentUpload later takes a key and file name and returns a document.
      return RunNewStack.Execute<IInTrayDocumentUploadToS3Info>("InvokeBeginInTrayUploadToS3", CompanyFile);
    }

    public IDocument EndInTrayS3DocumentUpload(string key, string filename)
    {
      // Arguments reach the operation as filename then key, the reverse of this method's own
      // parameter order.
      return RunNewStack.Execute<IDocument>("InvokeEndInTrayUploadToS3", CompanyFile, filename, key);
    }

    private static InTrayGetReturn GetInTrayDocumentsInNewStack(ICompanyFile companyFile)
    {
      return RunNewStack.Execute<InTrayGetReturn>("InvokeGetInTrayDocuments", companyFile);
    }

    /// <summary>
    /// Gets the document metadata for an existing document.
    /// </summary>
    /// <param name="documentId">The document unique identifier.</param>
    /// <returns>The document meta data.</returns>
    public IDocument GetDocumentMetadata(string documentId)
    {
      // The single id is wrapped in a one-element list so both overloads share the batch call;
      // FirstOrDefault gives null when no metadata comes back.
      var documentIds = new List<string>() { documentId };
      return GetDocumentMetadataFromNewStack(CompanyFile, documentIds).FirstOrDefault();
    }

    /// <summary>
    /// Gets the document metadata for existing documents.
    /// </summary>
    /// <param name="documentIds">The document unique identifiers.</param>
    /// <returns>The document meta data.</returns>
    public IEnumerable<IDocument> GetDocumentMetadata(IEnumerable<string> documentIds)
    {
      return GetDocumentMetadataFromNewStack(CompanyFile, documentIds);
    }

    private static IEnumerable<IDocument> GetDocumentMetadataFromNewStack(ICompanyFile companyFile, IEnumerable<string> documentIds)
    {
      // The operation's IList result is exposed only as IEnumerable to both overloads.
      return RunNewStack.Execute<IList<IDocument>>("InvokeGetDocumentMetadata", companyFile, documentIds);
    }

    public ILinkedDocument GetLinkedDocumentByEventLifecycleUid(Guid eventLifecycleUid)
    {
      return GetLinkedDocumentByEventLifecycleUidFromNewStack(CompanyFile, eventLifecycleUid);
    }

    private static ILinkedDocument GetLinkedDocumentByEventLifecycleUidFromNewStack(ICompanyFile companyFile, Guid eventLifecycleUid)
    {
      return RunNewStack.Execute<ILinkedDocument>("InvokeGetLinkedDocumentByEventLifecycleUid", companyFile, eventLifecycleUid);
    }

    /// <summary>
    /// Gets the email address of archive local SAE used for inserting documents
    /// </summary>
    /// <returns>The email address of archive local SAE used for inserting documents</returns>
    public string GetUniqueEmailAddress()
    {
      return GetUniqueEmailAddressFromNewStack(CompanyFile);
    }

    private static string GetUniqueEmailAddressFromNewStack(ICompanyFile companyFile)
                                                          => RunNewStack.Execute<string>("InvokeGetUniqueEmailAddress", companyFile);

    public string RegenerateUniqueEmailAddress()
    {
      return RegenerateUniqueEmailAddressFromNewStack(CompanyFile);
    }

    private static string RegenerateUniqueEmailAddressFromNewStack(ICompanyFile companyFile)
    {
      return RunNewStack.Execute<string>("InvokeRegenerateUniqueEmailAddress", companyFile);
    }

    public void InsertLinkedDocument(Guid documentId)
    {
      InsertLinkedDocumentInNewStack(CompanyFile, documentId);
    }

    private static void InsertLinkedDocumentInNewStack(ICompanyFile companyFile, Guid documentId)
    {
      // The InTrayInsertReturn result is discarded, so callers learn nothing about the outcome
      // from this method.
      RunNewStack.Execute<InTrayInsertReturn>("InvokeInsertLinkedDocument", companyFile, documentId);
    }

    public IEnumerable<IValidationResult> LinkDocument(ILinkedDocument documentToLink)
    {
      var linkDocumentContainer = new VALNEVIK.Huxley.API.ApplicationServices.Container.LinkedDocumentContainer
      {
    		LinkedDocument = documentToLink,
  		};

      var linkedDocumentProcessResponse = RunUpdateLinkedDocumentInNewStack(CompanyFile, linkDocumentContainer);

      // Unlike LinkExistingBillContainerService.LinkDocument, the validation results are returned
      // as they are instead of being reduced to a bool.
      return linkedDocumentProcessResponse.ValidationResults;
    }

    public IEnumerable<IValidationResult> UnlinkDocument(ILinkedDocument documentToUnlink)
    {
      // Unlinking sends the same InvokeUpdateLinkedDocument operation as linking; only the
      // Unlinking flag set here tells the two apart.
      var linkDocumentContainer = new VALNEVIK.Huxley.API.ApplicationServices.Container.LinkedDocumentContainer
      {
        Unlinking = true,
        LinkedDocument = documentToUnlink,
      };

      var linkedDocumentProcessResponse = RunUpdateLinkedDocumentInNewStack(CompanyFile, linkDocumentContainer);

      return linkedDocumentProcessResponse.ValidationResults;
    }

    /// <summary>
    /// Public and static, so it can run with just a company file and no service instance.
    /// </summary>
    public static VALNEVIK.Huxley.API.ApplicationServices.Container.LinkedDocumentProcessResponse
      RunUpdateLinkedDocumentInNewStack(ICompanyFile companyFile, VALNEVIK.Huxley.API.ApplicationServices.Container.ILinkedDocumentContainer linkedDocumentContainer)
      => RunNewStack.Execute<VALNEVIK.Huxley.API.ApplicationServices.Container.LinkedDocumentProcessResponse>(
        "InvokeUpdateLinkedDocument",
        companyFile,
        linkedDocumentContainer,
        true);

    public void DeleteDocument(string documentId)
    {
      // Only DocumentId is set on a fresh dynamic ILinkedDocument, so the delete operation
      // receives nothing else about the document.
      var documentToDelete = VALNEVIK.ARLive.Dynamic.ARLiveDynamicType<VALNEVIK.Huxley.API.Entities.ILinkedDocument>.NewInstance();
      // Guid.Parse throws FormatException for an id that is not a GUID, before any remote call.
      documentToDelete.DocumentId = Guid.Parse(documentId);

      var linkedDocumentContainer = new VALNEVIK.Huxley.API.ApplicationServices.Container.LinkedDocumentContainer
      {
        LinkedDocument = documentToDelete
      };

      // Stays None unless the exact delete-failure message or the deleted-document validation code
      // below changes it.
      var customExceptionError = VALNEVIK.Huxley.API.ExceptionCodes.None;
      VALNEVIK.Huxley.API.ApplicationServices.Container.LinkedDocumentProcessResponse linkedDocumentProcessResponse = null;
      try
      {
        linkedDocumentProcessResponse = RunDeleteLinkedDocumentInNewStack(CompanyFile, linkedDocumentContainer);
        // An empty validation result is the only way this method returns normally; every other
        // path reaches the throw at the end.
        if (!linkedDocumentProcessResponse.ValidationResults.Any())
        {
          return;
        }
      }
      catch (Exception trinityBadRequest)
      {
        // This exact, case-sensitive message maps to InvalidConfiguration; any other exception
        // leaves the code at None.
        if (trinityBadRequest.Message.Equals("Could not Delete Trinity Document"))
        {
          customExceptionError = VALNEVIK.Huxley.API.ExceptionCodes.InvalidConfiguration;
        }
      }

      // When the call itself threw, the response is still null and this step is skipped. Example:
      // results containing CannotUnlinkDeletedDoc give ArgumentUIIncorrectValue, while results
      // with only other codes keep None.
      if (linkedDocumentProcessResponse != null && customExceptionError == VALNEVIK.Huxley.API.ExceptionCodes.None)
      {
        customExceptionError = linkedDocumentProcessResponse.ValidationResults.Any(a => a.Code == VALNEVIK.Huxley.API.ValidationCodes.CannotUnlinkDeletedDoc)
          ? VALNEVIK.Huxley.API.ExceptionCodes.ArgumentUIIncorrectValue
          : VALNEVIK.Huxley.API.ExceptionCodes.None;
      }

      var exceptionMessage = $"Error deleting Document '{documentId}'";
      // The message carries the raw documentId string, and the code tells callers which failure
      // kind, if any was recognised, occurred.
      throw new VALNEVIK.Huxley.API.HuxleyApplicationException(customExceptionError, exceptionMessage);
    }

    private static VALNEVIK.Huxley.API.ApplicationServices.Container.LinkedDocumentProcessResponse
      RunDeleteLinkedDocumentInNewStack(VALNEVIK.Huxley.API.Core.ICompanyFile companyFile, VALNEVIK.Huxley.API.ApplicationServices.Container.ILinkedDocumentContainer linkedDocumentContainer)
      => RunNewStack.Execute<VALNEVIK.Huxley.API.ApplicationServices.Container.LinkedDocumentProcessResponse>(
        "InvokeDeleteLinkedDocument",
        companyFile,
        linkedDocumentContainer,
        true);

    public int GetInTrayDocumentsCount()
    {
      // Only the InTrayDocumentsCount value is taken from the response object.
      return GetInTrayDocumentsCountInNewStack(CompanyFile).InTrayDocumentsCount;
    }

    private static InTrayDocumentsCountReturn GetInTrayDocumentsCountInNewStack(ICompanyFile companyFile)
    {
      return RunNewStack.Execute<InTrayDocumentsCountReturn>("InvokeGetInTrayDocumentsCount", companyFile);
    }
  }
}
