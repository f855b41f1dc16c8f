/*
 * Serializable container whose only content is one profit split entity, exposed through
 * IProfitSplitContainer.
 */
using System;
using VALNEVIK.Huxley.API.Core;
using VALNEVIK.Huxley.API.Entities.ProfitSplit;
using VALNEVIK.Huxley.ApplicationServices.Container.API;

namespace VALNEVIK.Huxley.ApplicationServices.Container {
  [Serializable]
  public class ProfitSplitContainer
  : IProfitSplitContainer, IObjectContainer
  {
    public IProfitSplit ProfitSplit { get; set; }
  }
}
