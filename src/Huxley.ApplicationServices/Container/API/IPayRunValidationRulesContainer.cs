/*
 * Declares a request naming the Type whose pay run validation rules are wanted.
 */
using System;

namespace VALNEVIK.Huxley.ApplicationServices.Container.API
{
    public interface IPayRunValidationRulesContainer
    {
        Type ValidationRulesForType { get; set; }
    }
}
