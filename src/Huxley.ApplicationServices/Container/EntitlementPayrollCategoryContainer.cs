/*
 * Serializable data holder for an entitlement payroll category, its employee link changes and
 * exemptions, and related wage, hourly-group and rule data.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Entities.PayrollAU;
using VALNEVIK.Huxley.API.ValueObjects;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	/// <summary>
	/// Class to hold entitlement payroll category data access elements for container class
	/// </summary>
	[Serializable]
	public class EntitlementPayrollCategoryContainer : IEntitlementPayrollCategoryContainer
	{

		public IEntitlementPayrollCategory PayrollCategory { get; set; }
		/// <summary>
		/// Properties with internal setters can be assigned only within this assembly; to other
		/// code they are read-only.
		/// </summary>
		public IEntitlementExemptPayrollCategoryRef NewExemptionPayrollCategoryRef { get; internal set; }

		/// <summary>
		/// Employee ids to unlink and link, kept as separate sequences.
		/// </summary>
		public IEnumerable<int> RemoveLinkedEmployees { get; set; }
		public IEnumerable<int> AddLinkedEmployees { get; set; }
		public IEnumerable<Tuple<int, int>> ExemptList { get; set; }

		public IEnumerable<int> SelectedEmployees { get; internal set; }
		public IWagesPayrollCategory WagesPayrollCategory { get; internal set; }
		public IHourlyGroupPayrollCategory HourlyGroupPayrollCategory { get; internal set; }
		public IEnumerable<IBusinessRuleDescriptor> EntitlementPayrollCategoryRules { get; internal set; }
	}
}
