/*
 * Names the type whose validation rules are requested.
 */
using System;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IValidationRulesContainer
    {
        Type ValidationRulesForType { get; set; }
    }
}
