/*
 * Serializable container holding one category entity; CategoryContainerService rejects it when
 * Category is null.
 */
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	[System.Serializable]
	public class CategoryContainer : ICategoryContainer, Huxley.API.Core.IObjectContainer
	{
		#region Implementation of ICategoryContainer

		/// <summary>
		/// Category entity
		/// </summary>
		public ICategory Category { get; set; }
		#endregion
	}
}
