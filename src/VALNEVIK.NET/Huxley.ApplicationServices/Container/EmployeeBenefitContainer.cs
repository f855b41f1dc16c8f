using System;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	/// <summary>
	/// This class implements the IEmployeeBenefitContainer defined in ARLive.API.ApplicationServices.Container.API namespace
	/// </summary>
	[Serializable]
	public class EmployeeBenefitContainer : IEmployeeBenefitContainer

	{
		/// <summary>
		/// Both strings have no default and stay null until assigned.
		/// </summary>
		public string UserToken { get; set; } // Sent from the ARL4

		public string UserId { get; set; } //Only used when generated from ARL4, reqired to be set and ignored in the API, Yep, weird


	}
}
