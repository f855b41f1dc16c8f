/*
 * Validates an entity against reference data. One method targets the aggregate and one targets the
 * entity. Both are contract operations marked local-only.
 */
using System.Collections.Generic;
using System.ServiceModel;
using VALNEVIK.Huxley.API;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Projections;
using VALNEVIK.Huxley.API.Services.Core;

namespace VALNEVIK.Huxley.ApplicationServices.Payroll
{
	[ServiceContract]
	public interface IValidationService : IService, IValidator
	{
		/// <summary>
		/// No Name is set, so each contract name equals its method name and must stay unique.
		/// </summary>
		[OperationContract, LocalOnlyMethod]
		IEnumerable<IValidationResult> ValidateAggregate(object entity, IValidationReferenceData referenceData);

		[OperationContract, LocalOnlyMethod]
		IEnumerable<IValidationResult> Validate(object entity, IValidationReferenceData referenceData);
	}
}
