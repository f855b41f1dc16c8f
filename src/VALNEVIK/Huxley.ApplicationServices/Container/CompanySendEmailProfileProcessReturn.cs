/*
 * Return shapes for send-email-profile work: the base always starts with an empty validation
 * sequence, and the derived type adds one profile and a profile collection.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Container {
  public class CompanySendEmailProfileProcessReturn {
    public CompanySendEmailProfileProcessReturn() {
      // Starting empty lets callers enumerate the results without a null check when nothing was
      // validated.
      this.ValidationResults = Enumerable.Empty<IValidationResult>();
    }

    public IEnumerable<IValidationResult> ValidationResults { get; set; }

  }

  public class CompanySendEmailProfileGetReturn : CompanySendEmailProfileProcessReturn
  {
    public VALNEVIK.Huxley.API.Entities.ICompanySendEmailProfile CompanySendEmailProfile { get; set; }
    public IEnumerable<VALNEVIK.Huxley.API.Entities.ICompanySendEmailProfile> CompanySendEmailProfiles { get; set; }
  }
}
