/*
 * Deletes recurring transactions for one schedule id, qualified by schedule type and template
 * type.
 */
using System.ServiceModel;
using VALNEVIK.Huxley.API.Services.Core;
using VALNEVIK.Huxley.Presentation.API.PresentationEntities;

namespace VALNEVIK.Huxley.ApplicationServices.Lists
{
	[ServiceContract]
	public interface IRecurringTransactionsListService : IService
	{
		/// <summary>
		/// The contract name embeds the parameter types, so it stays stable if the method is
		/// renamed.
		/// </summary>
		[OperationContract(Name = "DeleteByScheduleId(System.Int32,ScheduleType,TemplateType)")]
		void DeleteByScheduleId(int scheduleId, ScheduleType scheduleType, TemplateType templateType);
	}
}
