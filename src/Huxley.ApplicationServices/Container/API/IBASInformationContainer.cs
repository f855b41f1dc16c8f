/*
 * Holds the BAS link options, the validation rules for them, and whether the options are new.
 */
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IBASInformationContainer : IObjectContainer
    {
        IBASLinkOptions Options { get; set; }
        IList<IBusinessRuleDescriptor> BASInformationValidationRule { get; }
        bool IsNewOption { get; }
    }
}
