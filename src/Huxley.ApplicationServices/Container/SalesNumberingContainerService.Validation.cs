using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ValidationFramework;

namespace VALNEVIK.Huxley.ApplicationServices.Container;

public partial class SalesNumberingContainerService
{
    /// <summary>
    /// A sale's next number is kept as a prefix and a running number (EventIdentifier), so each number given must end in digits;
    /// an empty one is left as it is (DecrementSequence).
    /// </summary>
    private static IEnumerable<IValidationResult> ValidateContainer(ISalesNumberingContainer container)
    {
        return (container.Sequences ?? Enumerable.Empty<ISalesSequence>())
            .Where(s => !string.IsNullOrEmpty(s.DisplayID) && !char.IsDigit(s.DisplayID[s.DisplayID.Length - 1]))
            .Select(s => new ValidationResult(ValidationCodes.InvalidValue, Severity.Error) { BusinessObject = s, PropertyName = "DisplayID" })
            .ToList();
    }
}
