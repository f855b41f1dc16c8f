/*
 * Serializable container that carries a single value: the name of a feature.
 */
using System;
using VALNEVIK.Huxley.API.ApplicationServices.Container;

namespace VALNEVIK.Huxley.ApplicationServices.Container
{
	[Serializable]
	public class FeatureToggleContainer : IFeatureToggleContainer
	{
		public String Feature { get; set; }
	}
}
