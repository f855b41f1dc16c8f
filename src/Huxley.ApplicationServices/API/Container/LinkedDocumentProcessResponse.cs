using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.API.ApplicationServices.Container
{
    /// <summary>What linking, unlinking or deleting a document answered: the checks it failed, none when it was done.</summary>
    [Serializable]
    public class LinkedDocumentProcessResponse
    {
        public LinkedDocumentProcessResponse()
        {
            ValidationResults = new List<IValidationResult>();
        }

        public IEnumerable<IValidationResult> ValidationResults { get; set; }
    }
}
