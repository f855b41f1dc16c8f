using System;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	/// <summary>
	/// This class implements the IEmployeeSelfOnboardingContainer defined in ARLive.API.ApplicationServices.Container.API namespace
	/// </summary>
	[Serializable]
	public class EmployeeSelfOnboardingContainer : IEmployeeSelfOnboardingContainer
	{
		public string FirstName { get; set; }

		public string FamilyName { get; set; }

		public string EmailAddress { get; set; }

		public string UserToken { get; set; } // Sent from the ARL4

		public string UserId { get; set; } //Only used when generated from ARL4, reqired to be set and ignored in the API, Yep, weird

		public string UserEmail { get; set; }

		public string MobilePhone { get; set; }

		/// <summary>
		/// Defaults to false when the sender leaves it out.
		/// </summary>
		public bool IsBenefitEnabled { get; set; }

		public string EmploymentBasis { get; set; }

		public VALNEVIK.Huxley.API.Enums.FlareOnboardingJourneyType Type { get; set; }

		public VALNEVIK.Huxley.API.Enums.FlareOnboardingJourneyCategory Category { get; set; }
		/// <summary>
		/// Nullable, unlike Type and Category, which take their zero value when unset; this stays
		/// null until assigned.
		/// </summary>
		public EmploymentCategory? EmploymentCategory { get; set; }
	}
}
