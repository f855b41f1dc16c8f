/*
 * Builds a new payroll employment classification for quick entry. A fresh item from the
 * classification service gets the supplied name as its Description and is then validated, with
 * fatal results thrown as a validation exception.
 */
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.API.PayrolAU;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.ServiceModel;

namespace VALNEVIK.Huxley.ApplicationServices.EasyAdd
{
	[RegisterProfiledType(typeof(IEasyAddEmploymentClassificationService), ProductCode.Core)]
	[EndpointContract(typeof(IEasyAddEmploymentClassificationService))]
	public class EasyAddEmploymentClassificationService : BaseEasyAddService<VALNEVIK.Huxley.API.Services.PayrollAU.IEmploymentClassificationService, IEmploymentClassification>, IEasyAddEmploymentClassificationService
	{
		public EasyAddEmploymentClassificationService(ICompanyFile companyFile) : base(companyFile)
		{
		}

		/// <summary>
		/// Returns the entity without inserting it. Callers save it through the base Insert.
		/// </summary>
		public IEmploymentClassification GetNewItem(string name)
		{
			var classification = CreateDefaultClassification(name);
			ValidateEntity(classification);
			return classification;
		}

		private IEmploymentClassification CreateDefaultClassification(string description)
		{
			var classification = ((IBusinessObjectService<IEmploymentClassification>)ServiceInstance).GetNewItem();
			// The name is the only field set, so everything else keeps the service's new-item
			// values.
			classification.Description = description;
			return classification;
		}
	}
}
