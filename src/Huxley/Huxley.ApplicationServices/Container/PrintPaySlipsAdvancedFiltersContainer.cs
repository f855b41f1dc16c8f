/*
 * Serializable container holding the custom lists used as advanced pay slip print filters; its
 * internal setter lets only code in this assembly assign them.
 */
using System;
using System.Collections.Generic;
using VALNEVIK.Huxley.API.Entities;
using VALNEVIK.Huxley.ApplicationServices.Container.API;
using VALNEVIK.Huxley.ApplicationServices.DataObjectContainer;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	[Serializable]
	public class PrintPaySlipsAdvancedFiltersContainer : IPrintPaySlipsAdvancedFiltersContainer
	{
		public IEnumerable<ICustomList> CustomLists { get; internal set; }
	}
}
