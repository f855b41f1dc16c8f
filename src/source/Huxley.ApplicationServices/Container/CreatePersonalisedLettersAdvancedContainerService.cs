/*
 * Fills the personalised letters advanced search container with card state and mail-merge file
 * format lookup values. It also loads the custom lists for the Customer, Employee, Supplier and
 * Personal list types. All four custom list queries go through one custom list service, which is
 * created on first access and then reused.
 */
using System;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Core.Validation;
using VALNEVIK.Huxley.API.Configuration;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.API.Enums;
using VALNEVIK.Huxley.API.Services.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.Core;
using VALNEVIK.Huxley.BusinessLayer.Framework.Core;
using VALNEVIK.Huxley.Services.API.EntityServices;
using VALNEVIK.Huxley.ServiceModel;
using VALNEVIK.Huxley.DataAccessLayer.Data;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	/// <summary>
	/// Service Object Container responsible for fetching the Create Personalised Letters Advanced Search object.
	/// </summary>
	[RegisterProfiledType(typeof(ICreatePersonalisedLettersAdvancedSearchContainerService),
		ProductCode.VALNEVIKPlatform, ComplianceRegion._All)]
	[EndpointContract(typeof(ICreatePersonalisedLettersAdvancedSearchContainerService))]
	public class CreatePersonalisedLettersAdvancedSearchContainerService :
		ObjectContainerProcessServiceBase<CreatePersonalisedLettersAdvancedSearchContainer,
			ICreatePersonalisedLettersAdvancedSearchContainer>, ICreatePersonalisedLettersAdvancedSearchContainerService
	{
		#region Properties & Accessors

		private ISAPICustomListService _customListService;
		/// <summary>
		/// Creates the custom list service once per instance; later reads return the cached object.
		/// </summary>
		private ISAPICustomListService CustomListService
		{
			get { return _customListService ?? (_customListService = CreateService<ISAPICustomListService>()); }
		}

		#endregion

		#region Construction

		/// <seealso cref="ObjectContainerProcessServiceBase{TContainer,TContainerContract}" />
		/// <summary>
		/// Create a new instance of the <see cref="CreatePersonalisedLettersAdvancedSearchContainerService"/>.
		/// </summary>
		/// <param name="cf">Class representing connection information.</param>
		public CreatePersonalisedLettersAdvancedSearchContainerService(ICompanyFile cf) : base(cf) { }

		#endregion

		#region Overides

		/// <summary>
		/// Lookup values are set first, then the four lists. This requires
		/// composite.ObjectContainer to be set already, because each list assignment dereferences
		/// it, and each GetCustomListByType call fetches a single list type.
		/// </summary>
		protected override void SetupCompositeObject(CompositeObjectBase<CreatePersonalisedLettersAdvancedSearchContainer> composite)
		{
			SetLookupValues(composite, SetType.CardStates);
			SetLookupValues(composite, SetType.MailMergeFileFormat);
			composite.ObjectContainer.CustomerCustomLists = CustomListService.GetCustomListByType(CustomListType.Customer);
			composite.ObjectContainer.EmployeeCustomLists = CustomListService.GetCustomListByType(CustomListType.Employee);
			composite.ObjectContainer.SupplierCustomLists = CustomListService.GetCustomListByType(CustomListType.Supplier);
			composite.ObjectContainer.PersonalCustomLists = CustomListService.GetCustomListByType(CustomListType.Personal);
		}

		#endregion
	}

}
