/*
 * Serializable data holder that pairs a job id with the job budget list that
 * BalancesJobContainerService validates and then saves.
 */
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using System.Collections.Generic;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	[System.Serializable]
	public class BalancesJobContainer : IBalancesJobContainer, Huxley.API.Core.IObjectContainer
	{
		#region Implementation of IBalancesJobContainer

		public List<IJobBudget> JobBudgets { get; set; }

		public int JobId { get; set; }

		#endregion

	}
}
