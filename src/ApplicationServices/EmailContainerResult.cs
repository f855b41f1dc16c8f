/*
 * Serializable result of a container email send: whether it was accepted, the message identifier,
 * and the validation results that came back with it.
 */
using VALNEVIK.Huxley.API.ApplicationServices.Container;
using VALNEVIK.Huxley.API.Core.Validation;
using System.Collections.Generic;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	[System.Serializable]
	public class EmailContainerResult : IEmailContainerResult
	{
		public bool IsAccepted { get; set; }
		public string MessageUid { get; set; }
		public IEnumerable<IValidationResult> ValidationResults { get; set; }
	}
}
