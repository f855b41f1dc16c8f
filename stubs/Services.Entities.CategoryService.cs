// Stand-in for the new stack's category process (VALNEVIK.Huxley.Services.Entities.CategoryService).
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.Services.Entities.CategoryService
{
    public class CategoryDetailProcessReturn
    {
        public CategoryDetailProcessReturn()
        {
            ValidationResults = Enumerable.Empty<IValidationResult>();
        }

        public IEnumerable<IValidationResult> ValidationResults { get; set; }
    }
}
