using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
  /// <summary>
  /// Container class for the BASInformation Wrapper
  /// </summary>
  [Serializable]
  public class BASInformationContainer : IBASInformationContainer
  {
    /// <summary>
    /// The BAS information options data
    /// </summary>
    public IBASLinkOptions Options { get; set; }
    /// <summary>
    /// The BAS information options validation rule
    /// </summary>
    public IList<IBusinessRuleDescriptor> BASInformationValidationRule { get; internal set; }

    /// <summary>
    /// Gets if the BAS Link options are new.
    /// </summary>
    public Boolean IsNewOption { get; internal set; }
  }
}
