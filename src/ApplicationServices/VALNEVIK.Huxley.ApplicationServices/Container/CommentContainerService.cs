/*
 * Loads, creates and saves one comment through a container service. Setup by id, or for a new
 * container, fills Comment from a lazily created internal comment service. PreValidateContainer
 * rejects a container without a comment. PerformProcessing validates the comment and stops on
 * errors, or on warnings unless they are ignored. Otherwise it fills a blank title from the
 * description, writes the comment through UpdateServiceObject, puts the returned comment back in
 * the container and submits the session.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Services;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.DataAccessLayer.Data;
using VALNEVIK.Huxley.Logging;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Container.Validators;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
  [RegisterProfiledType(typeof(ICommentContainerService), ProductCode.Default, ComplianceRegion.Default)]
  [EndpointContract(typeof(ICommentContainerService))]
  public class CommentContainerService :
    ObjectContainerBusinessServiceBase<CommentContainer, ICommentContainer>,
    ICommentContainerService
  {
    /// <summary>
    /// Created on first use by GetCommentService and reused for every later call on this service
    /// object.
    /// </summary>
    private IIntCommentService _commentService;

    public CommentContainerService(ICompanyFile cf)
      : base(cf)
    {
    }

    protected override void SetupContainerObjectById(
      CommentContainer container, int id)
    {
      base.SetupContainerObjectById(container, id);

      var commentService = GetCommentService();

      // Loads the existing comment with this id into the container after the base setup has run.
      container.Comment = commentService.GetItemById(id);
    }

    public override void SetupContainerObjectNewContainer(
      CommentContainer container)
    {
      base.SetupContainerObjectNewContainer(container);

      var commentService = GetCommentService();

      // A fresh, unsaved comment from the service becomes the container's content.
      container.Comment = commentService.GetNewItem();
    }

    private IIntCommentService GetCommentService()
    {
      return _commentService ??
        (_commentService = CreateService<IIntCommentService>());
    }

    protected override void PreValidateContainer(ICommentContainer container)
    {
      if (container.Comment == null)
      {
        // Thrown rather than returned as a validation result, so a missing comment never reaches
        // processing through this check.
        throw new ArgumentException(
          "You must provide an Comment to process", "container");
      }
    }

    protected override IEnumerable<VALNEVIK.Huxley.API.Core.Validation.IValidationResult>
      PerformProcessing(IDataContext session,
      Services.API.Validation.IValidationContext context,
        ICommentContainer container, bool ignoreWarnings)
    {
      var input = container.Comment;

      if (input == null)
      {
        // A null comment yields an empty result set, and nothing is validated or saved.
        return Enumerable.Empty<VALNEVIK.Huxley.API.Core.Validation.IValidationResult>();
      }

      var errors = ValidateObject<IComment>(container.Comment, session,
        context);

      // Any error-severity result stops processing before anything is written.
      if (errors.Any(v => v.Severity == VALNEVIK.Huxley.API.Core.Validation.Severity.Error))
      {
        return errors;
      }

      // With ignoreWarnings false, warnings alone also block the save and are returned to the
      // caller; with true, processing continues past them.
      if (!ignoreWarnings)
      {
        if (errors.Any(v => v.Severity == VALNEVIK.Huxley.API.Core.Validation.Severity.Warning))
        {
          return errors;
        }
      }

      if (string.IsNullOrWhiteSpace(input.Title))
      {
        // The title falls back to the description cut to at most 255 characters: a 300-character
        // description gives its first 255, a 40-character one is kept whole, and Math.Min keeps
        // Substring in range.
        input.Title = input.Description.Substring(0, 
          Math.Min(input.Description.Length, 255));
      }

      IComment output;

      errors = UpdateServiceObject<IIntCommentService, IComment>(
        input, out output, null);

      // The container now holds the object returned by the update, not the input that was sent.
      container.Comment = output;

      // Commits the session's pending changes once the updated comment is in the container.
      session.SubmitChanges();

      return errors;
    }
  }
}
