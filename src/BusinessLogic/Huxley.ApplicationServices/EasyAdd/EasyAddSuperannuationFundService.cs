/*
 * Builds a new superannuation fund for quick entry. A fresh fund from the payroll fund service
 * gets the supplied name as its Description, and fatal validation results are then thrown as a
 * validation exception.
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
	[RegisterProfiledType(typeof (IEasyAddSuperannuationFundService), ProductCode.Core)]
	[EndpointContract(typeof (IEasyAddSuperannuationFundService))]
	public class EasyAddSuperannuationFundService :
		BaseEasyAddService<VALNEVIK.Huxley.API.Services.PayrollAU.ISuperannuationFundService, ISuperannuationFund>,
		IEasyAddSuperannuationFundService
	{
		public EasyAddSuperannuationFundService(ICompanyFile companyFile) : base(companyFile)
		{
		}

		/// <summary>
		/// Only builds and validates the fund. It is saved only if the caller later passes it to
		/// Insert.
		/// </summary>
		public ISuperannuationFund GetNewItem(string name)
		{
			var fund = CreateDefaultSuperannuationFund(name);
			ValidateEntity(fund);
			return fund;
		}

		private ISuperannuationFund CreateDefaultSuperannuationFund(string description)
		{
			var fund = ((IBusinessObjectService<ISuperannuationFund>)ServiceInstance).GetNewItem();

			fund.Description = description;

			return fund;
		}
	}
}
