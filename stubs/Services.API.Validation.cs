// Stand-in for the service layer's validation (its rules are not rebuilt: the generic service answers ISAPIValidationService with no results) (VALNEVIK.Huxley.Services.API.Validation).
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.Services.API.Validation
{
    public interface IValidationContext
    {
        bool IgnoreWarnings { get; set; }
        void InjectObjectIntoContext(object entity);
        void InjectObjectExistsIntoContext(int id, bool exists);
    }

    public interface ISAPIAggregateValidatingService : IService
    {
        IEnumerable<IValidationResult> ValidateAggregate(IDataSession session, object entity);
    }

    public interface ISAPIValidationService : IService, IValidator
    {
        IValidationContext CreateContext(bool ignoreWarnings);
        IEnumerable<IValidationResult> Validate(object entity, ICompanyFile companyFile, IDataSession session, IValidationContext context);
        IEnumerable<IValidationResult> ValidateAggregate(object entity, bool validateChildren, ICompanyFile companyFile, IDataSession session, IValidationContext context);
    }
}
