/*
 * Outcome of an email request: whether it was accepted, the message's uid, and any validation
 * results returned with it.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    public interface IEmailContainerResult
    {
        bool IsAccepted { get; set; }
        string MessageUid { get; set; }
        IEnumerable<IValidationResult> ValidationResults { get; set; }
    }
}
